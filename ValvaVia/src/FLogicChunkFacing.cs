/*
 * Holds a four-way facing for a unit's logic that is set from placement params, turned clockwise
 * by incoming signals and kept in saves. SetPlacement and RestoreStateFromSave report the current
 * facing pin through NotifyAIDuringInitOrLoad, while OnSignal uses SendOutgoingSignalsAndNotifyAI,
 * so a turn also goes out to linked chunks. DeepCopy, RestoreStateFromSave and the save and load
 * pair carry only Facing.
 */
using UnityEngine;
using System.Text;

/// <summary>
/// Four-way facing that turns clockwise on RotateRight and sends the pin for the new facing.
/// </summary>
[SaveVersion(0)]
public class FLogicChunkFacing : FLogicChunk
{
    /// <summary>
    /// The values are declared in clockwise order, the same order that OnSignal steps through on
    /// each turn.
    /// </summary>
    [SaveEnum]
    public enum eFacing
    {
        North,
        East,
        South,
        West,
    }


    public const eFacing cDefaultFacing = eFacing.North;

    public eFacing Facing { get; protected set; } = eFacing.North;

    /// <summary>
    /// Starts as true and is changed here only by SetPlacement; SaveInternal does not write it, so
    /// after a load it keeps its value from construction or placement.
    /// </summary>
    public bool SetUnitFacingOnChange { get; protected set; } = true;



    public FLogicChunkFacing()
    {
    }


    public override void AppendDumpString(StringBuilder sb)
    {
        base.AppendDumpString(sb);
        if (sb != null)
        {
            // Facing is written under the label "State", the same label the button chunk uses for
            // its own state.
            sb.Append(string.Format(", State={0}", Facing));
        }
    }


    public override bool Init(FProtoLogicChunk pts, FUnitAI unitAI)
    {
        if (!base.Init(pts, unitAI))
        {
            return false;
        }
        return true;
    }


    public override void SetPlacement(FUnitPlacement placement)
    {
        base.SetPlacement(placement);

        if (placement == null)
        {
            return;
        }

        System.Type logicFacing = FDerivedTypeFactory<FLogicChunkParams>.GetDerivedType("Facing");
        if (logicFacing == null)
        {
            return;
        }

        FLogicChunkParamsFacing params_facing = placement.GetComponent(logicFacing) as FLogicChunkParamsFacing;
        if (params_facing == null)
        {
            return;
        }

        // This applies only when the placement has facing params; otherwise Facing keeps its
        // current value.
        Facing = params_facing.DefaultFacing;
        SetUnitFacingOnChange = params_facing.SetUnitFacingOnChange;

        // Each of the four values has its own branch, so exactly one facing pin is reported
        // whenever facing params are present.
        if (Facing == eFacing.North)
        {
            NotifyAIDuringInitOrLoad(FPin.FacingNorth);
        }
        else if (Facing == eFacing.East)
        {
            NotifyAIDuringInitOrLoad(FPin.FacingEast);
        }
        else if (Facing == eFacing.South)
        {
            NotifyAIDuringInitOrLoad(FPin.FacingSouth);
        }
        else if (Facing == eFacing.West)
        {
            NotifyAIDuringInitOrLoad(FPin.FacingWest);
        }
    }


    public override void OnSignal(FSignal message)
    {
        base.OnSignal(message);
        if (message == null)
        {
            return;
        }
        if (!message.IsToAddressValid())
        {
            return;
        }
        // Clockwise cycle: North to East to South to West and back to North. Only RotateRight is
        // handled; other pins are ignored.
        if (message.ToAddress.Pin == FPin.RotateRight)
        {
            if (Facing == eFacing.North)
            {
                Facing = eFacing.East;
                // Example: four RotateRight signals starting at North give East, South, West and
                // then North, and each step sends the pin for the new facing.
                SendOutgoingSignalsAndNotifyAI(FPin.FacingEast);
            }
            else if (Facing == eFacing.East)
            {
                Facing = eFacing.South;
                SendOutgoingSignalsAndNotifyAI(FPin.FacingSouth);
            }
            else if (Facing == eFacing.South)
            {
                Facing = eFacing.West;
                SendOutgoingSignalsAndNotifyAI(FPin.FacingWest);
            }
            else if (Facing == eFacing.West)
            {
                Facing = eFacing.North;
                SendOutgoingSignalsAndNotifyAI(FPin.FacingNorth);
            }
        }
    }


    public override FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
    {
        FLogicChunkFacing chk = base.DeepCopy(unitAIForCopy) as FLogicChunkFacing;
        // The result of base.DeepCopy is used without a null check here, unlike the other chunks.
        chk.Facing = Facing;
        return chk;
    }


    /// <summary>
    /// Only Facing is restored; SetUnitFacingOnChange is left as it is.
    /// </summary>
    public override void RestoreStateFromSave(FLogicChunk baseChunk)
    {
        base.RestoreStateFromSave(baseChunk);
        FLogicChunkFacing chkFacing = baseChunk as FLogicChunkFacing;
        if (chkFacing == null)
        {
            return;
        }
        Facing = chkFacing.Facing;
        // Any value other than East, South or West falls through to FacingNorth; for example, a
        // saved West reports FacingWest.
        NotifyAIDuringInitOrLoad(Facing == eFacing.East ? FPin.FacingEast
            : Facing == eFacing.South ? FPin.FacingSouth
            : Facing == eFacing.West ? FPin.FacingWest
            : FPin.FacingNorth);
    }


    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        // Only Facing is written after the base data, and LoadInternal must read it back in the
        // same order.
        writer.WriteEnum(Facing);
    }


    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        // ReadEnum is given North, the same value as cDefaultFacing.
        Facing = reader.ReadEnum(eFacing.North);
    }
}
