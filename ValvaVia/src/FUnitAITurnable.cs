using System;
using UnityEngine;

[SaveVersion(0)]
// dependencies: FUnitAI, FLogicChunkInteractable, FLogicChunkFacing, FLogicChunk, FSaveRef
/// <summary>
/// Defines logic handling for a unit that can be interacted with to rotate
/// clockwise.
/// </summary>
public class FUnitAITurnable : FUnitAI
{
    //***********************************************************************
    // FDNA MEMBERS
    //***********************************************************************

    protected FLogicChunkInteractable mInteractable;
    /// <summary>
    /// Both references are looked up once in Init and restored by LoadInternal rather than looked
    /// up again.
    /// </summary>
    protected FLogicChunkFacing mFacing;

    //***********************************************************************
    // FUNCTIONS
    //***********************************************************************

    /// <summary>
    ///  Constructor.
    /// </summary>
    public FUnitAITurnable()
    {
    }

    /// <summary>
    /// The AI is being intialized with the unit that will receive logic.
    /// </summary>
    /// <param name="unit">The new unit that will be receiving logic.</param>
    public override void Init(FUnit unit)
    {
        base.Init(unit);

        // get the one logic chunk we use, or null if none
        mInteractable = GetOneLogicChunk<FLogicChunkInteractable>();
        mFacing = GetOneLogicChunk<FLogicChunkFacing>();
    }

    /// <summary>
    /// A logic chunk has been notified (often a connected output pin being sent
    /// to an input pin on this target chunk).
    /// </summary>
    /// <param name="state">The logic chunk being acted upon.</param>
    /// <param name="pin">The pin of the logic chunk being acted upon (output from other, input for us.</param>
    /// <param name="isInitOrLoad">True only on save-load or new-game init.</param>
    public override void OnLogicChunkNotification(FLogicChunk state, FPin pin,
        bool isInitOrLoad)
    {
        // ignore irrelevant notification
        if (state == null ||
            LogicChunks.Contains(state) == false ||
            (state.HasOutputPin(pin) == false))
        {
            return;
        }

        // handle interaction
        if (pin == FPin.Interacted)
        {
            // allow interaction?
            if (FLogicChunk.IsValidAndEnabled(mInteractable) == false)
            {
                return;
            }
            // Only the Allowed state lets the turn proceed.
            if (mInteractable.PlayerState != FLogicChunkInteractable.ePlayerState.PlayerInteractable)
            {
                return;
            }

            // ignore if no initiator
            if (mInteractable.Initiator == null)
            {
                // The turn goes through the facing chunk by signal rather than setting Unit.Facing
                // here. The resulting Facing pins are handled below, since they pass the
                // output-pin check above.
                return;
            }

            // trigger a clockwise rotation
            CreateAndSendInternalSignal(mFacing.Name, FPin.RotateRight);
        }
        else if (pin == FPin.FacingNorth)
        {
            // set physical facing on request
            if (mFacing.SetUnitFacingOnChange == true)
            {
                // When SetUnitFacingOnChange is false, the chunk's facing changes but the unit's
                // own facing is left as it was.
                Unit.Facing = FAnim2DEntry.AnimFacing.UpRight;
            }
        }
        else if (pin == FPin.FacingEast)
        {
            // set physical facing on request
            if (mFacing.SetUnitFacingOnChange == true)
            {
                // Only the four cardinal facings are set from here; diagonal facings are never
                // assigned.
                Unit.Facing = FAnim2DEntry.AnimFacing.DownRight;
            }
        }
        else if (pin == FPin.FacingSouth)
        {
            // set physical facing on request
            if (mFacing.SetUnitFacingOnChange == true)
            {
                Unit.Facing = FAnim2DEntry.AnimFacing.DownLeft;
            }
        }
        else if (pin == FPin.FacingWest)
        {
            // set physical facing on request
            if (mFacing.SetUnitFacingOnChange == true)
            {
                Unit.Facing = FAnim2DEntry.AnimFacing.UpLeft;
            }
        }
    }

    /// <summary>
    /// Save instance data.
    /// </summary>
    /// <param name="writer">The savegame writer object to use.</param>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);    // do NOT remove

        // write logic chunk references (note: written as null if not used in this AI)
        FSaveRef.WriteRef(writer, mInteractable);
        // The write order must match the read order in LoadInternal.
        FSaveRef.WriteRef(writer, mFacing);
    }

    /// <summary>
    /// Load instance data.
    /// </summary>
    /// <param name="reader">The savegame reader object to use.</param>
    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);    // do NOT remove

        // read logic chunk references
        mInteractable = FSaveRef.ReadRef<FLogicChunkInteractable>(reader);
        // The read order must match the write order in SaveInternal.
        mFacing = FSaveRef.ReadRef<FLogicChunkFacing>(reader);
    }
}
