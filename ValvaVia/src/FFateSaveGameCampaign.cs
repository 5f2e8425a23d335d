/*
 * Holds the campaign-level state needed to resume a game: the New Game+ flag, the current world
 * and tile, one save per visited world, global triggers, the conversation lines and cinematics
 * already seen, chapter progress, and the worlds due a partial reset. The two PopulateFrom
 * overloads gather this from the player meta and the live world, and the world overload also
 * refreshes that world's entry through GetOrCreateWorldSave. SaveInternal and LoadInternal must
 * keep the same field order. LoadInternal reads the New Game+ flag only from version 1 saves
 * onward and the reset set only from version 2 onward. DeepCopy produces a snapshot that shares no
 * collections with the original.
 */
using System.Collections.Generic;
using System.Text;

[SaveVersion(2)]
public class FFateSaveGameCampaign : FFateSaveGameSection, ISaveRef
{
    // Campaign level information we require to restore when resuming

    public const LevelStartOrigin cPartialResetTriggerOrigin = LevelStartOrigin.WorldMap;

    /// <summary>
    /// Filled only from the player meta, and written first so that LoadInternal can skip it for
    /// version 0 saves.
    /// </summary>
    public bool IsNewGamePlus { get; protected set; }

    public string CurrentProtoWorldName { get; protected set; }
    public string CurrentDoorZoneName { get; protected set; }
    public string CurrentRoomZoneName { get; protected set; }
    public FPoint2 CurrentTilePosition { get; protected set; }

    /// <summary>
    /// Initialized here rather than in the constructor; LoadInternal replaces it with the
    /// dictionary returned by FFateSaveGameTrigger.LoadDictionary.
    /// </summary>
    public Dictionary<string, FFateSaveGameTrigger> GlobalTriggers { get; protected set; } = new();
    /// <summary>
    /// LoadInternal leaves this set unchanged when the stored version is below 2, so a fresh
    /// instance loaded from an older save keeps this empty set instead of null.
    /// </summary>
    public HashSet<string> WorldsToPartiallyReset { get; protected set; } = new();

    public HashSet<string> ConversationLineExecutes { get; protected set; }
    public HashSet<string> CinematicScenesPlayed { get; protected set; }
    public int CurrentChapter { get; protected set; }
    public bool ChapterTitlePlayed { get; protected set; }

    public Dictionary<string, FFateSaveGameWorld> Worlds { get; protected set; }

    /// <summary>
    /// Equal to the SaveVersion of this class, and the version from which the reset set follows the
    /// global triggers in the stream.
    /// </summary>
    private const int cVersionAddWorldsToReset = 2;

    // Construction
    public FFateSaveGameCampaign()
    {
        Worlds = new();

        ConversationLineExecutes = new();
        CinematicScenesPlayed = new();
        CurrentChapter = 0;
        ChapterTitlePlayed = false;
    }

    /// <summary>
    /// Never returns null: an unknown name creates and stores an empty world save, so even a lookup
    /// adds an entry that the next save writes out.
    /// </summary>
    public FFateSaveGameWorld GetWorldSave(string worldName)
    {
        return GetOrCreateWorldSave(worldName);
    }

    // Other play state queries
    public bool HasPlayedCinematicScene(string name)
    {
        return CinematicScenesPlayed.Contains(name);
    }

    public bool HasPlayedChapterTitle()
    {
        return ChapterTitlePlayed;
    }

    public bool ShouldPartiallyReset(string worldName)
    {
        return WorldsToPartiallyReset.Contains(worldName);
    }

    // Collation
    public void PopulateFrom(FPlayerMeta playerMeta)
    {
        // A null meta leaves chapter, title and New Game+ values as they were.
        if (playerMeta == null)
            return;

        CurrentChapter = playerMeta.CurrentChapter;
        ChapterTitlePlayed = playerMeta.ChapterTitlePlayed;
        IsNewGamePlus = playerMeta.IsNewGamePlus;
    }

