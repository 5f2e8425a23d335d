/*
 * Runs a door unit from the notifications of its logic chunks. An interaction first checks that
 * the unit is interactable, that the door has power and that any item requirement is met. It then
 * either starts the prompt chunk or toggles the openable chunk right away; with a prompt, the
 * prompt's Succeeded pin does the toggle later. The openable chunk's Opening, Opened, Closing and
 * Closed pins then set the animation, collider, obstruction, projectile blocking and room reveal,
 * and on closing they push caught player or escort units out of the door tile. Init finds the
 * chunk references and LoadInternal reads them from the save, and both derive the cached open,
 * close, prompt and item flags from those references in the same way.
 */
using UnityEngine;
[SaveVersion(2)]
public class FUnitAIDoor2 : FUnitAI
{
    // Version 1 -- Added support for prompts
    // Version 2 -- added support for item requirement
    #region Constants
    protected const int AddedPromptSupport = 1;
    protected const int AddedItemRequirementSupport = 2;
    #endregion

    #region Logic Chunks
    /// <summary>
    /// Each reference is null when the unit has no chunk of that type, so every use below either
    /// checks it or relies on an earlier guard.
    /// </summary>
    protected FLogicChunkInteractable mInteractable;
    protected FLogicChunkPowerable mPowerable;
    protected FLogicChunkOpenable mOpenable;
    protected FLogicChunkPrompt mPrompt;
    protected FLogicChunkItemRequirement mItemRequirement;
    #endregion

    #region Variables
    /// <summary>
    /// True only when the openable chunk has an Open or Close input pin. DoToggle sends only
    /// signals the chunk accepts, and Opened or Closed turns off interaction when the opposite
    /// direction is impossible.
    /// </summary>
    protected bool mCanOpen;
    protected bool mCanClose;
    /// <summary>
    /// Set only when the prompt chunk has a Start input pin; a prompt without it is skipped and the
    /// door toggles directly.
    /// </summary>
    protected bool mCanPrompt;
    protected bool mHasItemRequirement;
    #endregion

    public FUnitAIDoor2()
    {

    }

    /// <summary>
    /// Reads the chunk references and caches the capability flags; flags for missing chunks keep
    /// their default of false.
    /// </summary>
    public override void Init(FUnit unit)
    {
        base.Init(unit);

        mInteractable = GetOneLogicChunk<FLogicChunkInteractable>();
        mPowerable = GetOneLogicChunk<FLogicChunkPowerable>();
        mOpenable = GetOneLogicChunk<FLogicChunkOpenable>();
        mPrompt = GetOneLogicChunk<FLogicChunkPrompt>();
        mItemRequirement = GetOneLogicChunk<FLogicChunkItemRequirement>();
        if (mOpenable != null)
        {
            mCanOpen = mOpenable.HasInputPin(FPin.Open);
            mCanClose = mOpenable.HasInputPin(FPin.Close);
        }

        if (mPrompt != null)
        {
            mCanPrompt = mPrompt.HasInputPin(FPin.Start);
        }

        mHasItemRequirement = mItemRequirement != null;
    }

    /// <summary>
    /// Marks the door's tile as passable terrain again once the door unit goes away; nothing
    /// happens if there is no tile at its position.
    /// </summary>
    public override void Destroy()
    {
        FTile tile = Unit.World.GetTile(Unit.TilePosition);
        if (tile != null)
            tile.TerrainPassable = true;
    }

