/*
 * Runs a laser emitter from its powerable chunk. When powered on, it blocks movement, removes any
 * earlier beam, and places one beam unit per tile along its facing until it reaches a tile that is
 * not laser-passable. It then moves the player-controlled or escort units the beam hit to a nearby
 * tile and deals them 5 damage. When powered off, it stops blocking and removes the beam.
 * PostCreate applies the chunk's current state once, and later PoweredOn or PoweredOff
 * notifications call the same handlers.
 */
using System.Collections.Generic;
using UnityEngine;
[SaveVersion(0)]
public class FUnitAILaser2 : FUnitAI
{
    /// <summary>
    /// Name of the prototype used to spawn each beam segment; if no such prototype exists, no beam
    /// is built.
    /// </summary>
    public const string cLaserBodyName = "LaserBeam";

    #region Logic Chunk References
    protected FLogicChunkPowerable mPowerable;
    #endregion

    #region Scrap Pointers
    protected bool mCanPowerOn;
    protected bool mCanPowerOff;

    /// <summary>
    /// Beam segments are kept only as unit IDs, which are saved and looked up again in
    /// DestroyLaserBody.
    /// </summary>
    protected List<int> mLaserBodyIDs = new List<int>();
    /// <summary>
    /// Attackable units found on the beam tiles during the latest GenerateLaserBody; the list is
    /// cleared before each build and is not saved.
    /// </summary>
    protected List<FUnit> mUnitsHitByLaser = new List<FUnit>();
    #endregion

    public FUnitAILaser2()
    {

    }

    public override void Init(FUnit unit)
    {
        base.Init(unit);

        mPowerable = GetOneLogicChunk<FLogicChunkPowerable>();
        if (mPowerable != null)
        {
            mCanPowerOn = mPowerable.HasInputPin(FPin.PowerOn);
            mCanPowerOff = mPowerable.HasInputPin(FPin.PowerOff);
        }
    }

    /// <summary>
    /// Maps "Idle" to "IdleOn" or "IdleOff" from the power state. Without a powerable chunk, or in
    /// any other power state, "Idle" comes back unchanged, and every other name passes through as
    /// it is.
    /// </summary>
    public override string GetAnimName(string animName)
    {
        if (animName == "Idle")
        {
            if (mPowerable != null)
            {
                if (mPowerable.State == FLogicChunkPowerable.eState.PoweredOn)
                {
                    return "IdleOn";
                }
                else if (mPowerable.State == FLogicChunkPowerable.eState.PoweredOff)
                {
                    return "IdleOff";
                }
            }
            else
            {
                return "Idle";
            }
        }
        return animName;
    }

    /// <summary>
    /// A missing or disabled powerable chunk leaves the emitter as created, with no beam built and
    /// no obstruction change.
    /// </summary>
    public override void PostCreate()
    {
        base.PostCreate();

        if (FLogicChunk.IsValidAndEnabled(mPowerable))
        {
            if (mPowerable.State == FLogicChunkPowerable.eState.PoweredOn)
            {
                HandlePoweredOn();
            }
            else if (mPowerable.State == FLogicChunkPowerable.eState.PoweredOff)
            {
                HandlePoweredOff();
            }
        }
    }

    protected void HandlePoweredOn()
    {
        Unit.Obstructs = true;

        // Removing the old beam first means a repeated power-on does not leave a second chain of
        // segments behind.
        DestroyLaserBody();
        GenerateLaserBody();

        Unit.PlayAnim("Idle", -1, true);
    }

    protected void HandlePoweredOff()
    {
        Unit.Obstructs = false;
        
        DestroyLaserBody();

        Unit.PlayAnim("Idle", -1, true);
    }

    public override void OnLogicChunkNotification(FLogicChunk state, FPin pin, bool isInitOrLoad)
    {
        if (state == null || !LogicChunks.Contains(state) || !state.HasOutputPin(pin))
        {
            return;
        }

        if (pin == FPin.PoweredOn)
        {
            HandlePoweredOn();
        }
        else if (pin == FPin.PoweredOff)
        {
            HandlePoweredOff();
        }
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
    }

