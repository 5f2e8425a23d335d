/*
 * Spawns a named impact effect from one unit onto another. LoadXml resolves the name to an
 * FImpactEffect once, so Apply only has to choose the two units.
 */
using System.Xml;
using UnityEngine;

public class FEffectImpactEffect : FEffect<FContext>
{
    public string ImpactEffectName { get; protected set; }
    protected FImpactEffect ImpactEffect { get; set; }

    public FEffectImpactEffect() : base() { } // needed for deserialization

    public override bool LoadXml(XmlElement root)
    {
        if (base.LoadXml(root) == false)
        {
            return false;
        }

        ImpactEffectName = root.GetAttrib("ImpactEffect");

        // A missing or empty name fails the load outright.
        if (string.IsNullOrEmpty(ImpactEffectName))
        {
            return false;
        }

        ImpactEffect = FImpactEffectManager.GetImpactEffect(ImpactEffectName);

        // A failed lookup fails the load only while the application is playing. Outside play mode
        // the load still succeeds with no resolved effect.
        if (ImpactEffect == null && Application.isPlaying)
        {
            return false;
        }

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectImpactEffect rhs = (FEffectImpactEffect)effect;
        rhs.ImpactEffectName = this.ImpactEffectName;
        rhs.ImpactEffect = this.ImpactEffect;
    }

    public override bool Apply(FContext context)
    {
        if (context == null)
        {
            return false;
        }

        FUnit target = context.Target;
        FUnit source = context.Source;
        if (target == null && source == null)
        {
            return false;
        }

        // When only one unit is present it fills both roles, so the effect plays from that unit
        // onto itself.
        if (target == null)
        {
            target = source;
        }

        if (source == null)
        {
            source = target;
        }
        
        ImpactEffect.SpawnOnTarget(source, target);
        return true;
    }
}
