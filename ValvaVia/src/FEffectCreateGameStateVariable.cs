/*
 * Two effects that set up game state: one creates a named player variable with an initial value,
 * the other asks the world to create a named timer whose start time is fixed or drawn at random.
 * Both read settings in LoadXml, copy them in DeepCopyData, and act in Apply, whose result reports
 * success.
 */
using System.Xml;
using UnityEngine;

/// <summary>
/// Creates a new game state variable with an initial value.
/// </summary>
public class FEffectCreateGameStateVariable : FEffect<FContext>
{
    // FullInspector Persisted Xml

    /// <summary> The variable to create. </summary>
    public string Variable { get; protected set; }

    /// <summary>
    /// The value the variable is set to when it is created.
    /// </summary>
    public int Value1 { get; protected set; }

    public override string ToString()
    {
        return "CreateVariable: " + "Variable = " + Variable + ", Value1 = " + Value1 + ", " + base.ToString();
    }

    public FEffectCreateGameStateVariable()
    {
        Variable = "";
        Value1 = 0;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
            return false;

        Variable = root.GetAttrib("Variable", Variable);
        Value1 = root.GetAttrib("Value1", Value1);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        var e = (FEffectCreateGameStateVariable)effect;
        e.Variable = Variable;
        e.Value1 = Value1;
    }

    /// <summary>
    /// Creation fails with a warning if the variable already exists, so an existing value is never
    /// overwritten; otherwise it is created and set to Value1.
    /// </summary>
    public override bool Apply(FContext context)
    {
        if (FApp.PlayerMeta.GetVariable(Variable) != null)
        {
            FSim.Warning("CreateVariable: '" + Variable + "' is already defined.");
            return false;
        }

        FGameStateVariable v = FApp.PlayerMeta.GetOrCreateVariable(Variable);
        if (v == null)
        {
            FSim.Warning("CreateVariable: '" + Variable + "' creation failed.");
            return false;
        }

        v.SetValue(Value1);

        return true;
    }
}

public class FEffectCreateTimer : FEffect<FContext>
{
    // The timer to create.
    public string Timer { get; set; }

    /// <summary>
    /// A negative value means unset, so both default to -1.
    /// </summary>
    public float Value1 { get; set; } = -1;
    public float Value2 { get; set; } = -1;

    public bool CountDown { get; set; }
    public bool AllowReset { get; set; }

    public bool ShowPanel { get; set; }
    public string LocTitle { get; set; }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
            return false;

        Timer = root.GetAttrib("Timer", Timer);
        Value1 = root.GetAttrib("Value1", Value1);
        Value2 = root.GetAttrib("Value2", Value2);
        CountDown = root.GetAttrib("CountDown", CountDown);
        AllowReset = root.GetAttrib("AllowReset", AllowReset);
        ShowPanel = root.GetAttrib("ShowPanel", ShowPanel);
        LocTitle = root.GetAttrib("LocTitle", LocTitle);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        var e = (FEffectCreateTimer)effect;
        e.Timer = Timer;
        e.Value1 = Value1;
        e.Value2 = Value2;
        e.CountDown = CountDown;
        e.AllowReset = AllowReset;
        e.ShowPanel = ShowPanel;
        e.LocTitle = LocTitle;
    }

    public override bool Apply(FContext context)
    {
        if (context == null || context.World == null)
            return false;

        // Time is 0 when Value1 is negative, Value1 alone when Value2 is negative, and otherwise
        // drawn between the two; for example, Value1 5 and Value2 10 give a random time in that
        // range, while 5 and -1 give 5.
        float time = 0;
        if (Value1 >= 0)
        {
            if (Value2 >= 0)
            {
                time = FRandom.Generic.RangeFloat(Value1, Value2);
            }
            else
            {
                time = Value1;
            }
        }

        // The world's CreateTimer result is returned as the effect's success.
        return context.World.CreateTimer(Timer, time, CountDown, AllowReset, ShowPanel, LocTitle);
    }
}
