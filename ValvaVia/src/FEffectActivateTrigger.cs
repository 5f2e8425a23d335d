/*
 * Turns one named trigger in the world's trigger manager on or off. LoadXml fills the trigger
 * name, direction and ResetInvoke flag, and rejects an effect with no trigger name. DeepCopyData
 * copies all three into a clone. Apply picks ActivateTrigger or DeactivateTrigger by the Activate
 * flag and passes ResetInvoke to either call.
 */
using System.Xml;

public class FEffectActivateTrigger : FEffect<FContext>
{
    public string Trigger { get; protected set; }
    /// <summary>
    /// Defaults to true, so an effect with no Activate attribute turns its trigger on.
    /// </summary>
    public bool Activate { get; protected set; } = true;
    public bool ResetInvoke { get; protected set; }

    public FEffectActivateTrigger()
    {
    }

    public FEffectActivateTrigger(string triggerName, bool activate = true, bool resetInvoke = false) : this()
    {
        Trigger = triggerName;
        Activate = activate;
        ResetInvoke = resetInvoke;
    }

    public override string ToString()
    {
        return base.ToString() + string.Format("(Trigger={0} Activate={1} ResetInvoke={2})", Trigger, Activate, ResetInvoke);
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // The current value is the fallback, so a name set by the constructor survives when the
        // XML omits the attribute. Failure is only reported when neither supplies a name.
        Trigger = root.GetAttrib("Trigger", Trigger);
        if (string.IsNullOrEmpty(Trigger))
        {
            root.Fail("No Trigger specified for ActivateTrigger effect");
            return false;
        }

        // Both flags use their current values as defaults, so XML only overrides what it names.
        Activate = root.GetAttrib("Activate", Activate);
        ResetInvoke = root.GetAttrib("ResetInvoke", ResetInvoke);
        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectActivateTrigger rhs = (FEffectActivateTrigger)effect;
        rhs.Trigger = Trigger;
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
            triggers.ActivateTrigger(Trigger, ResetInvoke);
        }
        else
        {
            triggers.DeactivateTrigger(Trigger, ResetInvoke);
        }

        return true;
    }
}
