using System;
using UnityEngine;

[SaveVersion(0)]
// dependencies: FUnitAI, FLogicChunkInteractable, FLogicChunkOpenable,
//               FLogicChunkWarp, FLogicChunk, FUnit, FWorld
/// <summary>
/// Defines logic handling for a warp unit.
/// </summary>
public class FUnitAIWarp : FUnitAI
{
    //***********************************************************************
    // FDNA MEMBERS
    //***********************************************************************

    protected FLogicChunkInteractable mInteractable;
    /// <summary>
    /// Opening and closing are driven by pins handled below; this reference is saved and loaded
    /// with the others.
    /// </summary>
    protected FLogicChunkOpenable mOpenable;
    protected FLogicChunkWarp mWarp;

    //***********************************************************************
    // FUNCTIONS
    //***********************************************************************

    /// <summary>
    ///  Constructor.
    /// </summary>
    public FUnitAIWarp()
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
        mOpenable = GetOneLogicChunk<FLogicChunkOpenable>();
        mWarp = GetOneLogicChunk<FLogicChunkWarp>();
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

            // allow warping?
            if (FLogicChunk.IsValidAndEnabled(mWarp) == false)
            {
                // Interaction is checked first, then the warp chunk, then the player state and
                // initiator; any failure ends the warp silently.
                return;
            }

            // execute warp
            if (mInteractable.PlayerState != FLogicChunkInteractable.ePlayerState.PlayerInteractable)
            {
                return;
            }
            FUnit initiator = mInteractable.Initiator;
            if (initiator == null)
            {
                return;
            }

            // validate initiator type
            if(FApp.PlayerMeta.IsNewGamePlus == false)
            {
                // In New Game Plus any initiator may warp. Otherwise the CanWarp tag is required,
                // and its absence is reported to the initiator.
                if (initiator.IsTag(FSimTagManager.CanWarpTagID) == false)
                {
                    string msg = FLoc.GetString("LogicChunk.Warp.WrongPerson");
                    FLogicChunk.PresentMessageToUser(initiator, Unit, msg);
                    return;
                }
            }            

            // find destination
            FUnit destUnit = Unit.World.GetUnitByUniqueName(mWarp.DestinationWarpName);
            // The destination is looked up by unique name on every use, so it can be any unit in
            // the world.
            if (destUnit == null)
            {
                string msg = FLoc.GetString("LogicChunk.Warp.NoDestination");
                FLogicChunk.PresentMessageToUser(initiator, Unit, msg);
                return;
            }

            // try to find a destination tile
            FPoint2 destPos = destUnit.TilePosition;
            FTile destTile = null;

            // facing east
            if (destUnit.Facing == FAnim2DEntry.AnimFacing.DownRight)
            {
                // The landing tile is one step in front of the destination: E gives x+1, S gives
                // z-1. For example, a destination at (4,7) facing S lands at (4,6). Other facings
                // leave destTile null.
                destTile = Unit.World.GetTile(destPos + new FPoint2(1, 0));
            }
            else if (destUnit.Facing == FAnim2DEntry.AnimFacing.DownLeft)
            {
                destTile = Unit.World.GetTile(destPos + new FPoint2(0, -1));
            }

            // tile free?
            if (destTile == null)
            {
                // This message covers both a missing tile and an unsupported destination facing;
                // the tile's occupants are not checked here.
                string msg = FLoc.GetString("LogicChunk.Warp.Blocking");
                FLogicChunk.PresentMessageToUser(initiator, Unit, msg);
                return;
            }

            // destination position at the tile center
            Vector3 destCameraPos = FWorld.TileCenterToSim(destTile.Position.x,
                destTile.Position.z);

            // pan the local user's camera to the front of this unit, and
            // give control to the selected unit
            Unit.World.PanCameraToSimPos(destCameraPos, initiator,
                initiator.PlayerID, 1f, 0f, 0f, 0.5f, () =>   // at end
            {
                // make initiator visible
                initiator.TurnOnVis();
            }, () =>     // at start
            {
                // move selected unit and give control
                initiator.DoStop();
                // The initiator is moved and hidden when the pan starts, and shown again when it
                // ends.
                initiator.SetSimPosition(destCameraPos);

                // hide unit again
                initiator.TurnOffVis();
            });
        }
        else if (pin == FPin.Opening)
        {
            // open coffin
            if (isInitOrLoad == true)
            {
                // short open
                Unit.PlayAnim("RemoveCover", -1, false, int.MaxValue);
            }
            else
            {
                // full open
                Unit.PlayAnim("RemoveCover");
                // The open sound plays only on live changes, so init and load restore the look
                // without sound.
                Unit.PlaySoundSet(Unit.ProtoUnit.OpenSound);
            }
        }
        else if (pin == FPin.Opened)
        {
            // raise lid
            if (isInitOrLoad == true)
            {
                // short open
                Unit.PlayAnim("IdleOpen", -1, false, int.MaxValue);
            }
            else
            {
                // full open
                Unit.PlayAnim("IdleOpen");
            }
        }
        else if (pin == FPin.Closing)
        {
            // lower lid
            if (isInitOrLoad == true)
            {
                // short close
                Unit.PlayAnim("Idle", -1, false, int.MaxValue);
            }
            else
            {
                // full close
                Unit.PlayAnim("Idle");
            }
        }
        else if (pin == FPin.Closed)
        {
            // close coffin
            if (isInitOrLoad == true)
            {
                // short close
                Unit.PlayAnim("Idle", -1, false, int.MaxValue);
            }
            else
            {
                // full close
                Unit.PlayAnim("Idle");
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
        FSaveRef.WriteRef(writer, mOpenable);
        // The write order must match the read order in LoadInternal.
        FSaveRef.WriteRef(writer, mWarp);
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
        mOpenable = FSaveRef.ReadRef<FLogicChunkOpenable>(reader);
        // The read order must match the write order in SaveInternal.
        mWarp = FSaveRef.ReadRef<FLogicChunkWarp>(reader);
    }
}
