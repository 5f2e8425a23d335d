/*
 * Holds the saveable state of one world: placed units keyed by GUID, spawned units without a GUID,
 * timers, rooms and triggers. SaveInternal writes these fields in a fixed order, and LoadInternal
 * reads them back in the same order. PopulateFrom rebuilds the units, timers and rooms from a live
 * FWorld and stores removed placed units as bare removed markers. LoadInternal records which GUIDs
 * came in as removed, and PopulateFrom adds markers for them again, so a removal stays in later
 * saves even after the world stops listing it. DeepCopy gives an independent snapshot built from
 * each entry's own DeepCopy.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// At version 2 the stream has no extra trailing field. For version 1 data, LoadInternal reads that
/// field and discards it.
/// </summary>
[SaveVersion(2)]
public class FFateSaveGameWorld : FFateSaveGameSection, ISaveRef
{
    public string ProtoWorldName
    {
        get;
        protected set;
    }

    public Dictionary<Guid, FFateSaveGameWorldUnit> PlacementUnitStates
    {
        get;
        protected set;
    } = new Dictionary<Guid, FFateSaveGameWorldUnit>();


    public List<FFateSaveGameWorldUnit> SpawnedUnits
    {
        get;
        protected set;
    } = new List<FFateSaveGameWorldUnit>();


    public Dictionary<string, FFateSaveGameRoom> RoomStates
    {
        get;
        protected set;
    } = new Dictionary<string, FFateSaveGameRoom>();


    public List<FFateSaveGameWorldTimer> Timers
    {
        get;
        protected set;
    } = new List<FFateSaveGameWorldTimer>();

    public Dictionary<string, FFateSaveGameTrigger> WorldTriggers
    {
        get;
        protected set;
    } = new Dictionary<string, FFateSaveGameTrigger>();

    /// <summary>
    /// Holds the GUIDs that were marked removed in the last loaded data. Only
    /// UpdateRemovedUnitsFromLoad fills it, and only PopulateFrom reads it. DeepCopy does not carry
    /// it over, so a copy starts with an empty set.
    /// </summary>
    protected HashSet<Guid> mRemovedUnitsFromLoad = new HashSet<Guid>();

    public FFateSaveGameWorld()
    {
    }

    public FFateSaveGameWorld(string worldName) : this()
    {
        ProtoWorldName = worldName;
    }

    #region Helpers

    /// <summary>
    /// When the lookup yields null, the result is false, the same as for a present unit that was
    /// not removed. Only a stored removed marker gives true.
    /// </summary>
    public bool HaveRemovedUnit(Guid guid)
    {
        FFateSaveGameWorldUnit unit = PlacementUnitStates.Get(guid);

        return unit?.Removed ?? false;
    }

    /// <summary>
    /// Removed markers are hidden from callers: the result is null both for a marker and for a GUID
    /// with no entry.
    /// </summary>
    public FFateSaveGameWorldUnit GetWorldUnit(Guid guid)
    {
        FFateSaveGameWorldUnit unit = PlacementUnitStates.Get(guid);

        return unit?.Removed == true ? null : unit;
    }

    /// <summary>
    /// Returns true only for a stored entry that is not removed. In every other case worldUnit
    /// comes back null.
    /// </summary>
    public bool TryGetWorldUnit(Guid guid, out FFateSaveGameWorldUnit worldUnit)
    {
        worldUnit = PlacementUnitStates.Get(guid);

        if (worldUnit?.Removed ?? false)
        {
            worldUnit = null;
        }

        return worldUnit != null;
    }

    #endregion Helpers

    public void PopulateFrom(FWorld world)
    {
        if (world == null)
        {
            return;
        }

        // Units are cleared and rebuilt here, and Timers and RoomStates are cleared further down.
        // WorldTriggers is not cleared; it is handed to FFateSaveGameTrigger.UpdateFromManager as
        // it stands.
        PlacementUnitStates.Clear();
        SpawnedUnits.Clear();

        foreach (KeyValuePair<Int32, FUnit> kvp in world.Units)
        {
            FUnit unit = kvp.Value;
            // A unit carrying the exclude tag is left out completely, whether or not it has a
            // GUID.
            if (unit.IsTag(FSimTagManager.ExcludeFromSaveTagID))
            {
                continue;
            }

            Guid unitGuid = unit.Guid;
            // A unit without a GUID cannot be keyed, so it goes into the SpawnedUnits list instead
            // of the GUID dictionary. Player control units are dropped altogether.
            if (unitGuid == Guid.Empty)
            {
                // Skip units that are player control units
                if (!unit.IsAPlayerControlUnit())
                {
                    // Only units without a GUID are checked against the removal queue. A unit with
                    // a GUID that is queued for removal is still saved with its full state below.
                    if (world.IsUnitQueuedForRemoval(unit))
                    {
                        continue;
                    }
                    FFateSaveGameWorldUnit worldUnit = new FFateSaveGameWorldUnit();
                    worldUnit.PopulateFrom(unit);
                    SpawnedUnits.Add(worldUnit);
                }
            }
            else
            {
                FFateSaveGameWorldUnit worldUnit = new FFateSaveGameWorldUnit();
                worldUnit.PopulateFrom(unit);
                // Dictionary.Add throws if two units share a GUID, or if a GUID added here also
                // shows up in RemovedUnitsToSave.
                PlacementUnitStates.Add(unitGuid, worldUnit);
            }
        }

        // Add in removed units this frame
        foreach (Guid unitGuid in world.RemovedUnitsToSave)
        {
            // A GUID listed as removed gets only a marker with Removed set. None of the unit's
            // other state is stored.
            FFateSaveGameWorldUnit worldUnit = FFateSaveGameWorldUnit.CreateRemoved();
            PlacementUnitStates.Add(unitGuid, worldUnit);
        }

        // Add in unit guids from loaded removed units, this preserves removed units from load if none are removed this session.
        foreach (Guid unitGuid in mRemovedUnitsFromLoad)
        {
            FFateSaveGameWorldUnit worldUnit = FFateSaveGameWorldUnit.CreateRemoved();

            // Add in this removed save unit only if the guid was not found in the removed save units for this session.
            if (!PlacementUnitStates.ContainsKey(unitGuid))
            {
                PlacementUnitStates.Add(unitGuid, worldUnit);
            }
        }

        Timers.Clear();
        // A null timer table leaves Timers empty instead of failing.
        if (world.Timers != null)
        {
            foreach (KeyValuePair<string, FWorldTimer> kvp in world.Timers)
            {
                FFateSaveGameWorldTimer wt = new FFateSaveGameWorldTimer();
                wt.PopulateFrom(kvp.Value);
                Timers.Add(wt);
            }
        }

        RoomStates.Clear();
        foreach (FRoom r in world.Rooms)
        {
            FFateSaveGameRoom ri = new FFateSaveGameRoom();
            ri.PopulateFrom(r);
            // Rooms are keyed by name, so two rooms with the same name make Add throw.
            RoomStates.Add(r.Name, ri);
        }

        FFateSaveGameTrigger.UpdateFromManager(world.Triggers, WorldTriggers);
    }

    public FFateSaveGameWorld DeepCopy()
    {
        FFateSaveGameWorld copy = new FFateSaveGameWorld();

        copy.ProtoWorldName = this.ProtoWorldName;

        // Each collection is a new container filled through the entries' own DeepCopy, so adding
        // or removing entries on the copy leaves this instance untouched.
        copy.PlacementUnitStates = new Dictionary<Guid, FFateSaveGameWorldUnit>();
        foreach (KeyValuePair<Guid, FFateSaveGameWorldUnit> kvp in this.PlacementUnitStates)
        {
            copy.PlacementUnitStates.Add(kvp.Key, kvp.Value.DeepCopy());
        }

        copy.SpawnedUnits = new List<FFateSaveGameWorldUnit>();
        foreach (var su in this.SpawnedUnits)
        {
            copy.SpawnedUnits.Add(su.DeepCopy());
        }

        copy.Timers = new List<FFateSaveGameWorldTimer>();
        foreach (var timer in this.Timers)
        {
            copy.Timers.Add(timer.DeepCopy());
        }

        copy.RoomStates = new Dictionary<string, FFateSaveGameRoom>();
        foreach (KeyValuePair<string, FFateSaveGameRoom> kvp in this.RoomStates)
        {
            copy.RoomStates.Add(kvp.Key, kvp.Value.DeepCopy());
        }

        copy.WorldTriggers = new Dictionary<string, FFateSaveGameTrigger>();
        foreach (KeyValuePair<string, FFateSaveGameTrigger> kvp in this.WorldTriggers)
        {
            copy.WorldTriggers.Add(kvp.Key, kvp.Value.DeepCopy());
        }

        return copy;
    }

    #region Save/Load

    /// <summary>
    /// Writes are positional. Any change to this order or content must be matched in LoadInternal,
    /// with a version check there so older data can still be read.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteNullableString(ProtoWorldName);
        writer.WriteDict(PlacementUnitStates, (w, key) => w.Write(key), (w, val) => FSaveRef.WriteRef(w, val));
        FSaveRef.WriteRefList(writer, SpawnedUnits);
        writer.WriteDict(RoomStates, (w, key) => w.Write(key), (w, val) => FSaveRef.WriteRef(w, val));
        FSaveRef.WriteRefList(writer, Timers);
        FSaveRef.WriteStringRefDict(writer, WorldTriggers);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        // The version stored for this type in the stream being read decides which optional fields
        // are present.
        int version = reader.GetVersion(typeof(FFateSaveGameWorld));

        ProtoWorldName = reader.ReadNullableString();
        PlacementUnitStates = reader.ReadDict(r => r.ReadGuid(), r => FSaveRef.ReadRef<FFateSaveGameWorldUnit>(r));
        SpawnedUnits = FSaveRef.ReadRefList<FFateSaveGameWorldUnit>(reader);
        RoomStates = reader.ReadDict(r => r.ReadString(), r => FSaveRef.ReadRef<FFateSaveGameRoom>(r));
        Timers = FSaveRef.ReadRefList<FFateSaveGameWorldTimer>(reader);
        WorldTriggers = FFateSaveGameTrigger.LoadDictionary(reader);

        // Version 1 data has one more enum after the triggers. It is read only to move the reader
        // past it, and its value is dropped.
        if (version == 1)
        {
            reader.ReadEnum(FWorld.BuddyModes.Follow);
        }

        // This must run after PlacementUnitStates is loaded, because it scans that dictionary for
        // removed markers.
        UpdateRemovedUnitsFromLoad();
    }

    protected void UpdateRemovedUnitsFromLoad()
    {
        // Cleared first so that GUIDs from an earlier load do not stay in the set.
        mRemovedUnitsFromLoad.Clear();
        foreach (KeyValuePair<Guid, FFateSaveGameWorldUnit> kvp in PlacementUnitStates)
        {
            if (kvp.Value.Removed)
            {
                mRemovedUnitsFromLoad.Add(kvp.Key);
            }
        }
    }

    #endregion Save/Load

    // Debugging methods
    public override void DebugDump(StringBuilder builder, int indentLevel)
    {
        DebugAppendTriggerStates(builder, indentLevel);
        DebugAppendTimerStates(builder, indentLevel);
        DebugAppendUnitStates(builder, indentLevel);
        DebugAppendRoomStates(builder, indentLevel);
    }

    protected void DebugAppendUnitStates(StringBuilder builder, Int32 indentLevel)
    {
        if (PlacementUnitStates?.Count > 0)
        {
            // Keys are sorted so the dump order does not depend on dictionary ordering.
            List<Guid> sortedGuids = PlacementUnitStates.GetSortedKeys();
            foreach (Guid guid in sortedGuids)
            {
                var worldUnit = PlacementUnitStates[guid];

                string guidString = guid.ToString().Substring(0, 8);

                if (worldUnit.Removed)
                {
                    continue;
                }
                else
                {
                    string name = worldUnit.Name;
                    if (String.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                }
            }
        }

        if (SpawnedUnits?.Count > 0)
        {
            foreach (var worldUnit in this.SpawnedUnits)
            {
            }
        }
    }

    protected void DebugAppendTimerStates(StringBuilder builder, Int32 indentLevel)
    {
        if (Timers?.Count > 0)
        {
            foreach (var timer in this.Timers)
            {
            }
        }
    }

    protected void DebugAppendTriggerStates(StringBuilder builder, Int32 indentLevel)
    {
        if (WorldTriggers?.Count > 0)
        {
            foreach (var trigger in this.WorldTriggers)
            {
            }
        }
    }

    protected void DebugAppendRoomStates(StringBuilder builder, Int32 indentLevel)
    {
        if (RoomStates != null && RoomStates.Count > 0)
        {
            List<string> sortedRoomNames = RoomStates.GetSortedKeys();
            foreach (var roomName in sortedRoomNames)
            {
            }
        }
    }
}
