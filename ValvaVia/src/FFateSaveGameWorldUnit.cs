/*
 * Holds the saveable state of one unit: removal flag, position, owner, prototype name, unique
 * name, hit points, facing, AI state and triggers. PopulateFrom copies these from a live FUnit. It
 * stores deep copies of the unit's logic chunks or, when there are none, a single legacy AI state
 * string. A marker made by CreateRemoved carries only the removal flag. SaveInternal and
 * LoadInternal write and read just that flag for a marker and stop before any other field.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// LoadInternal reads UniqueName only for version 1 or later, so data at version 0 leaves it null.
/// </summary>
[SaveVersion(1)]
public class FFateSaveGameWorldUnit : FFateSaveGameSection, ISaveRef
{
    public bool Removed
    {
        get;
        protected set;
    }

    /// <summary>
    /// PopulateFrom sets this from the unit's UniqueName, but it is neither written nor read. After
    /// a load it is null, and UniqueName holds the value.
    /// </summary>
    public string Name
    {
        get;
        protected set;
    }

    public Vector3 SimPosition
    {
        get;
        protected set;
    }

    public Int32 PlayerID
    {
        get;
        protected set;
    }

    public Dictionary<string, FLogicChunk> LogicChunks
    {
        get;
        protected set;
    } = new Dictionary<string, FLogicChunk>();

    public string ProtoUnitName
    {
        get;
        protected set;
    }

    public string UniqueName
    {
        get;
        protected set;
    }

    public string LegacyAIState
    {
        get;
        protected set;
    }

    public float Hitpoints
    {
        get;
        protected set;
    }

    public FAnim2DEntry.AnimFacing Facing
    {
        get;
        protected set;
    }

    /// <summary>
    /// True only when PopulateFrom found no logic chunks and the AI returned a non-null state, or
    /// when such a state was loaded.
    /// </summary>
    public bool IsLegacyAI
    {
        get { return LegacyAIState != null; }
    }

    public Dictionary<string, FFateSaveGameTrigger> Triggers
    {
        get;
        protected set;
    } = new Dictionary<string, FFateSaveGameTrigger>();

    public FFateSaveGameWorldUnit()
    {
    }

    /// <summary>
    /// Every other property keeps its default, and LogicChunks and Triggers stay empty.
    /// </summary>
    public static FFateSaveGameWorldUnit CreateRemoved()
    {
        return new FFateSaveGameWorldUnit()
        {
            Removed = true
        };
    }

    public FLogicChunk GetChunk(string name)
    {
        return LogicChunks.Get(name);
    }

    /// <summary>
    /// LogicChunks is added to without being cleared first, and a repeated chunk name makes Add
    /// throw. The shown callers use this only on new instances.
    /// </summary>
    public void PopulateFrom(FUnit unit)
    {
        Name = unit.UniqueName;
        SimPosition = unit.SimPosition;
        PlayerID = unit.PlayerID;
        ProtoUnitName = unit.ProtoUnitName;
        UniqueName = unit.UniqueName;
        Hitpoints = unit.Hitpoints;
        Facing = unit.Facing;

        if (unit.AI != null)
        {
            // A unit that has logic chunks stores those and no legacy state. The AI's GetState is
            // consulted only when the chunk list is empty.
            if (unit?.AI.LogicChunks.Count > 0)
            {
                foreach (var chunk in unit.AI.LogicChunks)
                {
                    // Chunks are keyed by their own Name and deep-copied, so later changes to the
                    // live unit do not change the snapshot.
                    LogicChunks.Add(chunk.Name, chunk.DeepCopy(null));
                }
            }
            else
            {
                string legacyAIState = unit.AI.GetState();
                if (legacyAIState != null)
                {
                    // A null state leaves LegacyAIState unset; the unit's triggers are still copied.
                    this.LegacyAIState = legacyAIState;
                }
            }
        }

        FFateSaveGameTrigger.UpdateFromManager(unit.Triggers, Triggers);
    }

    /// <summary>
    /// LogicChunks and Triggers are filled entry by entry through their own DeepCopy; the other
    /// values are copied directly.
    /// </summary>
    public FFateSaveGameWorldUnit DeepCopy()
    {
        FFateSaveGameWorldUnit copy = new FFateSaveGameWorldUnit();

        copy.Removed = this.Removed;
        copy.Name = this.Name;
        copy.SimPosition = this.SimPosition;
        copy.PlayerID = this.PlayerID;
        copy.ProtoUnitName = this.ProtoUnitName;
        copy.UniqueName = this.UniqueName;
        copy.LegacyAIState = this.LegacyAIState;
        copy.Hitpoints = this.Hitpoints;
        copy.Facing = this.Facing;

        foreach (KeyValuePair<string, FLogicChunk> kvp in this.LogicChunks)
        {
            copy.LogicChunks.Add(kvp.Key, kvp.Value.DeepCopy(null));
        }

        foreach (KeyValuePair<string, FFateSaveGameTrigger> kvp in this.Triggers)
        {
            copy.Triggers.Add(kvp.Key, kvp.Value.DeepCopy());
        }

        return copy;
    }

    #region Save/Load

    public void LoadInternal(FSavegameReader reader)
    {
        int version = reader.GetVersion(typeof(FFateSaveGameWorldUnit));

        Removed = reader.ReadBool();
        // A marker stops here, matching SaveInternal, which writes only the flag for it.
        if (Removed)
        {
            return;
        }

        SimPosition = reader.ReadVector3();
        PlayerID = reader.ReadInt();
        ProtoUnitName = reader.ReadNullableString();
        if (version >= 1)
        {
            UniqueName = reader.ReadNullableString();
        }
        Hitpoints = reader.ReadFloat();
        Facing = reader.ReadEnum(FAnim2DEntry.AnimFacing.None);

        LogicChunks = reader.ReadDict(r => r.ReadString(), r => FSaveRef.ReadRef<FLogicChunk>(r));

        // The legacy state is written even when chunks exist. A stored null keeps IsLegacyAI false
        // after a load.
        LegacyAIState = reader.ReadNullableString();

        Triggers = FFateSaveGameTrigger.LoadDictionary(reader);
    }

    /// <summary>
    /// The order is flag, position, player, prototype, unique name, hit points, facing, chunks,
    /// legacy state, triggers, and LoadInternal reads the same sequence. Name is not part of it.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(Removed);
        if (Removed)
        {
            return;
        }

        writer.Write(SimPosition);
        writer.Write(PlayerID);
        writer.WriteNullableString(ProtoUnitName);
        writer.WriteNullableString(UniqueName);
        writer.Write(Hitpoints);
        writer.WriteEnum(Facing);
        writer.WriteDict(LogicChunks, (w, k) => w.Write(k), (w, v) => FSaveRef.WriteRef(w, v));
        writer.WriteNullableString(LegacyAIState);
        FSaveRef.WriteStringRefDict(writer, Triggers);
    }

    #endregion Save/Load

    // Debugging methods

    public override void DebugDump(StringBuilder builder, int indentLevel)
    {
        // Chunks are dumped only for units that have no legacy AI state.
        if (LegacyAIState == null)
        {
            foreach (KeyValuePair<string, FLogicChunk> kvp in LogicChunks)
            {
                DebugAppendLine(builder, indentLevel, kvp.Value.AppendDumpStringForSave);
            }
        }

        if (Triggers?.Count > 0)
        {
            foreach (var trigger in this.Triggers)
            {

            }
        }
    }
}
