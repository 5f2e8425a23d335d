/*
 * Resets the invoke state of a named trigger in the context's world. The name comes from XML or
 * from the constructor for effects built in code. `Apply` walks context, world, trigger manager
 * and trigger in order and fails at the first missing step. `ToString` includes the trigger name
 * for logging.
 */
using System.Xml;
using UnityEngine;

public class FEffectResetTriggerInvoke : FEffect<FContext>
{
    public string Trigger
    {
        get;
        protected set;
    }

    public FEffectResetTriggerInvoke()
    {
    }

    /// <summary>
    /// Chains to the parameterless constructor first, then sets the name.
    /// </summary>
    public FEffectResetTriggerInvoke( string triggerName ) : this()
    {
        Trigger = triggerName;
    }

    public override string ToString()
    {
        return base.ToString() + string.Format( "(Trigger={0})", Trigger );
    }

    public override bool LoadXml(XmlElement root)
    {
        if(!base.LoadXml(root))
        {
            return false;
        }

        // An absent attribute keeps any name already set.
        Trigger = root.GetAttrib("Trigger", Trigger);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
        FEffectResetTriggerInvoke casted = (FEffectResetTriggerInvoke)effect;
        casted.Trigger = this.Trigger;
    }

    public override bool Apply(FContext context)
    {
        if( (context == null) || (context.World == null) )
        {
            return false;
        }

        FTriggerManager manager = context.World.Triggers;
        if(manager == null)
        {
            return false;
        }

        // The lookup is by name on every apply, so a trigger added after loading is still found.
        FTrigger trigger = manager.GetTrigger( Trigger );
        if(trigger == null)
        {
            return false;
        }

        trigger.ResetInvoke();

        return true;
    }
}
