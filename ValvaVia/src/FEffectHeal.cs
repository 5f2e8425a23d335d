/*
 * Restores hitpoints to the context's target using a flat amount, a fraction of its maximum, or
 * the source prototype's base heal, tried in that order. Apply fails when there is no target, or
 * when no amount is configured and no source exists to supply one.
 */
using System.Xml;
using UnityEngine;

public class FEffectHeal : FEffect<FContext>
{
    public float FlatHeal { get; protected set; }
    public float PercentageHeal { get; protected set; }

    public FEffectHeal() : base() { } // needed for deserialization

    public override bool LoadXml(XmlElement root)
    {
        if (base.LoadXml(root) == false)
        {
            return false;
        }

        FlatHeal = root.GetAttrib("FlatHeal", FlatHeal);
        PercentageHeal = root.GetAttrib("PercentageHeal", PercentageHeal);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectHeal rhs = (FEffectHeal)effect;
        rhs.FlatHeal = this.FlatHeal;
        rhs.PercentageHeal = this.PercentageHeal;
    }

    public override bool Apply(FContext context)
    {
        // validation
        if (context == null || context.Target == null || (context.Source == null && FlatHeal == 0.0f && PercentageHeal == 0.0f))
        {
            return false;
        }

        // A unit that cannot be healed counts as handled, so the effect succeeds without healing.
        if (context.Target.CanBeHealed() == false)
        {
            return true;
        }
        
        // apply the heal amount
        float healAmount = 0.0f;
        // Only positive values select a mode; zero or negative values fall through. Example:
        // PercentageHeal 0.25 on a unit with 200 maximum hitpoints heals 50.
        if (FlatHeal > 0.0f)
        {
            healAmount = FlatHeal;
        }
        else if (PercentageHeal > 0.0f)
        {
            healAmount = PercentageHeal * context.Target.MaximumHitpoints.Value;
        }
        else
        {
            // default to the unit's base heal amount
            healAmount = context.Source.ProtoUnit.BaseHeal;
        }
        
        context.Target.TakeHeal(healAmount, true);
        return true;
    }
}
