/*
 * Checks whether the units a selector picks face a configured animation facing, returning OK or
 * WARNING directly. ValidOnAny decides whether one matching unit suffices or all must match. The
 * facing comes from a Facing attribute parsed by enum name, and None counts as unconfigured.
 * Evaluation borrows a pooled ID list and releases it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Xml;


/// <summary>
/// Requires that the units face a specific direction
/// </summary>
public class FRequirementUnitFacing : FContextRequirement
{

    public FUnitSelector UnitSelector { get; protected set; }
    /// <summary>
    /// None is the default, and evaluation treats it as unset by returning WARNING.
    /// </summary>
    public FAnim2DEntry.AnimFacing Facing { get; protected set; } = FAnim2DEntry.AnimFacing.None;
    public bool ValidOnAny { get; protected set; } = true;

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);
        FRequirementUnitFacing o = otherRequirement as FRequirementUnitFacing;
        if (o == null)
        {
            return false;
        }

        // The source's selector must be non-null here, since it is deep-copied without a check.
        UnitSelector = o.UnitSelector.DeepCopy();
        Facing = o.Facing;
        ValidOnAny = o.ValidOnAny;
        return true;
    }

    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementUnitFacing r = new FRequirementUnitFacing();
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
        // Exactly one selector is required, or the load fails.
        if (selectorList.Count != 1)
        {
            return false;
        }
        UnitSelector = selectorList[0];

        // None is passed as the fallback value when the attribute text is parsed into the enum.
        string facingString = root.GetAttrib("Facing", "None");
        Facing = FEnum.Parse<FAnim2DEntry.AnimFacing>(facingString, FAnim2DEntry.AnimFacing.None);
        ValidOnAny = root.GetAttrib("ValidOnAny", ValidOnAny);
        return true;
    }

    public override EvaluateReturnCode EvaluateCore(FContext context)
    {

        if (context == null)
        {
            return EvaluateReturnCode.ERROR;
        }
        if (context.World == null)
        {
            return EvaluateReturnCode.ERROR;
        }
        if (UnitSelector == null)
        {
            return EvaluateReturnCode.ERROR;
        }
        // This check comes before a list is borrowed, so the early returns need no release.
        if (Facing == FAnim2DEntry.AnimFacing.None)
        {
            return EvaluateReturnCode.WARNING;
        }
        List<FSimID> unitIDs = FListPool<FSimID>.Get();
        try
        {

            UnitSelector.SelectUnits(context, unitIDs);

            if (unitIDs == null || unitIDs.Count <= 0)
            {
                return EvaluateReturnCode.WARNING;
            }

            int matchesFound = 0;
            for (int i = 0; i < unitIDs.Count; i++)
            {
                FUnit pUnit = context.World.GetUnit(unitIDs[i].ID);
                // One unresolvable or non-unit ID makes the whole result WARNING, regardless of
                // earlier matches.
                if (unitIDs[i].IDType != FSimID.IDTypes.Unit || pUnit == null)
                {
                    return EvaluateReturnCode.WARNING;
                }
                if (pUnit.Facing == Facing)
                {
                    matchesFound++;
                }
            }

            // For example, with 4 selected units all facing the configured direction and
            // ValidOnAny false, 4 ≥ 4 gives OK; with only 3 facing it, the result is WARNING.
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
        // Facing is written between the selector and the flag, and LoadInternal reads it in that
        // position, passing the current Facing to ReadEnum.
        writer.WriteEnum(Facing);
        writer.Write(ValidOnAny);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        UnitSelector = reader.ReadRef<FUnitSelector>();
        Facing = reader.ReadEnum(Facing);
        ValidOnAny = reader.ReadBool();
    }


    public override string ToString()
    {
        return base.ToString() + string.Format("Facing[{0}], ValidOnAny={1}", Facing, ValidOnAny);
    }
}
