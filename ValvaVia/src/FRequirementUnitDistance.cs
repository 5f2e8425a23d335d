/*
 * Measures the distance between the first units picked by two selectors, rounded down to a whole
 * number, and hands it to the two-value int operator base for comparison. The two selectors come
 * from XML in document order and are saved as two references in the same order. Evaluation borrows
 * two pooled ID lists and returns both in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;




/// <summary>
/// Requires that the distance between two units is a certain value.
/// Distance is rounded down to a whole number.
/// </summary>
public class FRequirementUnitDistance : FRequirementTwoValueIntOperator
{
    public FUnitSelector UnitSelector1 { get; protected set; }
    public FUnitSelector UnitSelector2 { get; protected set; }

    public override void Init()
    {
        base.Init();
    }

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);
        FRequirementUnitDistance o = otherRequirement as FRequirementUnitDistance;
        if (o == null)
        {
            return false;
        }

        // The base fields are copied a second time here, and a false result from the base ends the
        // copy before the selectors are copied.
        if (!base.DeepCopy(otherRequirement))
        {
            return false;
        }
        UnitSelector1 = o.UnitSelector1.DeepCopy();
        UnitSelector2 = o.UnitSelector2.DeepCopy();
        return true;
    }

    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementUnitDistance r = new FRequirementUnitDistance();
        r.DeepCopy(this);
        return r;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }
        // Exactly two selectors are required; the first one in the XML becomes UnitSelector1.
        List<FUnitSelector> selectorList = FUnitSelector.LoadXml(root, 2, this);
        if (selectorList.Count != 2)
        {
            return false;
        }
        UnitSelector1 = selectorList[0];
        UnitSelector2 = selectorList[1];
        return true;
    }

    public override EvaluateReturnCode EvaluateQuantity(FContext data, out int quantity)
    {
        quantity = 0;
        // A missing context, world or selector gives ERROR before any list is borrowed.
        if (data == null
            || data.World == null
            || UnitSelector1 == null
            || UnitSelector2 == null
            )
        {
            return EvaluateReturnCode.ERROR;
        }

        List<FSimID> unitIDs1 = FListPool<FSimID>.Get();
        List<FSimID> unitIDs2 = FListPool<FSimID>.Get();
        try
        {

            UnitSelector1.SelectUnits(data, unitIDs1);
            UnitSelector2.SelectUnits(data, unitIDs2);
            // An empty selection on either side is ERROR here, whereas the single-unit damage
            // requirements return WARNING for it.
            if (unitIDs1.Count < 1 || unitIDs2.Count < 1)
            {
                return EvaluateReturnCode.ERROR;
            }

            // Only the first ID of each selection is used, and its type is not checked.
            FUnit u1 = data.World.GetUnit(unitIDs1[0].ID);
            // A second unit that cannot be resolved also gives ERROR.
            FUnit u2 = data.World.GetUnit(unitIDs2[0].ID);
            if (u1 == null || u2 == null)
            {
                return EvaluateReturnCode.ERROR;
            }

            // Rounding down means a distance of 7.9 compares as 7.
            quantity = Mathf.FloorToInt(u1.GetDistanceToUnit(u2, false));

            return EvaluateReturnCode.OK;
        }
        finally
        {
            // Both pooled lists go back on every path, including the early ERROR returns inside
            // the try.
            FListPool<FSimID>.Release(unitIDs1);
            FListPool<FSimID>.Release(unitIDs2);
        }
    }


    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.WriteRef(UnitSelector1);
        writer.WriteRef(UnitSelector2);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        UnitSelector1 = reader.ReadRef<FUnitSelector>();
        UnitSelector2 = reader.ReadRef<FUnitSelector>();
    }


    public override string ToString()
    {
        // Uses the base overload that takes a description plus Value1 and Value2, rather than
        // appending to base.ToString().
        return ToString(string.Format("Unit[{0}], Unit[{1}]", UnitSelector1.ToString(), UnitSelector2.ToString()), Value1, Value2);
    }
}
