/*
 * Effect that spawns a batch of units, either rolled from a loot table or Count copies of one
 * prototype, on random distinct tiles of a zone or on the first control unit's tile. Each spawned
 * unit can be tagged, given a facing and sent toward a target found by tag, with targets handed
 * out round-robin. Spawns can be delayed by Delay plus a random deviation. In that case SpawnOne
 * runs later from a callback, and its result no longer affects Apply's return value.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FEffectSpawnUnit : FEffect<FContext>    
{
    #region Instance Properties
    public string Player { get; set; }
    public string ProtoUnit { get; set; }
    /// <summary>
    /// Count is used only when no LootTable is set.
    /// </summary>
    public int Count { get; set; }
    public string LootTable { get; set; }
    public string SpawnZone { get; set; }
    public bool SpawnOnControlUnit { get; set; }
    public string SpawnedUnitTag { get; set; }        
    public FAnim2DEntry.AnimFacing Facing { get; set; }
    public string MoveTargetTag { get; set; }        
    public bool Run { get; set; }
    public float Delay { get; protected set; }
    /// <summary>
    /// The actual delay is Delay plus a random value between -DelayDeviation and DelayDeviation,
    /// clamped at zero.
    /// </summary>
    public float DelayDeviation { get; protected set; }
    #endregion

    public FEffectSpawnUnit()
    {
        // Run defaults to true, so moving units run unless the XML sets Run to false.
        Run = true;
    }

    public override bool LoadXml(XmlElement root)
    {
        Player = root.GetAttrib("Player", Player);
        ProtoUnit = root.GetAttrib("ProtoUnit", ProtoUnit);
        Count = root.GetAttrib("Count", Count);
        LootTable = root.GetAttrib("LootTable", LootTable);
        SpawnZone = root.GetAttrib("SpawnZone", SpawnZone);
        SpawnOnControlUnit = root.GetAttrib("SpawnOnControlUnit", SpawnOnControlUnit);
        SpawnedUnitTag = root.GetAttrib("SpawnedUnitTag", SpawnedUnitTag);

        // Without a Facing attribute, a random facing is drawn from RangeInt(0, 7) once, at load
        // time. That facing is reused for every unit this effect spawns and is carried to copies
        // by DeepCopyData.
        string animFacingString = root.GetAttrib("Facing");
        if (string.IsNullOrEmpty(animFacingString))
        {
            Facing = (FAnim2DEntry.AnimFacing)FRandom.Generic.RangeInt(0, 7);
        }
        else
        {
            Facing = FEnum.Parse(animFacingString, FAnim2DEntry.AnimFacing.None);
            // A value that does not parse falls back to None and is reported through root.Fail;
            // loading then continues with the remaining attributes.
            if (Facing == FAnim2DEntry.AnimFacing.None)
            {                  
                root.Fail("Missing or incorrect facing: " + animFacingString);
            }
        }

        MoveTargetTag = root.GetAttrib("MoveTargetTag", MoveTargetTag);
        Run = root.GetAttrib("Run", Run);
        
        Delay = root.GetAttrib("Delay", Delay);
        DelayDeviation = root.GetAttrib("DelayDeviation", DelayDeviation);

        return true;            
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        FEffectSpawnUnit castEffect = (FEffectSpawnUnit)effect;
        castEffect.Player = this.Player;
        castEffect.ProtoUnit = this.ProtoUnit;
        castEffect.Count = this.Count;
        castEffect.LootTable = this.LootTable;
        castEffect.SpawnZone = this.SpawnZone;
        castEffect.SpawnOnControlUnit = this.SpawnOnControlUnit;
        castEffect.SpawnedUnitTag = this.SpawnedUnitTag;
        castEffect.Facing = this.Facing;
        castEffect.MoveTargetTag = this.MoveTargetTag;
        castEffect.Run = this.Run;
        castEffect.Delay = this.Delay;
        castEffect.DelayDeviation = this.DelayDeviation;
    }

    public override bool Apply(FContext context)
    {
        #region Sanity
        if (context == null || context.World == null) { return false; }
        #endregion

        // Find who will spawn the units.
        string spawnPlayer = Player;
        // With no Player attribute, the units go to the source unit's player; with neither set,
        // spawnPlayer stays null or empty and is passed on as it is.
        if (string.IsNullOrEmpty(spawnPlayer) && context.Source != null)
        {
            spawnPlayer = context.Source.Player.Name;
        }
                        
        // Get a list of protoUnits to spawn.
        List<FProtoUnit> protoUnitsToSpawn = null;
        // LootTable takes precedence over ProtoUnit and Count. An unknown ProtoUnit name leaves
        // the list empty, which fails the check below.
        if (!string.IsNullOrEmpty(LootTable))
        {
            protoUnitsToSpawn = FLootHelper.RollLootTable(context, LootTable);
        }
        else if (string.IsNullOrEmpty(ProtoUnit) == false && Count > 0)
        {
            protoUnitsToSpawn = new List<FProtoUnit>();
            FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(ProtoUnit);
            if (protoUnit != null)
            {
                for (int i = 0; i < Count; i++)
                {
                    protoUnitsToSpawn.Add(protoUnit);
                }
            }
        }

        #region Sanity
        if (protoUnitsToSpawn == null || protoUnitsToSpawn.Count <= 0) { return false; }
        #endregion
        
        // Prepare a list of locations to spawn the units. Use the control unit instead of a zone.
        List<FPoint2> locationsToSpawn = new List<FPoint2>();
        // On a control unit there is a single location, so only the first unit of the batch gets a
        // tile. A second unit finds the list empty, and Apply returns false after spawning the
        // first.
        if (SpawnOnControlUnit)
        {
            FUnit controlUnit = context.World.GetFirstControlUnit();
            locationsToSpawn.Add(FWorld.SimToTile(controlUnit.SimPosition));
        }
        else
        {
            FZone zone = context.World.GetZone(SpawnZone);
            #region Sanity
            if (zone == null) { return false; }
            #endregion

            // Each spawn removes its tile from this list, so a zone yielding 3 tiles can place at
            // most 3 units, and a 4th makes Apply return false.
            zone.GetTiles(locationsToSpawn);
        }

        // Build a command
        FMoveParameters moveParms = null;
        List<FUnit> moveTargets = new List<FUnit>();
        // When MoveTargetTag is set but no unit matches it, Apply fails before spawning anything.
        if (string.IsNullOrEmpty(MoveTargetTag) == false)
        {
            moveParms = new FMoveParameters();
            // Running and walking are exclusive: Run true allows only running, and Run false
            // allows only walking.
            moveParms.CanRun = Run;
            moveParms.CanWalk = !Run;
            context.World.GetUnitsByTags(context.Player, null, new FTargetTags(MoveTargetTag), null, false, moveTargets);
            #region Sanity
            if (moveTargets.Count <= 0)
            {
                return false;
            }
            #endregion
        }

        int moveTargetIndex = 0;
        for (int i = 0; i < protoUnitsToSpawn.Count; i++)
        {

            #region Sanity
            // Checked for each unit because every spawn uses up a tile. Units spawned before the
            // tiles ran out stay in the world.
            if (locationsToSpawn.Count <= 0)
            {
                return false;
            }
            #endregion

            //Select a random location
            int spawnTileIndex = FRandom.Generic.RangeIntExclusive(0, locationsToSpawn.Count);
            // RangeIntExclusive over the list count yields the index of an existing tile. Removing
            // that tile afterwards keeps two units of one batch off the same tile.
            Vector3 spawnPosition = FWorld.TileCenterToSim(locationsToSpawn[spawnTileIndex].x, locationsToSpawn[spawnTileIndex].z);
            locationsToSpawn.RemoveAt(spawnTileIndex);

            FUnit moveTarget = null;
            if (moveTargets.Count > 0)
            {
                // Targets are shared round-robin: with 5 units and 2 targets, the units go to
                // targets 0, 1, 0, 1, 0.
                moveTarget = moveTargets[moveTargetIndex];
                moveTargetIndex++;
                if (moveTargetIndex >= moveTargets.Count) { moveTargetIndex = 0; }
            }

            //Delaying the spawn?
            if (Delay > 0.0f)
            {
                float adjust = FRandom.Generic.RangeFloat(-DelayDeviation, DelayDeviation);
                // i is copied into a local so each delayed callback captures its own index rather
                // than the shared loop variable.
                int protoUnitsToSpawnIndex = i;
                // With Delay 2 and DelayDeviation 0.5, each unit waits between 1.5 and 2.5. The
                // clamp keeps a deviation larger than Delay from giving a negative wait.
                FGameUtil.DelayExecute(Mathf.Clamp(Delay + adjust, 0.0f, float.MaxValue), () =>
                {
                    SpawnOne(context.World, protoUnitsToSpawn[protoUnitsToSpawnIndex], spawnPlayer, spawnPosition, moveTarget, moveParms, Facing);
                });
            }
            else if (!SpawnOne(context.World, protoUnitsToSpawn[i], spawnPlayer, spawnPosition, moveTarget, moveParms, Facing))
            {
                // An immediate spawn failure stops the batch; units spawned earlier remain.
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Creates one unit and tags it with SpawnedUnitTag when that is set. When a move target is
    /// given, it orders the unit to move to the target's current position with a fresh command ID
    /// from the world. Without a move target it returns true, even if CreateUnit returned null.
    /// </summary>
    protected bool SpawnOne(FWorld world, FProtoUnit protoUnit, string player, Vector3 position, FUnit moveTarget, FMoveParameters moveParams, FAnim2DEntry.AnimFacing facing)
    {
        #region Sanity
        if (world == null || protoUnit == null) { return false; }
        #endregion

        FUnit unit = world.CreateUnit(protoUnit, player, position, facing);
        if (unit != null && string.IsNullOrEmpty(SpawnedUnitTag) == false) { unit.AddTag(SpawnedUnitTag, false); }

        #region Sanity
        if (moveTarget == null) { return true; }
        #endregion

        // A unit that was not created, or a null command from DoMove, counts as failure.
        if (unit == null || unit.DoMove(world.GetAndIncrementNextCommandID(), moveTarget, moveTarget.SimPosition, 0.0f, moveParams) == null) { return false; }

        return true;
    }
}
