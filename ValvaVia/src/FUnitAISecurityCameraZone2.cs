using System;
using System.Collections.Generic;
using UnityEngine;

// dependencies: FUnitAI, FLogicChunkPowerable, FLogicChunk, FSaveRef
/// <summary>
/// Defines logic handling for a security camera zone which spans multiple tiles
/// and that can be powered on or off.
/// </summary>
[SaveVersion(0)]
public class FUnitAISecurityCameraZone2 : FUnitAI
{
    //***********************************************************************
    // FDNA MEMBERS
    //***********************************************************************

    protected FLogicChunkPowerable mPowerable;
    /// <summary>
    /// Both flags stay false when the unit has no powerable chunk; they are saved and loaded with
    /// the chunk reference.
    /// </summary>
    protected bool mCanPowerOn;
    protected bool mCanPowerOff;

    //***********************************************************************
    // DERIVED MEMBERS
    //***********************************************************************

    protected List<FTile> mTiles = new List<FTile>();
    /// <summary>
    /// Units are collected first and punted afterwards, so no tile's Units list is being enumerated
    /// while a unit is moved off it.
    /// </summary>
    protected List<FUnit> mDetectedUnits = new List<FUnit>();

    //***********************************************************************
    // FUNCTIONS
    //***********************************************************************

