/*
 * Reports, as the compared quantity, the total damage dealt by the first valid unit that a
 * selector picks, rounded down to a whole number. Exactly one selector comes from XML. It is
 * deep-copied and saved as a reference. Each evaluation borrows a pooled ID list to receive the
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


public class FRequirementUnitDamageDealt : FRequirementTwoValueIntOperator
{
    public FUnitSelector UnitSelector { get; protected set; }


    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);
        FRequirementUnitDamageDealt o = otherRequirement as FRequirementUnitDamageDealt;
        if (o == null)
        {
            return false;
        }
        UnitSelector = o.UnitSelector.DeepCopy();
        return true;
    }

    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementUnitDamageDealt r = new FRequirementUnitDamageDealt();
        r.DeepCopy(this);
        return r;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }
        // Any selector count other than one makes the load fail.
        List<FUnitSelector> selectorList = FUnitSelector.LoadXml(root, 1, this);
        if (selectorList.Count != 1)
        {
            return false;
        }
        UnitSelector = selectorList[0];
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
        UnitSelector.SelectUnits(context, unitIDs);

        // The finally block hands the pooled list back on every return path below.
        try
        {
            if (unitIDs.Count <= 0)
            {
                return EvaluateReturnCode.WARNING;
            }
            else
            {
                // Only the first ID that is of unit type and resolves to a unit is used. For
                // example, with IDs [non-unit, A with 12.7 damage, B], the non-unit is skipped and
                // A gives quantity 12; B is never read.
                for (int i = 0; i < unitIDs.Count; i++)
                {
                    FUnit unit = context.World.GetUnit(unitIDs[i].ID);
                    if (unitIDs[i].IDType != FSimID.IDTypes.Unit || unit == null)
                    {
                        continue;
                    }

                    quantity = Mathf.FloorToInt(unit.TotalDamageDealt);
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
