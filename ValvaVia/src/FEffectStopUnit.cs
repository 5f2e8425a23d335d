/*
 * Reads a Force flag from level-data XML, carries it into deep copies, and hands it to the
 * target's stop call when the effect is applied.
 */
using System.Xml;
using UnityEngine;

/// <summary>
/// Stops the target unit. Force goes to DoStop, and DoStop's result becomes the effect's result.
/// </summary>
public class FEffectStopUnit : FEffect<FContext>    
{
    #region Instance Properties
    public bool Force { get; protected set; }
    #endregion

    public FEffectStopUnit() { }

    public override bool LoadXml(XmlElement root)
    {
        #region Sanity
        if (!base.LoadXml(root)) { return false; }
        #endregion

        // A missing Force attribute keeps the current value, which is false on a fresh instance.
        Force = root.GetAttrib("Force", Force);

        return true;        
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        ((FEffectStopUnit)effect).Force = this.Force;
    }

    public override bool Apply(FContext context)
    {
        #region Sanity
        // Without a context or a target, the effect fails before any unit is touched.
        if (context == null || context.Target == null) { return false; }
        #endregion

        return context.Target.DoStop(Force);            
    }
}
