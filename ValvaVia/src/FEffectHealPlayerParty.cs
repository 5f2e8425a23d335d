/*
 * Heals every living unit in the world that is tagged as a player character or escort. Each unit's
 * amount follows the same order as FEffectHeal: flat, then percentage, then base heal. The
 * fallback base heal comes from the healed unit's own prototype, so no source is needed. Apply
 * returns true once the world exists, even if no unit qualified.
 */
using System.Xml;
using UnityEngine;

public class FEffectHealPlayerParty : FEffect<FContext>
{
    public float FlatHeal { get; protected set; }
    public float PercentageHeal { get; protected set; }

    public FEffectHealPlayerParty() : base() { } // needed for deserialization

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

        FEffectHealPlayerParty rhs = (FEffectHealPlayerParty)effect;
        rhs.FlatHeal = this.FlatHeal;
        rhs.PercentageHeal = this.PercentageHeal;
    }

    public override bool Apply(FContext context)
    {
        // validation
        if (context == null || context.World == null)
        {
            return false;
        }

        foreach (FUnit unit in context.World.Units.Values)
        {
            // Null entries and units that are not alive and well are skipped before any tag check.
            if (unit == null || unit.IsAliveAndWell == false)
            {
                continue;
            }

            if ((unit.IsTag(FSimTagManager.PlayerCharacterTagID) || unit.IsTag(FSimTagManager.EscortUnitTagID)) && unit.CanBeHealed())
            {
                // apply the heal amount
                float healAmount = 0.0f;
                if (FlatHeal > 0.0f)
                {
                    healAmount = FlatHeal;
                }
                else if (PercentageHeal > 0.0f)
                {
                    // Example: PercentageHeal 0.1 on a unit with 350 maximum hitpoints heals 35. A
                    // positive FlatHeal would take precedence over this.
                    healAmount = PercentageHeal * unit.MaximumHitpoints.Value;
                }
                else
                {
                    // default to the unit's base heal amount
                    healAmount = unit.ProtoUnit.BaseHeal;
                }
                
                unit.TakeHeal(healAmount, true);
            }
            
        }
        
        return true;
    }
}
