/*
 * Checks whether selected units are their own player's escort unit, returning OK or WARNING
 * directly instead of a quantity. The units come from an optional selector; when no selector is
 * configured, the context target alone is checked. ValidOnAny decides whether one match suffices
 * or every selected unit must match. Evaluation borrows a pooled ID list and releases it in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


/// <summary>
/// Requires that the unit is set as the player's protected escort unit.
/// </summary>
public class FRequirementUnitEscort : FContextRequirement
{
    public FUnitSelector UnitSelector { get; protected set; }
    /// <summary>
    /// True means one escort among the selected units is enough; false means every selected unit
    /// must be its player's escort.
    /// </summary>
    public bool ValidOnAny { get; protected set; } = true;

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);
        FRequirementUnitEscort o = otherRequirement as FRequirementUnitEscort;
        if (o == null)
        {
            return false;
        }
        // The selector is optional, so a null selector is copied as null.
        UnitSelector = o.UnitSelector != null ? o.UnitSelector.DeepCopy() : null;
        ValidOnAny = o.ValidOnAny;
        return true;
    }

    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementUnitEscort r = new FRequirementUnitEscort();
        r.DeepCopy(this);
        return r;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }
        // The selector count is not checked: an empty result leaves UnitSelector null, and
        // otherwise only the first entry is kept.
        List<FUnitSelector> selectorList = FUnitSelector.LoadXml(root, -1, this);
        if (selectorList.Count > 0)
        {
            UnitSelector = selectorList[0];
        }
        ValidOnAny = root.GetAttrib("ValidOnAny", ValidOnAny);
        return true;
    }

    public override EvaluateReturnCode EvaluateCore(FContext context)
    {

        if (context == null || context.World == null)
        {
            return EvaluateReturnCode.ERROR;
        }
        List<FSimID> unitIDs = FListPool<FSimID>.Get();
        try
        {

            if (UnitSelector != null)
            {
                UnitSelector.SelectUnits(context, unitIDs);
                if (unitIDs.Count <= 0)
                {
                    return EvaluateReturnCode.WARNING;
                }
            }
            else
            {
                // With no selector, only the context target is tested, and a missing target gives
                // WARNING.
                if (context.Target == null)
                {
                    return EvaluateReturnCode.WARNING;
                }
                unitIDs.Add(context.Target.SimID);
            }

            int matchesFound = 0;

            for (int i = 0; i < unitIDs.Count; i++)
            {
                FUnit pUnit = context.World.GetUnit(unitIDs[i].ID);
                // One unresolvable or non-unit ID makes the whole result WARNING, even when
                // ValidOnAny is set and earlier units matched.
                if (unitIDs[i].IDType != FSimID.IDTypes.Unit || pUnit == null)
                {
                    return EvaluateReturnCode.WARNING;
                }

                // This is a reference comparison against the unit's own player's EscortUnit.
                if (pUnit.Player.EscortUnit == pUnit)
                {
                    matchesFound++;
                }
            }

            // For example, with 3 selected units of which 1 is an escort: ValidOnAny true gives
            // OK, while false compares 1 ≥ 3 and gives WARNING.
            if (ValidOnAny && matchesFound > 0)
            {
                return EvaluateReturnCode.OK;
            }
            else
            if (!ValidOnAny && matchesFound >= unitIDs.Count)
            {
                return EvaluateReturnCode.OK;
            }
            else
            {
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
        // The write order is selector, then ValidOnAny, and LoadInternal reads them back in the
        // same order.
        writer.Write(ValidOnAny);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        UnitSelector = reader.ReadRef<FUnitSelector>();
        ValidOnAny = reader.ReadBool();
    }


    public override string ToString()
    {
        return base.ToString() + string.Format("ValidOnAny={0}", ValidOnAny);
    }
}