    /// <summary>
    ///  Constructor.
    /// </summary>
    public FUnitAISecurityCameraZone2()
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
        mPowerable = GetOneLogicChunk<FLogicChunkPowerable>();
        if (mPowerable != null)
        {
            mCanPowerOn = mPowerable.HasInputPin(FPin.PowerOn);
            mCanPowerOff = mPowerable.HasInputPin(FPin.PowerOff);
        }
    }

    /// <summary>
    /// Unit has been created, execute any immediate logic that should occur
    /// before the unit is actually updated for the first time.
    /// </summary>
    public override void PostCreate()
    {
        base.PostCreate();

        // sanity
        if (Unit == null)
        {
            return;
        }

        // find our covered tiles
        FPoint2 colLow = Unit.TilePosition;
        // The zone covers up to four tiles, starting with the unit's own tile. SW, S and W facings
        // step toward lower z; every other facing steps toward higher x. For example, a unit at
        // x=5 facing E covers x=5..8 unless the room ends sooner.
        for (int offset = 0; offset <= 3; offset++)
        {
            // get column position based on unit facing
            if ((Unit.Facing == FAnim2DEntry.AnimFacing.Left) ||
                (Unit.Facing == FAnim2DEntry.AnimFacing.DownLeft) ||
                (Unit.Facing == FAnim2DEntry.AnimFacing.UpLeft))
            {
                // going south
                colLow.z = Unit.TilePosition.z - offset;
            }
            else
            {
                // going east
                colLow.x = Unit.TilePosition.x + offset;
            }

            // invalid Z?
            if (colLow.z < 0)
            {
                // Offsets only grow, so once z drops below 0 no later tile can be valid.
                break;
            }

            // invalid X?
            if (colLow.x >= Unit.Room.ProtoRoom.Bounds.xMax)
            {
                // xMax is treated as exclusive. Only x is checked against the room; z is checked
                // only against 0.
                break;
            }

            // get tile and save
            FTile tile = Unit.World.GetTile(colLow);
            // Missing tiles are skipped, so mTiles may hold fewer than four tiles or none; an
            // empty zone never detects anything.
            if (tile != null)
            {
                mTiles.Add(tile);
            }
        }

        // set initial state
        if (FLogicChunk.IsValidAndEnabled(mPowerable))
        {
            // States other than PoweredOn and PoweredOff leave the tile flags and visuals
            // untouched. A missing or disabled chunk also sets nothing.
            if (mPowerable.State == FLogicChunkPowerable.eState.PoweredOn)
            {
                // turn on all
                HandlePoweredOn();
            }
            else if (mPowerable.State == FLogicChunkPowerable.eState.PoweredOff)
            {
                // turn off all
                HandlePoweredOff();
            }
        }
    }

    /// <summary>
    /// Called when we've been powered on (passively or actively).
    /// </summary>
    protected void HandlePoweredOn()
    {
        Unit.TurnOnVis();
        foreach (FTile tile in mTiles)
        {
            // The two flags are always set as an opposite pair.
            tile.ActiveSecurityCamera = true;
            tile.InactiveSecurityCamera = false;
        }
        Unit.PlayAnim("Idle", -1, true);
    }

    /// <summary>
    /// Called when we've been powered off (passively or actively).
    /// </summary>
    protected void HandlePoweredOff()
    {
        Unit.TurnOffVis();
        foreach (FTile tile in mTiles)
        {
            tile.ActiveSecurityCamera = false;
            tile.InactiveSecurityCamera = true;
        }
        Unit.PlayAnim("Idle", -1, true);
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

        // isInitOrLoad is ignored, so power changes take the same path on init and load as during
        // play.
        if (pin == FPin.PoweredOn)
        {
            HandlePoweredOn();
        }
        else if (pin == FPin.PoweredOff)
        {
            HandlePoweredOff();
        }
    }

    /// <summary>
    /// Handle timeslice update.
    /// </summary>
    /// <param name="deltaTime"></param>
    public override void Update(float deltaTime)
    {
        // forward
        base.Update(deltaTime);

        // don't allow detection if not powered
        if (FLogicChunk.IsValidAndEnabled(mPowerable) == false)
        {
            return;
        }
        // Only PoweredOff stops detection; any other state keeps the zone detecting.
        if (mPowerable.State == FLogicChunkPowerable.eState.PoweredOff)
        {
            return;
        }

        // clear, we'll rebuild each update
        mDetectedUnits.Clear();

        // detect units
        foreach (FTile tile in mTiles)
        {
            foreach (FUnit unit in tile.Units)
            {
                if (unit != null)
                {
                    mDetectedUnits.Add(unit);
                }
            }
        }

        // handle detected units
        foreach (FUnit unit in mDetectedUnits)
        {
            // special case for player unit, present message
            if (unit.IsAPlayerControlUnit())
            {
                // The message and sound come before PuntOutUnit's own checks, so they fire even
                // for a player unit that is then not moved.
                FLogicChunk.PresentMessageToUser(unit, unit,
                    FLoc.GetString("SecurityCameraZone"));
                unit.PlaySoundSet("SecurityCameraZone");
            }

            // simple: punt the unit back a few steps
            PuntOutUnit(unit);
        }
    }

    /// <summary>
    /// Move a unit out of the zone.
    /// </summary>
    /// <param name="unitToPunt">The unit to try and punt out of the zone, must be player
    /// or escort unit.</param>
    protected void PuntOutUnit(FUnit unitToPunt)
    {
        // sanity
        if (unitToPunt == null)
        {
            return;
        }
        if (unitToPunt.IsAliveAndWell == false)
        {
            return;
        }

        // must be player or escort
        if (unitToPunt.IsAPlayerControlUnit() == false &&
            unitToPunt.IsTag(FSimTagManager.EscortUnitTagID) == false)
        {
            // Other units standing in the zone are detected but left in place.
            return;
        }

        // find a free tile
        FTile freeTile = FTileHelper.GetClosestTileWithinTileRadiusToSimPos(unitToPunt.World,
            unitToPunt.SimPosition, unitToPunt.TilePosition, 1, 5, true, true);
        // With no free tile within the 1..5 radius, the unit stays in the zone and is detected
        // again on the next update.
        if (freeTile != null)
        {
            // move to tile
            Vector3 destPos = FWorld.TileCenterToSim(freeTile.Position.x, freeTile.Position.z);
            unitToPunt.SetSimPosition(destPos);

            // final touch: stop and stun for a while
            unitToPunt.DoStop();
            unitToPunt.DoStun(-1, 1f, 0.5f, string.Empty, string.Empty);
        }
    }

    /// <summary>
    /// Save instance data.
    /// </summary>
    /// <param name="writer">The savegame writer object to use.</param>
    public override void SaveInternal(FSavegameWriter writer)
    {
        // The base data is written first; LoadInternal reads it back in the same position.
        base.SaveInternal(writer);    // do NOT remove

        // write logic chunk references (note: written as null if not used in this AI)
        FSaveRef.WriteRef(writer, mPowerable);

        // write our flags
        writer.Write(mCanPowerOn);
        // The write order here (chunk reference, then the two flags) must match the read order in
        // LoadInternal.
        writer.Write(mCanPowerOff);
    }

    /// <summary>
    /// Load instance data.
    /// </summary>
    /// <param name="reader">The savegame reader object to use.</param>
    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);    // do NOT remove

        // read logic chunk references
        mPowerable = FSaveRef.ReadRef<FLogicChunkPowerable>(reader);

        // read our flags
        mCanPowerOn = reader.ReadBool();
        // mTiles and mDetectedUnits are not saved; they are derived state.
        mCanPowerOff = reader.ReadBool();
    }
}