    /// <summary>
    /// The walk starts one offset away from the emitter's tile and adds a segment on each tile
    /// while IsTileLaserPassable holds, so the first blocking tile gets none. Facing Left steps by
    /// (0, -1) and facing Right by (1, 0); any other facing builds no beam.
    /// </summary>
    protected void GenerateLaserBody()
    {
        FProtoUnit bodyProto = FProtoUnitManager.GetProtoUnit(cLaserBodyName);
        if(bodyProto == null)
        {
            return;
        }

        FPoint2 checkPoint = FWorld.SimToTile(Unit.SimPosition);
        FPoint2 offset;
        if(Unit.Facing == FAnim2DEntry.AnimFacing.Left)
        {
            offset = new FPoint2(0, -1);
        }
        else if(Unit.Facing == FAnim2DEntry.AnimFacing.Right)
        {
            offset = new FPoint2(1, 0);
        }
        else
        {
            return;
        }

        mLaserBodyIDs.Clear();
        mUnitsHitByLaser.Clear();
        checkPoint += offset;
        while(Unit.World.IsTileLaserPassable(checkPoint))
        {
            AddLaserBodyToTile(bodyProto, checkPoint, mUnitsHitByLaser);
            checkPoint += offset;
        }

        // Units are moved only after every segment has been placed, using the list gathered tile
        // by tile.
        for(int unitIndex = 0; unitIndex < mUnitsHitByLaser.Count; unitIndex++)
        {
            PuntOutUnit(mUnitsHitByLaser[unitIndex]);
        }
    }

    /// <summary>
    /// Moves only living player-controlled or escort units; other attackable units on the beam are
    /// left in place. If the helper finds no tile, the unit is neither moved nor damaged.
    /// </summary>
    protected void PuntOutUnit(FUnit unitToPunt)
    {
        if(unitToPunt == null)
        {
            return;
        }
        if(unitToPunt.IsAliveAndWell == false)
        {
            return;
        }
        if (unitToPunt.IsAPlayerControlUnit() == false && unitToPunt.IsTag(FSimTagManager.EscortUnitTagID) == false)
        {
            return;
        }
        
        FTile tile = FTileHelper.GetClosestTileWithinTileRadiusToSimPos(
            unitToPunt.World, 
            unitToPunt.SimPosition, 
            unitToPunt.TilePosition, 
            1,
            5,
            true,
            true);
        if (tile != null)
        {
            Vector3 simPos = FWorld.TileCenterToSim(tile.Position.x, tile.Position.z);
            unitToPunt.SetSimPosition(simPos, true, false);

            // Deals 5 damage of the default type with no source unit, and only after the unit has
            // been moved.
            unitToPunt.TakeDamage(null, FDamageTypeManager.DefaultDamageTypeID, 5.0f);
        }
    }

    /// <summary>
    /// Records every attackable unit on the tile into the caller's list, without filtering, and
    /// spawns one beam unit there. It returns null and spawns nothing when the point has no tile.
    /// </summary>
    protected FUnit AddLaserBodyToTile(FProtoUnit bodyProto, FPoint2 point, List<FUnit> unitsHitByLaser)
    {
        FTile tile = Unit.World.GetTile(point);
        if (tile == null)
        {
            return null;
        }
        for (int unitIndex = 0; unitIndex < tile.Units.Count; unitIndex++)
        {
            if (tile.Units[unitIndex].IsTag(FSimTagManager.AttackableTagID))
            {
                unitsHitByLaser.Add(tile.Units[unitIndex]);
            }
        }

        // Y is the floor, so we don't need to change the high
        Vector3 laserSimPos = FWorld.TileCenterToSim(point.x, point.z);

        // The segment belongs to the emitter's player and uses the emitter's facing.
        FUnit laserPart = Unit.World.CreateUnit(bodyProto,
            Unit.Player.Name,
            laserSimPos,
            Unit.Facing,
            true,
            "");

        // Only the GameObject is raised by half a tile height; the simulation position stays on
        // the floor.
        Vector3 laserPos = laserPart.GO.transform.position;
        laserPos.y += FWorld.cHalfTileHeight;
        laserPart.GO.transform.position = laserPos;
        mLaserBodyIDs.Add(laserPart.ID);

        return laserPart;
    }

    /// <summary>
    /// IDs whose unit no longer exists are skipped. The others are queued for removal rather than
    /// removed at once, and the ID list is emptied in every case.
    /// </summary>
    protected void DestroyLaserBody()
    {
        foreach (int id in mLaserBodyIDs)
        {
            FUnit laserPart = Unit.World.GetUnit(id);
            if(laserPart != null)
            {
                Unit.World.QueueUnitForRemoval(laserPart);
            }
        }
        mLaserBodyIDs.Clear();
    }

    #region save/load
    /// <summary>
    /// Fields are written in the same order LoadInternal reads them; the hit-unit list is left out
    /// because it is rebuilt on the next power-on.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        writer.WriteRef(mPowerable);
        writer.Write(mCanPowerOn);
        writer.Write(mCanPowerOff);
        writer.Write(mLaserBodyIDs);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        mPowerable = reader.ReadRef<FLogicChunkPowerable>();
        mCanPowerOn = reader.ReadBool();
        mCanPowerOff = reader.ReadBool();
        mLaserBodyIDs = reader.ReadIntList(false);
    }
    #endregion
}