    public void PopulateFrom(FWorld world)
    {
        if (world == null)
            return;

        // Assigned before the null check, so a proto world without a name clears the stored name
        // and stops; every later field keeps its previous value.
        CurrentProtoWorldName = world.ProtoWorld.Name;
        if (CurrentProtoWorldName == null)
            return;

        // Record position for resume
        // NOTE: We are saving the *penultimate* position because the last step may have qualified as a switch to mid-transfer state from which it is unclear what we want to resume to. We could fake it, but it's fine to just roll back.

        FUnit unit = world.SoloUnit;
        // Without a solo unit nothing past this point is collated, including conversations,
        // triggers and the world's own save.
        if (unit == null)
            return;

        // PreviousTilePosition is the penultimate tile, one step back from TilePosition.
        CurrentTilePosition = unit.PreviousTilePosition;

        // Other manager stuff -- separate from World because conceptually its shared between levels

        if(FApp.ConversationManager != null)
        {
            // The conversation set is cleared and rebuilt from every conversation. The cinematic
            // set below is only added to, so scenes recorded by earlier collations stay even if
            // the manager no longer lists them.
            ConversationLineExecutes.Clear();
            foreach (FConversation conv in FApp.ConversationManager.Conversations.Values)
            {
                conv.SaveProgress(ConversationLineExecutes);
            }
        }

        if (FApp.CinematicManager != null)
        {
            foreach(FCinematicEntry entry in FApp.CinematicManager.CinematicEntriesPlayed)
            {
                CinematicScenesPlayed.Add(entry.Name);
            }
        }


        // Global triggers

        FFateSaveGameTrigger.UpdateFromManager(world.Triggers, GlobalTriggers, true);

        // Now collate the current world -- defer to the next function to save us some searching

        FFateSaveGameWorld worldSave = GetOrCreateWorldSave(CurrentProtoWorldName);
        // Delegates the level's own state to the per-world save, which is created first if this
        // world has not been saved before.
        worldSave.PopulateFrom(world);

        // Worlds to reset for partial quest completion resets

        // Step 1: Build a list of what quests shouldn't be reset by a partial trigger
        HashSet<string> dontReset = new HashSet<string>();

        // The protected worlds are the union of DontResetWorlds across all current quests; for
        // example, quests listing {X} and {Y} give {X, Y}. Quests the quest manager cannot resolve
        // contribute nothing.
        FPlayerQuestManager questManager = FApp.PlayerMeta?.PlayerQuestManager;
        if (questManager != null ) 
        {
            foreach (int questDBID in questManager.CurrentQuests)
            {
                FProtoQuest protoQuest = ValvaVia.FMeta.QuestManager?.GetProtoQuestByDBID(questDBID);
                if (protoQuest != null)
                {
                    foreach (string worldName in protoQuest.DontResetWorlds)
                    {
                        dontReset.Add(worldName);
                    }
                }
            }
        }

        // Step 2: Add all world names to this set if quest triggers are allowed to reset them
        if (world.StartParams?.Origin == LevelStartOrigin.WorldMap)
        {
            // Runs only when the level was entered from the world map. For example, with proto
            // worlds {X, Y, Z} and protected {X}, the set gains Y and Z. Nothing is cleared here,
            // so entries from earlier collations persist.
            foreach (string worldName in FApp.WorldManager.ProtoWorlds.Keys) 
            { 
                if (!dontReset.Contains(worldName)) 
                {
                    WorldsToPartiallyReset.Add(worldName);
                }
            }
        }
        // The world being collated is always removed, even when the origin is not the world map.
        // Continuing the example, collating in Y leaves {Z}.
        WorldsToPartiallyReset.Remove(world.WorldName);
    }

    /// <summary>
    /// Worlds and triggers are copied entry by entry, and the conversation, cinematic and
    /// WorldsToPartiallyReset sets are copied into new sets.
    /// </summary>
    public FFateSaveGameCampaign DeepCopy()
    {
        FFateSaveGameCampaign result = new FFateSaveGameCampaign();

        result.IsNewGamePlus = this.IsNewGamePlus;
        result.CurrentProtoWorldName = this.CurrentProtoWorldName;
        result.CurrentDoorZoneName = this.CurrentDoorZoneName;
        result.CurrentRoomZoneName = this.CurrentRoomZoneName;
        result.CurrentTilePosition = this.CurrentTilePosition;
        result.WorldsToPartiallyReset = new HashSet<string>(this.WorldsToPartiallyReset);

        result.ConversationLineExecutes = new HashSet<string>(this.ConversationLineExecutes);
        result.CinematicScenesPlayed = new HashSet<string>(this.CinematicScenesPlayed);
        result.CurrentChapter = this.CurrentChapter;
        result.ChapterTitlePlayed = this.ChapterTitlePlayed;

        foreach (KeyValuePair<string, FFateSaveGameWorld> kvp in Worlds)
        {
            result.Worlds.Add(kvp.Key, kvp.Value.DeepCopy());
        }

        foreach (KeyValuePair<string, FFateSaveGameTrigger> kvp in GlobalTriggers)
        {
            result.GlobalTriggers.Add(kvp.Key, kvp.Value.DeepCopy());
        }

        return result;
    }

