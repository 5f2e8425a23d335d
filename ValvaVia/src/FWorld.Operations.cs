/*
 * Holds the world's runtime operations: it reads client settings from XML, creates units and
 * projectiles, issues stop, move and work commands, answers area and path queries, and resolves
 * target-tag sequences to sim IDs. Unit IDs come from mNextUnitID and projectile IDs from
 * mNextProjectileID, and each counter is consumed only after the prototype and player checks pass.
 * Every unit-creating overload ends by registering the unit with AddUnit into mUnits, and the
 * named overloads also enter it into mUnitUniqueNameToIDMap, which maps each unique name to
 * exactly one ID. Pathing goes through the shared mPather, which is reset before each search, or
 * through Unity's NavMesh, and both report FPather.PathResult values.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using UnityEngine;
using System.Xml.Linq;
using ValvaVia;
using UnityEngine.SceneManagement;

public partial class FWorld : MonoBehaviour, ISaveRef, FRootInputHandlerInterface, FInputHandlerInterface
{
    #region Operations

    /// <summary>
    /// Each attribute read passes the current value as the fallback, so an attribute missing from
    /// root leaves that setting unchanged rather than resetting it. Child elements are matched by
    /// name, and unrecognized ones are ignored.
    /// </summary>
    public void ProcessClientInfo(XmlElement root)
    {
        ShowPostgameStats = root.GetAttrib("ShowPostgameStats", ShowPostgameStats);
        ShowStatusText = root.GetAttrib("ShowStatusText", ShowStatusText);
        ShowCardPlayText = root.GetAttrib("ShowCardPlayText", ShowCardPlayText);
        ShowTable = root.GetAttrib("ShowTable", ShowTable);
        ForceUnitStats = root.GetAttrib("ForceUnitStats", ForceUnitStats);
        AutoTurnEnd = root.GetAttrib("AutoTurnEnd", AutoTurnEnd);
        IgnoreWarnTurnEnd = root.GetAttrib("IgnoreWarnTurnEnd", IgnoreWarnTurnEnd);
        FirstRewardDetails = root.GetAttrib("FirstRewardDetails", FirstRewardDetails);
        ErrorOnOffMapDrag = root.GetAttrib("ErrorOnOffMapDrag", ErrorOnOffMapDrag);
        PlayerInvulnerable = root.GetAttrib("PlayerInvulnerable", PlayerInvulnerable);
        LootDisabled = root.GetAttrib("LootDisabled", LootDisabled);
        ForcePlayerCharacter = root.GetAttrib("ForcePlayerCharacter", ForcePlayerCharacter);

        // When a character name is forced and a prototype exists under that name plus
        // "Controller", the longer name is used instead. For example, "Agent" becomes
        // "AgentController" only if that prototype exists; otherwise "Agent" is kept.
        if (FCoreUtil.Valid(ForcePlayerCharacter))
        {
            string hack = ForcePlayerCharacter + "Controller";
            if (FProtoUnitManager.GetProtoUnit(hack) != null)
            {
                ForcePlayerCharacter = hack;
            }
        }

        // If an element name repeats, the later element overwrites the value read from the earlier
        // one.
        foreach (var element in root.Elements())
        {
            if (element.Name == "TapGroundExplosion")
            {
                mGroundExplosionFX = element.GetAttrib("Name", mGroundExplosionFX);
            }
            else if (element.Name == "MusicTheme")
            {
                MusicTheme = element.GetAttrib("Name", MusicTheme);
            }
            else if (element.Name == "AmbientLoop")
            {
                AmbientLoop = element.GetAttrib("Name", AmbientLoop);
            }
            else if (element.Name == "GameDuration")
            {
                mGameDuration = element.GetAttrib("Seconds", mGameDuration);
            }
            else if (element.Name == "MapMarkers")
            {
                // Markers are appended to any that are already loaded, and nothing in this path
                // clears mMapMarkers first.
                LoadMapMarkers(element);
            }
        }
    }

    /// <summary>
    /// Skips child nodes that are not elements, such as comments or text, and reads only
    /// "MapMarker" elements. A marker whose LoadXML returns false is dropped. The list is created
    /// on the first successful marker, so mMapMarkers stays null when none load.
    /// </summary>
    protected void LoadMapMarkers(XmlElement root)
    {
        if (root == null)
        {
            return;
        }
        foreach (var node in root.ChildNodes)
        {
            var element = node as XmlElement;

            if (element == null)
            {
                continue;
            }
            if (element.Name == "MapMarker")
            {
                FMapMarker marker = new FMapMarker();
                bool result = marker.LoadXML(element);
                if (result)
                {
                    if (mMapMarkers == null)
                    {
                        mMapMarkers = new List<FMapMarker>();
                    }
                    mMapMarkers.Add(marker);
                }
            }
        }
    }

    /// <summary>
    /// Returns null, and consumes no projectile ID, if the prototype, source or target is missing
    /// or the player name does not resolve. Projectile IDs come from their own counter, separate
    /// from unit IDs. The projectile is given its prototype, post-loaded if requested, given a game
    /// object, registered with AddUnit, and only then launched with DoProjectile.
    /// </summary>
    public FUnit CreateProjectile(string playerName, FProtoUnit protoUnit, FSpell spell, FUnit source, FUnit target, FAttackInfo attackInfo, bool doPostLoad = true)
    {
        if (protoUnit == null || source == null || target == null)
        {
            return null;
        }

        FPlayer player = GetPlayer(playerName);
        if (player == null)
        {
            return null;
        }

        FUnit projectile = new FUnit(this, player, mNextProjectileID++);
        // The same flag is passed to SetProtoUnit and controls the PostLoad call below, so both
        // see the same choice.
        projectile.SetProtoUnit(protoUnit, doPostLoad);

        if (doPostLoad)
        {
            projectile.PostLoad();
        }

        projectile.CreateGO();

        // Records the sim position that the unit holds after SetProtoUnit and CreateGO, before
        // DoProjectile runs.
        projectile.SpawnPosition = projectile.SimPosition;

        AddUnit(projectile);

        projectile.DoProjectile(source, target, spell, attackInfo);

        return projectile;
    }

    /// <summary>
    /// Empties mUnits by repeatedly taking its first entry until the count reaches zero. Each unit
    /// releases its resources and is removed by ID, and units with a unique name are also removed
    /// from the name map. The ID counters are not reset here.
    /// </summary>
    public void RefreshFromSimWorld()
    {
        while (mUnits.Count > 0)
        {
            var unit = mUnits.First().Value;
            unit.ReleaseStuff();

            mUnits.Remove(unit.ID);

            if (!string.IsNullOrEmpty(unit.UniqueName))
            {
                mUnitUniqueNameToIDMap.Remove(unit.UniqueName);
            }
        }
    }

    /// <summary>
    /// An empty player name falls back to the placement's player. The prototype and facing also
    /// come from the placement.
    /// </summary>
    public FUnit CreateUnit(FUnitPlacement placement, string playerName, Vector3 position, bool doPostLoad)
    {
        if (string.IsNullOrEmpty(playerName))
        {
            playerName = placement.PlayerName;
        }

        // This delegates to the prototype overload, which already calls AddUnit and registers any
        // unique name the unit has at that point.
        var unit = CreateUnit(placement.GetProtoUnit(), playerName, position, placement.Facing, doPostLoad, "");

        if (unit == null)
        {
            return null;
        }

        unit.SetPlacement(placement);

        // Registration runs again after SetPlacement. If the unit is already mapped under the same
        // name, nothing changes and true is returned. If the unit now has a name that is not yet
        // mapped, the old entries for its ID are dropped and the new name is added.
        AddUnitToUniqueNameIDMap(unit);

        return unit;
    }

    /// <summary>
    /// Returns false for a null or unnamed unit. If the name is already mapped, it returns true
    /// only when the name maps to this same ID, so a name held by another unit is never taken over.
    /// Otherwise any other names mapped to this ID are removed first, so each ID keeps at most one
    /// name. Example: with {"Guard":5}, unit 5 named "Boss" removes "Guard" and adds "Boss"→5.
    /// </summary>
    protected bool AddUnitToUniqueNameIDMap(FUnit unit)
    {
        if (unit == null || string.IsNullOrEmpty(unit.UniqueName))
        {
            return false;
        }

        if (mUnitUniqueNameToIDMap.ContainsKey(unit.UniqueName))
        {
            if (mUnitUniqueNameToIDMap.Get<string, int>(unit.UniqueName) == unit.ID)
            {
                return true;
            }
            return false;
        }

        if (mUnitUniqueNameToIDMap.ContainsValue(unit.ID))
        {
            // Iterates over a snapshot copy so that entries can be removed from the map during the
            // loop.
            List<KeyValuePair<string, int>> cachedList = mUnitUniqueNameToIDMap.ToList();
            foreach (var kvp in cachedList)
            {
                if (kvp.Value == unit.ID)
                {
                    mUnitUniqueNameToIDMap.Remove(kvp.Key);
                }
            }
        }

        mUnitUniqueNameToIDMap.Add(unit.UniqueName, unit.ID);

        HandleNewUniqueNameAdded(unit);

        return true;
    }

    /// <summary>
    /// Quest markers are refreshed for a new name only after post-load scene setup has completed,
    /// so names added before that point do not trigger a refresh.
    /// </summary>
    protected void HandleNewUniqueNameAdded(FUnit unit)
    {
        if (mPostLoadSceneComplete)
        {
            ShowQuestMarkers();
        }
    }

    /// <summary>
    /// A non-empty forcedProtoUnit replaces the saved unit's prototype. An empty player name falls
    /// back to the prototype's default player. No ID is consumed unless both the prototype and the
    /// player resolve.
    /// </summary>
    public FUnit CreateUnit(FFateSaveGameUnit savedUnit, string playerName, Vector3 position, FAnim2DEntry.AnimFacing facing, bool doPostLoad, string forcedProtoUnit = null)
    {
        FProtoUnit protoUnit = null;
        if (string.IsNullOrEmpty(forcedProtoUnit))
        {
            protoUnit = savedUnit.GetProtoUnit();
        }
        else
        {
            protoUnit = FProtoUnitManager.GetProtoUnit(forcedProtoUnit);
        }

        if (protoUnit == null)
        {
            return null;
        }

        if (string.IsNullOrEmpty(playerName))
        {
            playerName = protoUnit.DefaultPlayer;
        }
        FPlayer player = GetPlayer(playerName);
        if (player == null)
        {
            return null;
        }

        int id = mNextUnitID++;
        
        FUnit unit = new FUnit(this, player, id);
        if (savedUnit.InventoryItems != null)
        {
            // The inventory is created and filled from the saved items before SetProtoUnit runs.
            // Each item is recreated from its prototype name with its saved quantity, and
            // doPostLoad is passed through.
            unit.CreateInventory();
            foreach (var item in savedUnit.InventoryItems)
            {
                unit.Inventory.AddAndCreateItem(FProtoUnitManager.GetProtoUnit(item.ProtoUnitName), item.Quantity, doPostLoad, true, true);
            }
        }
        unit.SetProtoUnit(protoUnit, doPostLoad);
        unit.CreateGO();
        unit.SetFacing(facing, false);
        unit.CreateUnitAI(protoUnit.AIType);
        // The AI is created before the position is set, and PostLoad runs only after the position,
        // spawn point, hitpoints and energy are in place.
        unit.SetSimPosition(position, true, false);

        unit.SpawnPosition = position;

        // The saved hitpoints act as a fraction of the maximum. For example, 0.5 with a maximum of
        // 200 gives 100. The maximum is read after SetProtoUnit has run. Energy, by contrast, is
        // restored as an absolute value.
        unit.Hitpoints = ( savedUnit.HitpointPercentage * unit.MaximumHitpoints.Value );
        unit.Energy = savedUnit.Energy;

        if (doPostLoad)
        {
            unit.PostLoad();
        }

        AddUnitToUniqueNameIDMap(unit);

        AddUnit(unit);

        return unit;
    }

    /// <summary>
    /// Same sequence as the plain prototype overload, except that the unique name and a boolean
    /// logic chunk are both initialized from the signal boolean when one is given.
    /// </summary>
    public FUnit CreateUnit(FProtoUnit protoUnit, FSignalBoolean boolean, string playerName, Vector3 position, FAnim2DEntry.AnimFacing facing, bool doPostLoad)
    {

        if (protoUnit == null)
        {
            return null;
        }

        if (string.IsNullOrEmpty(playerName))
        {
            playerName = protoUnit.DefaultPlayer;
        }
        FPlayer player = GetPlayer(playerName);
        if (player == null)
        {
            return null;
        }

        int id = mNextUnitID++;

        FUnit unit = new FUnit(this, player, id);
        unit.SetProtoUnit(protoUnit, doPostLoad);
        unit.CreateGO();
        unit.SetFacing(facing, false);
        // The unique name is taken from boolean only when a signal boolean is given.
        if (boolean != null)
        {
            unit.UniqueName = boolean.UnitName;
        }
        // The AI has to exist before the lookup below can find its boolean logic chunk.
        unit.CreateUnitAI(protoUnit.AIType);

        var logicBoolean = unit.AI.GetOneLogicChunk<FLogicChunkBoolean>();
        // Initialization happens only when the AI has a boolean chunk and a signal boolean was
        // passed. Either one missing skips it.
        if (logicBoolean != null && boolean != null)
        {
            logicBoolean.InitFromSignalBoolean(boolean);
        }

        unit.SetSimPosition(position, true, false);

        unit.SpawnPosition = position;

        if (doPostLoad)
        {
            unit.PostLoad();
        }
        AddUnitToUniqueNameIDMap(unit);

        AddUnit(unit);

        return unit;
    }

    /// <summary>
    /// An empty uniqueName keeps whatever UniqueName the unit already has after SetProtoUnit. A
    /// non-empty one is applied before PostLoad and before the name-map registration.
    /// </summary>
    public FUnit CreateUnit(FProtoUnit protoUnit, string playerName, Vector3 position, FAnim2DEntry.AnimFacing facing, bool doPostLoad = true, string uniqueName = "")
    {

        if (protoUnit == null)
        {
            return null;
        }

        if (string.IsNullOrEmpty(playerName))
        {
            playerName = protoUnit.DefaultPlayer;
        }
        FPlayer player = GetPlayer(playerName);
        if (player == null)
        {
            return null;
        }

        int id = mNextUnitID++;

        FUnit unit = new FUnit(this, player, id);
        unit.SetProtoUnit(protoUnit, doPostLoad);
        unit.CreateGO();
        unit.SetFacing(facing, false);
        unit.CreateUnitAI(protoUnit.AIType);

        unit.SetSimPosition(position, true, false);

        unit.SpawnPosition = position;

        if (!string.IsNullOrEmpty(uniqueName))
        {
            unit.UniqueName = uniqueName;
        }

        if (doPostLoad)
        {
            unit.PostLoad();
        }

        AddUnitToUniqueNameIDMap(unit);

        AddUnit(unit);

        return unit;
    }

    /// <summary>
    /// Builds a unit with no game object, facing, AI or explicit position, for use as an inventory
    /// item. It takes the player directly instead of resolving a name, is not entered into the
    /// unique-name map, but is still added to mUnits. It uses the same ID counter as world units.
    /// </summary>
    public FUnit CreateUnitForInventory(FProtoUnit protoUnit, FPlayer player, bool doPostLoad)
    {
        if (protoUnit == null)
        {
            return null;
        }

        if (player == null)
        {
            return null;
        }

        int id = mNextUnitID++;

        FUnit unit = new FUnit(this, player, id);
        unit.SetProtoUnit(protoUnit, doPostLoad);

        if (doPostLoad)
        {
            unit.PostLoad();
        }

        // The spawn position copies whatever SimPosition the unit holds after SetProtoUnit and the
        // optional PostLoad.
        unit.SpawnPosition = unit.SimPosition;

        AddUnit(unit);

        return unit;
    }

    /// <summary>
    /// The ID is used directly as an index into DebugUnitStrings. IDs at or beyond the list's count
    /// get a placeholder message instead.
    /// </summary>
    public string GetUnitDebugString(int id)
    {
        if(id < DebugUnitStrings.Count)
        {
            return DebugUnitStrings[id];
        }
        return "out of bounds, no debug info";
    }

    private void AddDebugInfo(FUnit unit)
    {
    }

    public bool CanGiveSimCommands()
    {
        return true;
    }

    /// <summary>
    /// Looks up the summon-pending effect game object stored for the tile. When one is found, it is
    /// removed from the map and destroyed, and the method returns true. A missing entry returns
    /// false, and so does an entry that holds null; such an entry is left in the map.
    /// </summary>
    public bool TryRemoveSummonPendingEffectOnTile(FPoint2 tile)
    {
        GameObject effect = null;
        mSummonPendingEffectGOs.TryGetValue(tile, out effect);

        if (effect == null)
        {
            return false;
        }
        
        mSummonPendingEffectGOs.Remove(tile);
        UnityEngine.Object.Destroy(effect);
        
        return true;
    }

    /// <summary>
    /// Returns the ID of the first player, in list order, that is not the world player, not the
    /// given player and not allied with it, or -1 if none qualifies. Example: with [World, P1, P2]
    /// and P1 passed, if P2 is not allied with P1, the result is P2's ID. The player must be
    /// non-null once a candidate reaches the IsAlly check.
    /// </summary>
    public int GetEnemyPlayerID(FPlayer player)
    {
        for (int i = 0; i < mPlayers.Count; i++)
        {
            if (mPlayers[i].IsWorld)
                continue;
            if (mPlayers[i] == player)
                continue;
            if (mPlayers[i].IsAlly(player.ID))
                continue;

            return mPlayers[i].ID;
        }

        return -1;
    }

    public bool GetIsInEditor()
    {
        return false;
    }

    /// <summary>
    /// Null units and units that are not alive and well are rejected before DoStop is called.
    /// </summary>
    public bool DoStopUnit(FUnit unit, int commandID)
    {
        if (unit == null || !unit.IsAliveAndWell)
        {
            return false;
        }

        return unit.DoStop(false);
    }

    public bool DoMoveUnit(FUnit unit, int commandID, Vector3 targetPosition)
    {
        if (unit == null || !unit.IsAliveAndWell)
        {
            return false;
        }

        FMoveParameters moveParams = new FMoveParameters();
        // The move counts as issued only when DoMove returns a non-null result. No target unit is
        // passed, so the move is toward the position alone.
        if (unit.DoMove(commandID, null, targetPosition, 0.01f, moveParams) == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks both units, then lets a player control unit hand the task to a better-suited
    /// character. A pickup target is then tried as an immediate spell application, and DoWork is
    /// used only if that fails.
    /// </summary>
    public bool DoWorkUnit(int commandID, string inputName, FUnit unit, 
        FUnit targetUnit
        )
    {
        if (unit == null || !unit.IsAliveAndWell)
        {
            return false;
        }

        if (targetUnit == null || !targetUnit.IsAliveAndWell)
        {
            return false;
        }
        
        if (!unit.CanInterruptActions())
        {
            return false;
        }

        // For player control units, the target's tag selects the capability tag a worker needs.
        // The first match wins, in the order vent, bolt cutter, hacking. Targets with none of
        // these tags leave the acting unit unchanged.
        if (unit.IsAPlayerControlUnit())
        {
            int checkTagID = -1;
            if (targetUnit.IsTag(FSimTagManager.VentTagID))
            {
                checkTagID = FSimTagManager.CanWarpTagID;
            }
            else if (targetUnit.IsTag(FSimTagManager.NeedsBoltCutterTagID))
            {
                checkTagID = FSimTagManager.BoltCutterTagID;
            }
            else if (targetUnit.IsTag(FSimTagManager.NeedsHackingSkillsTagID))
            {
                checkTagID = FSimTagManager.HackingSkillsTagID;
            }

            if (checkTagID != -1)
            {
                FPlayer player = unit.Player;

                FApp.PageWorld.HandleCharacterAutoSwitch(player.RewiredPlayer, checkTagID);

                // The work is issued for the player's control unit as it stands after the
                // auto-switch, which can be a different unit from the one passed in.
                unit = player.ControlUnit;
            }
        }
        bool allowGearSwap = false;
        bool randomize = false;
        FUnit specificEquippedItem = null;
        string specificSpellName = "";
        // Use the pickup function to handle the pickup tag
        if (targetUnit != null
            && targetUnit.IsTag(FSimTagManager.PickupTagID)
            && TryImmediatePickup(inputName, unit, targetUnit, allowGearSwap, randomize, specificEquippedItem, specificSpellName))
        {
            return true;
        }

        if (unit.DoWork(commandID, inputName, targetUnit, allowGearSwap, randomize, specificEquippedItem, specificSpellName, null) == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Resolves the spell that DoWork would use, requires the target to be within the spell's
    /// minimum and maximum range, and builds target data with this unit as the source and a single
    /// target. The spell is then checked with CanApply and applied at once. Any failure returns
    /// false, and the caller then falls back to a regular DoWork.
    /// </summary>
    private bool TryImmediatePickup(string inputName, FUnit unit, FUnit targetUnit, bool allowGearSwap, bool randomize, FUnit specificEquippedItem, string specificSpellName)
    {
        if (unit == null)
        {
            return false;
        }

        FUnit caster;
        FSpell spell;
        if (!unit.GetDoWorkInfo(inputName, targetUnit, allowGearSwap, randomize, specificEquippedItem, specificSpellName, out caster, out spell))
        {
            return false;
        }

        if (spell == null)
        {
            return false;
        }

        if (!FUnitAction.IsTargetInRange(unit, targetUnit, spell.MaximumRange, spell.MinimumRange))
        {
            return false;
        }

        FSpellTargetData targetData = new FSpellTargetData();
        targetData.SourceID = unit.SimID;
        targetData.AddTarget(targetUnit.SimID, unit.World);
        targetData.AttackInfo = null;
        targetData.CameraID = unit.PlayerID;

        if (spell.CanApply(unit.World, FRandom.Generic, targetData, -1) != FSpell.CanApplyStatus.Success)
        {
            return false;
        }

        if (spell.Apply(unit.World, targetData, false))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Picks a length from the random range along the x axis, then rotates it by a random angle
    /// around the up axis. The result is a horizontal offset with y equal to zero. Example: a
    /// length of 2 rotated by 90 degrees gives about (0, 0, -2).
    /// </summary>
    public Vector3 GetRandomOffset(float min, float max)
    {
        float rand = FRandom.Generic.RangeFloat(min, max);
        Vector3 offset = new Vector3(rand, 0, 0);
        return (Quaternion.AngleAxis(FRandom.Generic.RangeFloat(0, 360), Vector3.up) * offset);
    }

    public void EndGame(bool win)
    {
    }

    /// <summary>
    /// A negative radius appends every unit that passes the filter, with no deduplication against
    /// existing results. Otherwise, units already in results are kept, and the scan adds units from
    /// the tiles covering the square around the position. Each added unit must pass the optional
    /// sphere-distance check and the filter. results is then rebuilt from the set, so no unit
    /// appears twice.
    /// </summary>
    public void GetUnitsInArea(Vector3 Position, float radius, List<FUnit> results, Func<FUnit, bool> evaluateFunc = null, bool requireSimPositionInRange = true)
    {
        if (radius < 0)
        {
            foreach (var unit in mUnits.Values)
            {
                if (evaluateFunc == null || evaluateFunc(unit))
                {
                    results.Add(unit);
                }
            }
            return;
        }

        // The scratch set is seeded with the existing results, so those entries survive the
        // rebuild and are skipped during the scan.
        mScratchpadResultsSet.Clear();
        for (int i = 0; i < results.Count; i++)
        {
            mScratchpadResultsSet.Add(results[i]);
        }

        // Bounds are truncated to tile indices and clamped to the map. Example: position (3.2, _,
        // 4.7) with radius 1.5 gives x from 1 to 5 and z from 3 to 6. The extra 0.5 on the upper
        // bounds widens the range by one tile when the fractional part reaches 0.5.
        int minX = (int)(Position.x - radius);
        if (minX < 0)
        {
            minX = 0;
        }

        int maxX = (int)(Position.x + radius + 0.5f);
        if (maxX >= ProtoWorld.Width)
        {
            maxX = ProtoWorld.Width - 1;
        }

        int minZ = (int)(Position.z - radius);
        if (minZ < 0)
        {
            minZ = 0;
        }

        int maxZ = (int)(Position.z + radius + 0.5f);
        if (maxZ >= ProtoWorld.Height)
        {
            maxZ = ProtoWorld.Height - 1;
        }

        float checkRadiusSqr = (radius * radius);
        
        List<FUnit> tileUnits = null;
        int tileUnitCount = 0;
        for (int z = minZ; z <= maxZ; z++)
        {
            for (int x = minX; x <= maxX; x++)
            {
                // The tile map is indexed by row z first, then column x. Empty tiles are null and
                // are skipped.
                if (mTileMap[z][x] != null)
                {
                    tileUnits = mTileMap[z][x].Units ;
                    if (tileUnits != null)
                    {
                        tileUnitCount = tileUnits.Count;
                        for (int i = 0; i < tileUnitCount; i++)
                        {
                            var unit = tileUnits[i];
                            if(unit == null)
                            {
                                continue;
                            }
                            if(mScratchpadResultsSet.Contains(unit))
                            {
                                continue;
                            }
                            if(requireSimPositionInRange)
                            {
                                // Squared distances are compared, which avoids a square root. The
                                // difference includes y, so height counts toward the radius. When
                                // the check is off, every unit on the scanned tiles qualifies.
                                if( (Position - unit.SimPosition).sqrMagnitude > checkRadiusSqr)
                                {
                                    continue;
                                }
                            }

                            if (evaluateFunc != null)
                            {
                                if (!evaluateFunc(unit))
                                {
                                    continue;
                                }
                            }

                            mScratchpadResultsSet.Add(unit);
                        }
                    }
                }
            }
        }

        results.Clear();
        results.AddRange(mScratchpadResultsSet);
    }

    /// <summary>
    /// Alliance is set in both directions so that IsAlly agrees from either side. If either player
    /// is null, nothing changes.
    /// </summary>
    public void SetAllies(FPlayer player1, FPlayer player2)
    {
        if (player1 == null || player2 == null)
        {
            return;
        }

        player1.SetAlliance(player2.ID, FPlayer.Alliances.Ally);
        player2.SetAlliance(player1.ID, FPlayer.Alliances.Ally);
    }

    /// <summary>
    /// Spawns the circle telegraph effect 1.5 units above the point and scales it uniformly to the
    /// diameter, so a radius of 3 gives a scale of 6. The timer component on the spawned object is
    /// set up with the duration and the completion action. Returns null if the effect or the
    /// spawned object is missing.
    /// </summary>
    public FTelegraphTimer SpawnCircleTelegraphAtPoint(Vector3 targetPoint, float time, float radius, Action completeAction)
    {
        FImpactEffect effect = FImpactEffectManager.GetImpactEffect("Telegraph_Circle");

        if (effect != null)
        {
            targetPoint += (Vector3.up * 1.5f);
            var visObject = effect.SpawnAtPosition(targetPoint);

            if (visObject != null)
            {
                visObject.GO.transform.localScale = Vector3.one * radius * 2;
                var timer = visObject.GO.GetComponent<FTelegraphTimer>();
                timer.Setup(time, true, completeAction);

                return timer;
            }
        }

        return null;
    }

    /// <summary>
    /// Walks every root object of every loaded scene recursively. Each renderer on the ground layer
    /// has any material whose render queue is not cTerrainRenderQueue replaced by a copy set to
    /// that queue. The original materials are left untouched.
    /// </summary>
    protected void ForceGroundRenderQueues()
    {
        var materialDict = new Dictionary<Material, Material>();
        var rootObjsPerScene = new List<GameObject>();
        for (int sceneIdx = 0; sceneIdx < SceneManager.sceneCount; ++sceneIdx)
        {
            var scene = SceneManager.GetSceneAt(sceneIdx);
            rootObjsPerScene.Clear();
            scene.GetRootGameObjects(rootObjsPerScene);
            for (int rootIdx = 0; rootIdx < rootObjsPerScene.Count; ++rootIdx)
            {
                rootObjsPerScene[rootIdx].ApplyFunctionRecursive(
                go =>
                {
                    if (go.layer != FPhysicsLayers.GroundIndex)
                    {
                        return;
                    }
                    var r = go.GetComponent<Renderer>();
                    if (r == null)
                    {
                        return;
                    }
                    var materials = r.sharedMaterials;
                    for (int i = 0; i < materials.Length; i++)
                    {
                        var mat = materials[i];
                        if (mat.renderQueue != cTerrainRenderQueue)
                        {
                            // The dictionary maps each original material to its single copy, so
                            // renderers that share a material also share the same replacement.
                            var dupe = materialDict.Get(mat, null);
                            if (dupe == null)
                            {
                                dupe = new Material(materials[i]);
                                dupe.renderQueue = cTerrainRenderQueue;
                                materialDict[mat] = dupe;
                            }
                            materials[i] = dupe;
                        }
                    }
                    // The array is assigned back because changes to the array returned by
                    // sharedMaterials do not affect the renderer.
                    r.sharedMaterials = materials;
                }
            );
            }
        }
    }

    /// <summary>
    /// A null unit fails without touching resultPath. Otherwise the path and the shared pather
    /// state are cleared before each search, so ignored units from earlier calls do not carry over.
    /// The range is floored to whole tiles, so 2.9 becomes 2. The search is bounded only by the
    /// extreme tile coordinates.
    /// </summary>
    public FPather.PathResult FindPath(FUnit unit, Vector3 startPosition, FUnit targetUnit, Vector3 goalPosition, float range, List<int> ignoreUnits, FPath resultPath, bool forceOrthoLastMove, bool avoidSecurityCameras, bool allowSubtileEndpoint)
    {
        if(unit == null)
        {
            return FPather.PathResult.Fail;
        }

        resultPath.Clear();

        mPather.CleanUp();

        if (ignoreUnits != null)
        {
            mPather.AddIgnoreUnits(ignoreUnits, false);
        }

        int floorRange = Mathf.FloorToInt(range);
        // Waypoint smoothing applies only to units with the control-unit tag, and only when the
        // game variables exist and enable it.
        bool allowWaypointSmoothing = unit.IsTag(FSimTagManager.ControlUnitTagID) && FMeta.GameVariables != null && FMeta.GameVariables.PatherWaypointSmoothing;

        var result = mPather.FindPath(startPosition, goalPosition, unit, targetUnit, resultPath, floorRange, allowWaypointSmoothing, FPoint2.min, FPoint2.max, false, true, forceOrthoLastMove, avoidSecurityCameras, allowSubtileEndpoint);

        return result;
    }

    /// <summary>
    /// pathLength starts at the maximum float value and is then set to the length of whatever path
    /// the search produced, even when the search fails. Success means Complete or InRangeAtStart,
    /// so a Partial path returns false. unit must be non-null, because it is dereferenced before
    /// FindPath runs.
    /// </summary>
    public bool CanPathToUnit(FUnit unit, FUnit targetUnit, float range, out float pathLength)
    {
        pathLength = Single.MaxValue;

        if (targetUnit == null)
        {
            return false;
        }

        bool avoidSecurityCameras = false;
        // Player control units and escort units avoid security cameras, unless they are also world
        // control units.
        if (unit.IsAPlayerControlUnit() || unit.IsTag(FSimTagManager.EscortUnitTagID))
        {
            if (!unit.IsAWorldControlUnit())
            {
                avoidSecurityCameras = true;
            }
        }
        
        FPath path = new FPath();
        FPather.PathResult pathResult = FindPath(unit, unit.SimPosition, targetUnit, targetUnit.SimPosition, range, null, path, false, avoidSecurityCameras, false);
        pathLength = path.CalculateLength();

        if ( pathResult == FPather.PathResult.Complete || pathResult == FPather.PathResult.InRangeAtStart)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// An impassable target tile fails at once, leaving pathLength at the maximum float value.
    /// Otherwise this works like CanPathToUnit, but with a position goal and no target unit.
    /// </summary>
    public bool CanPathToPosition(FUnit unit, Vector3 simPosition, float range, out float pathLength)
    {
        pathLength = Single.MaxValue;
        
        FPoint2 targetPoint = SimToTile(simPosition);
        if(!CheckTilePassability(targetPoint, unit, null, null))
        {
            return false;
        }

        bool avoidSecurityCameras = false;
        if (unit.IsAPlayerControlUnit() || unit.IsTag(FSimTagManager.EscortUnitTagID))
        {
            if (!unit.IsAWorldControlUnit())
            {
                avoidSecurityCameras = true;
            }
        }
        
        FPath path = new FPath();
        FPather.PathResult result = FindPath(unit, unit.SimPosition, null, simPosition, range, null, path, false, avoidSecurityCameras, false);
        pathLength = path.CalculateLength();

        if ( result == FPather.PathResult.Complete || result == FPather.PathResult.InRangeAtStart)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A start within range of the target on the horizontal plane returns InRangeAtStart without
    /// touching resultPath. Otherwise the target is snapped to the navmesh within 8 units, and the
    /// result is rejected if the snapped point is not closer to the original target than the start
    /// is. For example, with the start 10 away, a snapped point 10 or more away fails.
    /// </summary>
    public FPather.PathResult FindNavMeshPath(int navMeshAgentTypeID, int areaMask, Vector3 startPos, Vector3 targetPos, float range, FPath resultPath)
    {
        Vector3 sqrDist = startPos - targetPos;
        sqrDist.y = 0;
        float dist = sqrDist.magnitude;
        if (dist <= range)
        {
            return FPather.PathResult.InRangeAtStart;
        }

        var navPath = new UnityEngine.AI.NavMeshPath();
        UnityEngine.AI.NavMeshQueryFilter filter = new UnityEngine.AI.NavMeshQueryFilter();
        filter.agentTypeID = navMeshAgentTypeID;
        filter.areaMask = areaMask;

        Vector3 directTargetPos = targetPos;
        UnityEngine.AI.NavMeshHit hit;
        if (!UnityEngine.AI.NavMesh.SamplePosition(targetPos, out hit, 8f, filter))
        {
            return FPather.PathResult.Fail;
        }
        targetPos = hit.position;

        if(Vector3.Distance(targetPos, directTargetPos) >= Vector3.Distance(startPos, directTargetPos))
        {
            return FPather.PathResult.Fail;
        }

        if (!UnityEngine.AI.NavMesh.CalculatePath(startPos, targetPos, filter, navPath))
        {
            return FPather.PathResult.Fail;
        }

        if (navPath.status == UnityEngine.AI.NavMeshPathStatus.PathInvalid)
        {
            return FPather.PathResult.Fail;
        }

        if (navPath.corners.Length < 1)
        {
            return FPather.PathResult.Fail;
        }
        
        // The path's last corner must end up closer to the original target than the start's
        // horizontal distance, otherwise the result is Fail.
        float distFromDirect = Vector3.Distance(navPath.corners[navPath.corners.Length - 1], directTargetPos);
        if(distFromDirect >= dist)
        {
            return FPather.PathResult.Fail;
        }

        // The navmesh corners, from the start to the path's end, become the waypoints.
        resultPath.Clear();
        resultPath.AddWaypoints(new List<Vector3>(navPath.corners));

        // partial if we didn't make it at the end
        if (distFromDirect > range)
        {
            return FPather.PathResult.Partial;
        }

        return FPather.PathResult.Complete;
    }

    /// <summary>
    /// Appends players that match the tags relative to the reference player. The list is not
    /// cleared first.
    /// </summary>
    public void GetPlayersByTags(FPlayer referencePlayer, FTargetTags targetTags, List<FPlayer> players)
    {
        for(int i = 0; i < mPlayers.Count; i++)
        {
            FPlayer player = mPlayers[i];
            if(player.IsTags(referencePlayer, targetTags))
            {
                players.Add(player);
            }
        }
    }

    /// <summary>
    /// Reads targetTags as a queue: PeekType and Peek inspect the next tag, and Take consumes it,
    /// so tags consumed here stay consumed for the caller. Matches are appended to resultSimIDs. A
    /// leading keyword picks the source of IDs, and any remaining tags are handed on as filters to
    /// the player or unit queries.
    /// </summary>
    public bool GetLogicalSimIDs(FContext context, FRandom random, FSimID sourceID, FPlayer referencePlayer, FUnit referenceUnit, List<FSimID> targetIDs, FTargetTags targetTags, List<FSimID> resultSimIDs)
    {
        if (targetTags == null)
        {
            return false;
        }
        if (!targetTags.HasNextTag())
        {
            return false;
        }

        FTargetTag.TagTypes nextType = targetTags.PeekType();
        switch (nextType)
        {
            case FTargetTag.TagTypes.None:
                return false;
            case FTargetTag.TagTypes.KeyWord:
                {
                    FTargetTag tTag = targetTags.Take();
                    FTargetTags.KeyWords keyword = tTag.GetData<FTargetTags.KeyWords>();

                    if (keyword == FTargetTags.KeyWords.Player)
                    {

                    }
                    else if (keyword == FTargetTags.KeyWords.Targets)
                    {
                        // "Targets" copies every incoming target ID.
                        resultSimIDs.AddRange(targetIDs);
                        return true;
                    }
                    else if (keyword == FTargetTags.KeyWords.Source)
                    {
                        // "Source" with nothing after it yields the source ID. "Source Player"
                        // with nothing after it yields the reference player's sim ID, or false
                        // when there is no reference player.
                        if (!targetTags.HasNextTag())
                        {
                            resultSimIDs.Add(sourceID); ;
                            return true;
                        }
                        else if (targetTags.PeekType() == FTargetTag.TagTypes.KeyWord)
                        {
                            FTargetTag tTag2 = targetTags.Take();
                            FTargetTags.KeyWords keyWord2 = tTag2.GetData<FTargetTags.KeyWords>();

                            if (keyWord2 == FTargetTags.KeyWords.Player)
                            {
                                if (!targetTags.HasNextTag())
                                {
                                    if (referencePlayer == null)
                                    {
                                        return false;
                                    }
                                    resultSimIDs.Add(referencePlayer.SimID);
                                    return true;
                                }
                            }
                        }
                    }
                    else if (keyword == FTargetTags.KeyWords.Target)
                    {
                        // "Target" alone yields the first target ID, or false when there are none.
                        if (!targetTags.HasNextTag())
                        {
                            if (targetIDs == null || targetIDs.Count <= 0)
                            {
                                return false;
                            }

                            resultSimIDs.Add(targetIDs[0]);
                            return true;
                        }

                        if (targetIDs != null && targetIDs.Count > 0)
                        {
                            FUnit targetUnit = GetUnit(targetIDs[0]);
                            // When tags follow "Target", the first target alone is tested against
                            // them as a one-element target list.
                            if (targetUnit.IsTags(referencePlayer, referenceUnit, targetTags, targetIDs.GetRange(0, 1)))
                            {
                                resultSimIDs.Add(targetIDs[0]);
                            }
                        }
                    }
                    else if(keyword == FTargetTags.KeyWords.Players)
                    {
                        // "Players" followed by filter tags adds every matching player, and
                        // returns false when none match.
                        if(targetTags.HasNextTag())
                        {
                            List<FPlayer> players = new List<FPlayer>();
                            GetPlayersByTags(referencePlayer, targetTags, players);
                            if(players.Count > 0)
                            {
                                for(int i = 0; i < players.Count; i++)
                                {
                                    resultSimIDs.Add(players[i].SimID);
                                }
                                return true;
                            }
                            return false;
                        }
                    }
                    else if (keyword == FTargetTags.KeyWords.Units)
                    {
                        if (targetTags.HasNextTag())
                        {
                            int randomNumber = -1;
                            // An optional "Random" may follow "Units", with an optional count
                            // after it that defaults to 1. Without "Random", randomNumber stays -1
                            // and every matching unit is returned.
                            if (targetTags.PeekType() == FTargetTag.TagTypes.KeyWord && targetTags.Peek().GetData<FTargetTags.KeyWords>() == FTargetTags.KeyWords.Random)
                            {
                                targetTags.Take();
                                if (targetTags.HasNextTag() && targetTags.PeekType() == FTargetTag.TagTypes.Int)
                                {
                                    randomNumber = targetTags.Take().GetData<System.Int32>();
                                }
                                else
                                {
                                    randomNumber = 1;
                                }
                            }

                            // The pooled list is returned in the finally block, so every early
                            // return also releases it.
                            List<FUnit> cachedUnits = FListPool<FUnit>.Get();
                            
                            try
                            {
                                GetUnitsByTags(referencePlayer, referenceUnit, targetTags, targetIDs, true, cachedUnits, null);

                                if (cachedUnits.Count <= 0)
                                {
                                    return false;
                                }

                                if (randomNumber >= 0)
                                {
                                    // Asking for more random units than there are matches fails.
                                    // Each pick is removed from the pool, so picks never repeat.
                                    // Example: with 5 matches and a count of 2, the first index
                                    // comes from [0,5) and the second from [0,4).
                                    if (randomNumber > cachedUnits.Count)
                                    {
                                        return false;
                                    }

                                    for (int i = 0; i < randomNumber; i++)
                                    {
                                        int unitToPickIndex = random.RangeIntExclusive(0, cachedUnits.Count);
                                        resultSimIDs.Add(cachedUnits[unitToPickIndex].SimID);
                                        cachedUnits.RemoveAt(unitToPickIndex);
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < cachedUnits.Count; i++)
                                    {
                                        resultSimIDs.Add(cachedUnits[i].SimID);
                                    }
                                }

                                return true;
                            }
                            finally
                            {
                                FListPool<FUnit>.Release(cachedUnits);
                            }
                        }
                    }
                    else if (keyword == FTargetTags.KeyWords.Unit)
                    {
                        if (targetTags.HasNextTag())
                        {
                            bool pickRandom = false;
                            // An optional "Random" after "Unit" picks one match at random. Without
                            // it, the first match is used.
                            if(targetTags.PeekType() == FTargetTag.TagTypes.KeyWord && targetTags.Peek().GetData<FTargetTags.KeyWords>() == FTargetTags.KeyWords.Random)
                            {
                                targetTags.Take();
                                pickRandom = true;
                            }
                            List<FUnit> cachedUnits = FListPool<FUnit>.Get();
                            try
                            {
                                GetUnitsByTags(referencePlayer, referenceUnit, targetTags, targetIDs, true, cachedUnits, null);

                                if (cachedUnits.Count <= 0)
                                {
                                    return false;
                                }

                                int indexToPick = 0;

                                if(pickRandom)
                                {
                                    indexToPick = random.RangeIntExclusive(0, cachedUnits.Count);
                                }

                                resultSimIDs.Add(cachedUnits[indexToPick].SimID);
                            }
                            finally
                            {
                                FListPool<FUnit>.Release(cachedUnits);
                            }
                        }
                    }
                    else if (keyword == FTargetTags.KeyWords.NamedUnit)
                    {
                        // "NamedUnit" must be followed by a string tag. That name is looked up
                        // through the context, and nothing is added if the lookup fails.
                        if (targetTags.HasNextTag() && targetTags.PeekType() == FTargetTag.TagTypes.String)
                        {
                            var tName = targetTags.Take();
                            string unitName = tName.GetData<string>();

                            FUnit unit = null;
                            if (context.TryGetNamedUnit(unitName, out unit))
                            {
                                resultSimIDs.Add(unit.SimID);
                            }
                        }
                    }
                }
                break;
        }

        return false;
    }

    #region Events

    /// <summary>
    /// Removing the action before adding it keeps it subscribed at most once, however many times it
    /// is added. Removing an action that is not subscribed has no effect.
    /// </summary>
    public void AddInventoryChangedAction(Action<FUnit, FProtoUnit, int> action)
    {
        InventoryChanged -= action;
        InventoryChanged += action;
    }

    public void RemoveInventoryChangedAction(Action<FUnit, FProtoUnit, int> action)
    {
        InventoryChanged -= action;
    }

    public void HandleInventoryChanged(FUnit unit, FProtoUnit item, int amount)
    {
        // The null check covers the case where no handlers are subscribed.
        if (InventoryChanged != null)
        {
            InventoryChanged(unit, item, amount);
        }
    }

    #endregion

    /// <summary>
    /// Only increments the count; nothing in these operations resets it.
    /// </summary>
    public void TriggeredNonInteractive()
    {
        mTriggeredNonInteractiveCount++;
    }

    #endregion Operations
}
