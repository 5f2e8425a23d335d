/*
 * Turns a named group of triggers on or off through the world's trigger manager. LoadXml reads the
 * group name, direction and ResetInvoke flag, keeping current values for any missing attribute.
 * DeepCopyData copies all three into a clone. Apply picks the group activate or deactivate call by
 * the Activate flag.
 */
using System.Xml;

public class FEffectActivateTriggerGroup : FEffect<FContext>
{
    public string TriggerGroup { get; protected set; }
    /// <summary>
    /// Defaults to true, so an effect with no Activate attribute turns the group on.
    /// </summary>
    public bool Activate { get; protected set; } = true;
    public bool ResetInvoke { get; protected set; }

    public FEffectActivateTriggerGroup()
    {
    }

    public FEffectActivateTriggerGroup(string tagName, bool activate, bool resetInvoke) : this()
    {
        TriggerGroup = tagName;
        Activate = activate;
        ResetInvoke = resetInvoke;
    }

    public override string ToString()
    {
        return base.ToString() + string.Format("(TriggerGroup={0} Activate={1} ResetInvoke={2})", TriggerGroup, Activate, ResetInvoke);
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // Each attribute falls back to the value already held, such as one given to the
        // constructor.
        TriggerGroup = root.GetAttrib("TriggerGroup", TriggerGroup);
        Activate = root.GetAttrib("Activate", Activate);
        ResetInvoke = root.GetAttrib("ResetInvoke", ResetInvoke);
        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectActivateTriggerGroup rhs = (FEffectActivateTriggerGroup)effect;
        rhs.TriggerGroup = TriggerGroup;
        rhs.Activate = Activate;
        rhs.ResetInvoke = ResetInvoke;
    }

    public override bool Apply(FContext context)
    {
        // Without a world there is no trigger manager to act on, so the effect fails.
        if (context == null || context.World == null)
        {
            return false;
        }

        FTriggerManager triggers = context.World.Triggers;
        if (Activate)
        {
            // Both branches pass false as the second argument and forward ResetInvoke as the
            // third.
            triggers.ActivateTriggerGroup(TriggerGroup, false, ResetInvoke);
        }
        else
        {
            triggers.DeactivateTriggerGroup(TriggerGroup, false, ResetInvoke);
        }

        return true;
    }
}
