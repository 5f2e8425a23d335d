/*
 * Reports, as the compared quantity, the damage taken by the first valid unit that a selector
 * picks. It is either the raw total rounded down or, when DamagePercentageAsInt is set, a whole
 * percentage of maximum hitpoints. The selector comes from XML, where exactly one is required, and
 * the percentage flag comes from an optional attribute. Evaluation borrows a pooled ID list and
 * releases it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FRequirementUnitDamageTaken : FRequirementTwoValueIntOperator
{
    public FUnitSelector UnitSelector { get; protected set; }


    /// <summary>
    /// When true, and the unit's maximum hitpoints are positive, the quantity is damage taken as a
    /// rounded-down percentage of that maximum.
    /// </summary>
    public bool DamagePercentageAsInt { get; protected set; }

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);
        FRequirementUnitDamageTaken o = otherRequirement as FRequirementUnitDamageTaken;
        if (o == null)
        {
            return false;
        }
        UnitSelector = o.UnitSelector.DeepCopy();
        DamagePercentageAsInt = o.DamagePercentageAsInt;
        return true;
    }

    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementUnitDamageTaken r = new FRequirementUnitDamageTaken();
        r.DeepCopy(this);
        return r;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }
        List<FUnitSelector> selectorList = FUnitSelector.LoadXml(root, 1, this);
        if (selectorList.Count != 1)
        {
            return false;
        }
        UnitSelector = selectorList[0];
        // A missing attribute keeps the current value, which is false on a new instance.
        DamagePercentageAsInt = root.GetAttrib("DamagePercentageAsInt", DamagePercentageAsInt);
        return true;
    }

    public override EvaluateReturnCode EvaluateQuantity(FContext context, out int quantity)
    {
        quantity = 0;
        if (context == null)
        {
            return EvaluateReturnCode.ERROR;
        }

        List<FSimID> unitIDs = FListPool<FSimID>.Get();
        try
        {

            UnitSelector.SelectUnits(context, unitIDs);

            if (unitIDs == null || unitIDs.Count <= 0)
            {
                return EvaluateReturnCode.WARNING;
            }
            else
            {
                // Only the first ID that is of unit type and resolves to a unit decides the
                // result; later IDs are not read.
                for (int i = 0; i < unitIDs.Count; i++)
                {
                    FUnit unit = context.World.GetUnit(unitIDs[i].ID);
                    if (unitIDs[i].IDType != FSimID.IDTypes.Unit || unit == null)
                    {
                        continue;
                    }

                    // For example, 37.5 damage taken and 150 maximum hitpoints give 100 × 37.5 /
                    // 150 = 25. A maximum of zero or less falls through to the raw value, which
                    // avoids dividing by zero.
                    if (DamagePercentageAsInt && unit.MaximumHitpoints.Value > 0)
                    {

                        quantity = Mathf.FloorToInt(100f * unit.TotalDamageTaken / unit.MaximumHitpoints.Value);
                    }
                    else
                    {
                        // The raw total is rounded down, so 37.5 becomes 37.
                        quantity = Mathf.FloorToInt(unit.TotalDamageTaken);
                    }
                    return EvaluateReturnCode.OK;
                }

                // If no ID resolves to a unit, the result is WARNING with quantity 0.
                return EvaluateReturnCode.WARNING;
            }
        }
        finally
        {
            FListPool<FSimID>.Release(unitIDs);
        }
    }


    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.WriteRef(UnitSelector);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        UnitSelector = reader.ReadRef<FUnitSelector>();
    }


    public override string ToString()
    {
        return base.ToString() + string.Format("Unit[{0}]", UnitSelector.ToString());
    }


}