    // Saving (FSaveRef)

    public void SaveInternal(FSavegameWriter writer)
    {
        // The write order here must match the read order in LoadInternal exactly. The tile
        // position comes between the world name and the two zone names.
        writer.Write(IsNewGamePlus);

        writer.WriteNullableString(CurrentProtoWorldName);
        writer.Write(CurrentTilePosition);

        writer.WriteNullableString(CurrentDoorZoneName);
        writer.WriteNullableString(CurrentRoomZoneName);

        // Keys are written as plain strings and each world save as a save reference, which
        // LoadInternal reads back with FSaveRef.ReadRef.
        writer.WriteDict<string,FFateSaveGameWorld>(Worlds, (w,key) => { w.Write(key); }, (w, val) => FSaveRef.WriteRef(w,val));

        writer.WriteHashSet<string>(ConversationLineExecutes, (w, val) => { w.Write(val); } );
        writer.WriteHashSet<string>(CinematicScenesPlayed, (w, val) => { w.Write(val); });
        writer.Write(CurrentChapter);
        writer.Write(ChapterTitlePlayed);

        FSaveRef.WriteStringRefDict(writer, GlobalTriggers);

        // Written last, so older readers that stop after the triggers still read every earlier
        // field in place.
        writer.Write(WorldsToPartiallyReset);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        // The version stored for this type in the save, which the checks below compare against.
        int version = reader.GetVersion(typeof(FFateSaveGameCampaign));

        // A version 0 save has no flag in the stream, so IsNewGamePlus keeps its current value.
        if (version >= 1)
        {
            IsNewGamePlus = reader.ReadBool();
        }

        CurrentProtoWorldName = reader.ReadNullableString();
        CurrentTilePosition = reader.ReadFPoint2();

        CurrentDoorZoneName = reader.ReadNullableString();
        CurrentRoomZoneName = reader.ReadNullableString();

        // Replaces the whole Worlds dictionary, discarding any entries that were collated before
        // the load.
        Worlds = reader.ReadDict<string, FFateSaveGameWorld>( r => reader.ReadString(), r => FSaveRef.ReadRef<FFateSaveGameWorld>(reader, null));

        ConversationLineExecutes = reader.ReadHashSet<string>(r => r.ReadString());
        CinematicScenesPlayed = reader.ReadHashSet<string>(r => r.ReadString());
        CurrentChapter = reader.ReadInt();
        ChapterTitlePlayed = reader.ReadBool();
        GlobalTriggers = FFateSaveGameTrigger.LoadDictionary(reader);

        // Saves older than version 2 have no reset set, so it is left untouched.
        if (version >= cVersionAddWorldsToReset)
        {
            WorldsToPartiallyReset = reader.ReadStringHashSet();
        }
    }

    public override void DebugDump(StringBuilder builder, int indentLevel)
    {
        DebugAppendTriggerStates(builder, indentLevel);
        DebugAppend(builder, indentLevel, Worlds, nameof(Worlds));
        DebugAppend(builder, indentLevel, ConversationLineExecutes, "Convo Line Executes");
        DebugAppend(builder, indentLevel, CinematicScenesPlayed, "Cinematic Scenes Played");
        DebugAppendWorldsToPartiallyReset(builder, indentLevel);
    }

    protected void DebugAppendTriggerStates(StringBuilder builder, int indentLevel)
    {
        if (GlobalTriggers?.Count > 0)
        {
            foreach (KeyValuePair<string, FFateSaveGameTrigger> kvp in GlobalTriggers)
            {
            }
        }
    }

    protected void DebugAppendWorldsToPartiallyReset(StringBuilder builder, int indentLevel)
    {
        if (WorldsToPartiallyReset?.Count > 0)
        {
            foreach (string str in WorldsToPartiallyReset)
            {
            }
        }
    }

    // Implementation
    private FFateSaveGameWorld GetOrCreateWorldSave(string worldName)
    {
        FFateSaveGameWorld existing;
        // worldName must not be null, because Dictionary lookups and adds throw on a null key.
        if (!Worlds.TryGetValue(worldName, out existing))
        {
            existing = new FFateSaveGameWorld(worldName);
            this.Worlds.Add(worldName, existing);
        }
        return existing;
    }
 }