    /// <summary>
    /// Moves player characters and escort units off the door's tile, so nobody is left inside a
    /// door that has just closed.
    /// </summary>
    protected void PuntOutUnitsCaughtInDoor()
    {
        FTile myTile = Unit.World.GetTile(Unit.TilePosition);
        if (myTile == null)
        {
            return;
        }
        // Walks the list from the end, so entries not yet visited keep their indices if moving a
        // unit takes it off this tile's list.
        for (int unitIndex = myTile.Units.Count - 1; unitIndex >= 0; unitIndex--)
        {
            FUnit unit = myTile.Units[unitIndex];
            // Skips the door itself and attack dummies; other units that are neither players nor
            // escorts stay where they are.
            if (unit != Unit && unit.IsTag(FSimTagManager.AttackDummyTagID) == false)
            {
                if (unit.IsTag(FSimTagManager.PlayerCharacterTagID) || unit.IsTag(FSimTagManager.EscortUnitTagID))
                {
                    bool restrictedLeft = false;
                    bool restrictedRight = false;
                    bool restrictedTop = false;
                    bool restrictedBottom = false;
                    // The side flags come from the tile the unit was on before, compared with the
                    // door along z when it faces Left or along x when it faces Right. For example,
                    // a door at z=10 facing Left and a unit last at z=9 sets restrictedTop. Any
                    // other facing leaves all four flags false.
                    if (Unit.Facing == FAnim2DEntry.AnimFacing.Left)
                    {
                        if (unit.LastTilePosition.z < Unit.TilePosition.z)
                        {
                            restrictedTop = true;
                        }
                        else if (unit.LastTilePosition.z > Unit.TilePosition.z)
                        {
                            restrictedBottom = true;
                        }
                    }
                    else if (Unit.Facing == FAnim2DEntry.AnimFacing.Right)
                    {
                        if (unit.LastTilePosition.x < Unit.TilePosition.x)
                        {
                            restrictedLeft = true;
                        }
                        else if (unit.LastTilePosition.x > Unit.TilePosition.x)
                        {
                            restrictedRight = true;
                        }
                    }

                    FTile arrivalTile = null;
                    // Widens the search one tile at a time, from radius 1 up to 5, and stops at
                    // the first radius that yields a tile; if none is found within 5 the unit is
                    // not moved.
                    for (int r = 1; arrivalTile == null && r <= 5; r++)
                    {
                        arrivalTile = FTileHelper.GetRandomTileWithinTileRadiusAxisClamped(
                            Unit.World, 
                            Unit.TilePosition, 
                            r,
                            r,
                            true,
                            restrictedLeft,
                            restrictedRight,
                            restrictedTop,
                            restrictedBottom);
                    }
                    if (arrivalTile != null)
                    {                        
                        Vector3 simPos = FWorld.TileCenterToSim(arrivalTile.Position.x, arrivalTile.Position.z);
                        unit.SetSimPosition(simPos, true, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ignores null chunks, chunks this AI does not own, and pins the chunk does not output; after
    /// that each pin is handled by its own branch.
    /// </summary>
    public override void OnLogicChunkNotification(FLogicChunk state, FPin pin, bool isInitOrLoad)
    {
        if (state == null || !LogicChunks.Contains(state) || !state.HasOutputPin(pin))
        {
            return;
        }

        if (pin == FPin.Interacted)
        {
            #region if `Interacted` pin

            // Both chunks are checked before use, so a door without an openable or interactable
            // chunk ignores interactions.
            if (!FLogicChunk.IsValidAndEnabled(mInteractable))
            {
                return;
            }
            if (!FLogicChunk.IsValidAndEnabled(mOpenable))
            {
                return;
            }
            if (mInteractable.PlayerState != FLogicChunkInteractable.ePlayerState.PlayerInteractable)
            {
                return;
            }
            if (IsPowerRequiredAndUnavailable())
            {
                // The refusal message goes to the unit that started the interaction.
                FLogicChunk.PresentMessageToUser(mInteractable.Initiator, Unit, FLoc.GetString("LogicChunk.Door.NeedsPower"));
                return;
            }
            // Check item requirement
            if (mHasItemRequirement)
            {
                // An incomplete requirement is asked to test itself first, and its state is read
                // again right after. A requirement that becomes complete lets the interaction go
                // on; otherwise the item message is shown and the door stays as it is.
                if (mItemRequirement.State == FLogicChunkItemRequirement.eState.Incomplete)
                {
                    CreateAndSendInternalSignal(mItemRequirement.Name, FPin.TestReq);
                }
                if (mItemRequirement.State == FLogicChunkItemRequirement.eState.Incomplete)
                {
                    string itemString = FLoc.Format(
                        "LogicChunk.Door.NeedsItem",
                        new object[] { mItemRequirement.GetItemRequirementString() } );
                    FLogicChunk.PresentMessageToUser(mInteractable.Initiator, Unit, itemString);
                    return;
                }
            }

            // Go to prompt if there is one
            if (mCanPrompt)
            {
                // With a prompt, the door does not toggle here; it toggles later when the prompt
                // raises Succeeded.
                CreateAndSendInternalSignal(mPrompt.Name, FPin.Start);
                return;
            }

            DoToggle();

            #endregion
        }
        else if (pin == FPin.Succeeded)
        {
            // Power is checked again because the prompt's success comes later than the
            // interaction. If power is missing, the prompt is reset through its Reset pin and the
            // door is not toggled.
            if (IsPowerRequiredAndUnavailable())
            {
                FLogicChunk.PresentMessageToUser(mInteractable.Initiator, Unit, FLoc.GetString("LogicChunk.Door.NeedsPower"));
                CreateAndSendInternalSignal(mPrompt.Name, FPin.Reset);
                return;
            }

            DoToggle();
        }
        else if (pin == FPin.Opening)
        {
            if (isInitOrLoad)
            {
                // Show Open Frame that has been entirely texture blitted in unity
                Unit.PlayAnim("Open", -1, false, int.MaxValue);
            }
            else
            {
                // Blend into open animation
                Unit.PlayAnim("Open");
                // The open sound plays only for a live opening, not when the state is restored on
                // init or load.
                Unit.PlaySoundSet(Unit.ProtoUnit.OpenSound);
            }
        }
        else if (pin == FPin.Opened)
        {
            // Holds the final open frame, adds the MuteHint tag that Closed removes again, and
            // reveals the rooms around the door tile.
            Unit.PlayAnim("Open", -1, false, int.MaxValue);
            Unit.AddTag("MuteHint", false);
            RevealRoom();

            if (Unit.GO != null)
            {
                // Disable this Collider2D so that the door body can't be detected as a target
                Collider2D col = Unit.GO.GetComponent<Collider2D>();
                if(col != null)
                {
                    col.enabled = false;
                }
            }

            // Disable collision with the door
            Unit.Obstructs = false;
            // Closed sets this back from the prototype's setting rather than forcing it to true.
            Unit.BlocksProjectiles = false;

            // Disable this if door cannot be closed
            if(!mCanClose)
            {
                if (mInteractable != null)
                {
                    CreateAndSendInternalSignal(mInteractable.Name, FPin.DisableChunk);
                }
            }
        }
        else if (pin == FPin.Closing)
        {
            if (isInitOrLoad)
            {
                // Show Closed Frame that has been entirely texture blitted in unity
                Unit.PlayAnim("Close", -1, false, int.MaxValue);
            }
            else
            {
                // Blend into closing animation
                Unit.PlayAnim("Close");
            }
        }
        else if (pin == FPin.Closed)
        {
            // Holds the final closed frame and removes the tag that Opened added.
            Unit.PlayAnim("Close", -1, false, int.MaxValue);
            Unit.RemoveTag("MuteHint");

            if(Unit.GO != null)
            {
                // Enable this Collider2D so that the door body can become interactable
                Collider2D col = Unit.GO.GetComponent<Collider2D>();
                if (col != null)
                {
                    col.enabled = true;
                }
            }

            // Enable collision with the door
            Unit.Obstructs = true;
            // Obstruction is restored before the punt below, so units are moved out of a tile that
            // already blocks again.
            Unit.BlocksProjectiles = Unit.ProtoUnit.BlocksProjectiles;

            // Punt out any caught players who are in this door's tile
            PuntOutUnitsCaughtInDoor();

            // Disable this if door cannot be opened
            if (!mCanOpen)
            {
                if (mInteractable != null)
                {
                    CreateAndSendInternalSignal(mInteractable.Name, FPin.DisableChunk);
                }
            }
        }
    }

    /// <summary>
    /// Reveals every room that shares the door's intermediate tile. This happens only when at least
    /// one of them is not Hidden: with one lit room and one Hidden room both get RevealRoom, while
    /// with two Hidden rooms neither does. Tiles that are missing or not intermediate are ignored.
    /// </summary>
    protected void RevealRoom()
    {
        FTile tile = Unit.World.GetTile(Unit.TilePosition);
        if (tile != null && tile.IsIntermediateTile)
        {
            // First find out if there's a room within the intermediate tile that has been in the fog of war at least once before.
            bool atLeastOneRoomDiscovered = false;
            foreach (FRoom room in tile.IntermediateTileRooms)
            {
                if (room.CurrentLightingState != FRoom.LightingState.Hidden)
                {
                    atLeastOneRoomDiscovered = true;
                    break;
                }
            }

            // Only if there's a room that has been visible, all the other rooms 
            // should now reveal as well, including the ones that have been hidden from the player sofar.
            if (atLeastOneRoomDiscovered)
            {
                foreach (FRoom room in tile.IntermediateTileRooms)
                {
                    room.RevealRoom();
                }
            }            
        }
    }

    /// <summary>
    /// Opening is tried before closing. A Closed or Closing door is sent Open, so a door can be
    /// reversed while it is still closing. An Open or Opening door is sent Close. When the needed
    /// pin is missing, no signal is sent.
    /// </summary>
    public void DoToggle()
    {
        bool canToggleOpen = mOpenable.State == FLogicChunkOpenable.eState.Closed || 
                             mOpenable.State == FLogicChunkOpenable.eState.Closing;
        if (mCanOpen && canToggleOpen)
        {
            CreateAndSendInternalSignal(mOpenable.Name, FPin.Open);
            return;
        }
        bool canToggleClose = mOpenable.State == FLogicChunkOpenable.eState.Open || 
                              mOpenable.State == FLogicChunkOpenable.eState.Opening;
        if (mCanClose && canToggleClose)
        {
            CreateAndSendInternalSignal(mOpenable.Name, FPin.Close);
            return;
        }
    }

    /// <summary>
    /// A door without a valid, enabled powerable chunk counts as powered. With such a chunk, any
    /// state other than PoweredOn counts as unavailable.
    /// </summary>
    protected bool IsPowerRequiredAndUnavailable()
    {
        if (FLogicChunk.IsValidAndEnabled(mPowerable))
        {
            if (mPowerable.State != FLogicChunkPowerable.eState.PoweredOn)
            {
                return true;
            }
        }
        return false;
    }
    #region save/load
    /// <summary>
    /// References are written in a fixed order that LoadInternal reads back in the same order; the
    /// cached flags are not saved.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        writer.WriteRef(mInteractable);
        writer.WriteRef(mPowerable);
        writer.WriteRef(mOpenable);
        writer.WriteRef(mPrompt);
        writer.WriteRef(mItemRequirement);
    }

    /// <summary>
    /// Rebuilds the references according to the saved version, then derives the capability flags
    /// from them as Init does.
    /// </summary>
    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        int version = reader.GetVersion(typeof(FUnitAIDoor2));

        mInteractable = reader.ReadRef<FLogicChunkInteractable>();
        mPowerable = reader.ReadRef<FLogicChunkPowerable>();
        mOpenable = reader.ReadRef<FLogicChunkOpenable>();
        // Version 0 saves stored two booleans after the openable reference; they are read and
        // discarded so the reads that follow stay aligned.
        if (version < AddedPromptSupport)
        {
            bool oldMPotentialInteractor = reader.ReadBool();
            bool oldMPromptDisplayExists = reader.ReadBool();
        }

        // Saves older than version 1 have no prompt reference, so mPrompt keeps its value and
        // mCanPrompt is not set for them.
        if (version >= AddedPromptSupport)
        {
            mPrompt = reader.ReadRef<FLogicChunkPrompt>();
        }

        if (version >= AddedItemRequirementSupport)
        {
            mItemRequirement = reader.ReadRef<FLogicChunkItemRequirement>();
        }

        if (mOpenable != null)
        {
            mCanOpen = mOpenable.HasInputPin(FPin.Open);
            mCanClose = mOpenable.HasInputPin(FPin.Close);
        }

        if (mPrompt != null)
        {
            mCanPrompt = mPrompt.HasInputPin(FPin.Start);
        }

        mHasItemRequirement = mItemRequirement != null;
    }
    #endregion
}
