/*
 * Holds the player-wide part of a save: controlled units, escort, unit snapshots, shared
 * inventory, game state variables, quest progress, trinkets, inventory capacity and buddy mode.
 * One PopulateFrom overload reads the player meta for quests, inventory, variables and characters.
 * The other reads the world for units, escort, capacity and buddy mode, so a full snapshot needs
 * both calls. SaveInternal writes the fields in a fixed order, and LoadInternal reads them back in
 * that order, skipping fields that older versions did not write.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[SaveVersion(4)]
public class FFateSaveGamePlayer : FFateSaveGameSection, ISaveRef
{
    #region Properties

    public string ControlUnit { get; protected set; }
    public string BuddyUnit { get; protected set; }

    public string EscortUnit { get; protected set; }
    public List<FFateSaveGameUnit> PlayerUnits { get; protected set; }
    public List<string> UnlockedPlayerCharacters { get; protected set; }
    public List<FFateSaveGameInventoryItem> SharedInventoryItems { get; protected set; }
    public List<FFateSaveGameGameStateVariable> GameStateVariables { get; protected set; }

    public int ActiveQuestDBID { get; protected set; }
    public string ActiveQuestChain { get; protected set; }
    public HashSet<int> UnlockedQuests { get; protected set; }
    public List<int> CurrentQuests { get; protected set; }
    public List<int> CompletedQuests { get; protected set; }
    public List<string> ChainOrder { get; protected set; }
    public int InventoryCapacity { get; protected set; }
    public List<string> ActiveTrinkets { get; protected set; }

    public FWorld.BuddyModes BuddyMode { get; protected set; }

    #endregion // Properties

    #region Constructor

    /// <summary>
    /// Collections start empty rather than null, so PopulateFrom can clear and add without null
    /// checks. A player that is never populated or loaded keeps ActiveQuestDBID -1, capacity 10 and
    /// null unit names.
    /// </summary>
    public FFateSaveGamePlayer()
    {
        PlayerUnits = new List<FFateSaveGameUnit>();
        UnlockedPlayerCharacters = new List<string>();
        SharedInventoryItems = new List<FFateSaveGameInventoryItem>();
        GameStateVariables = new List<FFateSaveGameGameStateVariable>();

        ActiveQuestDBID = -1;
        ActiveQuestChain = string.Empty;
        UnlockedQuests = new HashSet<int>();
        CurrentQuests = new List<int>();
        CompletedQuests = new List<int>();
        ChainOrder = new List<string>();
        ActiveTrinkets = new List<string>();
        InventoryCapacity = 10;
    }

    #endregion // Constructor

    #region ISaveRef

    /// <summary>
    /// Each group is only touched when its source is non-null. A missing source therefore leaves
    /// the earlier values here in place instead of emptying them.
    /// </summary>
    public void PopulateFrom(FPlayerMeta playerMeta)
    {
        if (playerMeta == null) { return; }

        if (playerMeta.PlayerQuestManager != null)
        {
            ActiveQuestDBID = playerMeta.PlayerQuestManager.ActiveQuestDBID;
            ActiveQuestChain = playerMeta.PlayerQuestManager.ActiveQuestChain;

            // Clearing first makes repeated calls replace entries rather than append them.
            // ActiveTrinkets is cleared here too, so it only refreshes when a quest manager
            // exists.
            UnlockedQuests.Clear();
            CurrentQuests.Clear();
            CompletedQuests.Clear();
            ChainOrder.Clear();
            ActiveTrinkets.Clear();

            foreach (int dbid in playerMeta.PlayerQuestManager.UnlockedQuests)
            {
                UnlockedQuests.Add(dbid);
            }

            foreach (int dbid in playerMeta.PlayerQuestManager.CurrentQuests)
            {
                CurrentQuests.Add(dbid);
            }

            foreach (int dbid in playerMeta.PlayerQuestManager.CompletedQuests)
            {
                CompletedQuests.Add(dbid);
            }

            foreach (string chainName in playerMeta.PlayerQuestManager.ChainOrder)
            {
                ChainOrder.Add(chainName);
            }

            // One entry is added per slot index, whatever GetActiveTrinket returns for that slot.
            // The list length therefore equals MaximumActiveTrinkets; with three slots it holds
            // three entries in slot order.
            for (int index = 0; index < FPlayerMeta.MaximumActiveTrinkets; index++)
            {
                string protoTrinketName = playerMeta.GetActiveTrinket(index);
                ActiveTrinkets.Add(protoTrinketName);
            }
        }

        if (playerMeta.SharedInventory != null)
        {
            // The list is replaced by the one ListFrom builds. Null goes in as the second
            // argument, where unit inventories pass their starting gear names.
            SharedInventoryItems = FFateSaveGameInventoryItem.ListFrom(
                playerMeta.SharedInventory, null);
        }

        if (playerMeta.GameStateVariables != null)
        {
            GameStateVariables.Clear();
            // Only the dictionary values are kept, each turned into its own save object through
            // PopulateFrom.
            foreach (FGameStateVariable var in playerMeta.GameStateVariables.Values)
            {
                var SaveVar = new FFateSaveGameGameStateVariable();
                SaveVar.PopulateFrom(var);
                GameStateVariables.Add(SaveVar);
            }
        }

        if (playerMeta.UnlockedPlayerCharacters != null)
        {
            UnlockedPlayerCharacters.Clear();
            foreach (string playerCharacter in playerMeta.UnlockedPlayerCharacters)
            {
                UnlockedPlayerCharacters.Add(playerCharacter);
            }
        }
    }

    /// <summary>
    /// Records the proto names of the solo and coop units, with null for an absent unit. It then
    /// snapshots each present unit and picks up the escort name, inventory capacity and buddy mode.
    /// </summary>
    public void PopulateFrom(FWorld world)
    {
        if (world == null)
        {
            return;
        }

        FUnit soloUnit = world.SoloUnit;
        // Holds the escort unit's unique name, and stays an empty string when neither player has
        // an escort.
        string FilePath = string.Empty;

        if (soloUnit != null)
        {
            ControlUnit = soloUnit.ProtoUnitName;

            if (soloUnit.Player != null && soloUnit.Player.EscortUnit != null)
            {
                FilePath = soloUnit.Player.EscortUnit.mUniqueName;
            }
        }
        else
        {
            ControlUnit = null;
        }

        FUnit coopUnit = world.CoopUnit;

        if (coopUnit != null)
        {
            BuddyUnit = coopUnit.ProtoUnitName;
            // The solo player's escort wins; the coop player's escort is used only when the solo
            // side gave no name.
            if (string.IsNullOrEmpty(FilePath))
            {
                if (coopUnit.Player != null && coopUnit.Player.EscortUnit != null)
                {
                    FilePath = coopUnit.Player.EscortUnit.mUniqueName;
                }
            }
        }
        else
        {
            BuddyUnit = null;
        }

        // Snapshots are rebuilt on each call, solo unit first and then coop, so the list holds
        // zero to two entries in that order.
        PlayerUnits.Clear();

        if (soloUnit != null)
        {
            FFateSaveGameUnit unit = new FFateSaveGameUnit();
            unit.PopulateFrom(soloUnit);

            PlayerUnits.Add(unit);
        }

        if (coopUnit != null)
        {
            FFateSaveGameUnit unit = new FFateSaveGameUnit();
            unit.PopulateFrom(coopUnit);
            PlayerUnits.Add(unit);
        }

        EscortUnit = FilePath;
        // Capacity comes from the application-wide FApp value, not from the world.
        InventoryCapacity = FApp.InventoryCapacity;
        BuddyMode = world.BuddyMode;
    }

    /// <summary>
    /// Every collection in the result is a new instance filled from this one's. Adding or removing
    /// entries on either side therefore does not change the other.
    /// </summary>
    public FFateSaveGamePlayer DeepCopy()
    {
        FFateSaveGamePlayer player = new FFateSaveGamePlayer();

        player.ControlUnit = ControlUnit;
        player.BuddyUnit = BuddyUnit;
        player.PlayerUnits = new List<FFateSaveGameUnit>(PlayerUnits);
        player.EscortUnit = EscortUnit;
        player.UnlockedPlayerCharacters = new List<string>(UnlockedPlayerCharacters);
        player.SharedInventoryItems = new List<FFateSaveGameInventoryItem>(SharedInventoryItems);
        player.GameStateVariables = new List<FFateSaveGameGameStateVariable>(GameStateVariables);

        player.ActiveQuestDBID = ActiveQuestDBID;
        player.ActiveQuestChain = ActiveQuestChain;
        player.UnlockedQuests = new HashSet<int>(UnlockedQuests);
        player.CurrentQuests = new List<int>(CurrentQuests);
        player.CompletedQuests = new List<int>(CompletedQuests);
        player.ChainOrder = new List<string>(ChainOrder);
        player.ActiveTrinkets = new List<string>(ActiveTrinkets);
        player.InventoryCapacity = InventoryCapacity;

        player.BuddyMode = BuddyMode;

        return player;
    }

    /// <summary>
    /// The write order is the save format. LoadInternal must read the same fields in the same
    /// sequence, so any change here has to be mirrored there and gated on the version.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(ControlUnit);
        writer.Write(BuddyUnit);
        writer.Write(EscortUnit);
        writer.WriteRefList(PlayerUnits);
        writer.Write(UnlockedPlayerCharacters);
        writer.WriteRefList(SharedInventoryItems);
        writer.WriteRefList(GameStateVariables);

        writer.Write(ActiveQuestDBID);
        writer.WriteNullableString(ActiveQuestChain);
        writer.Write(UnlockedQuests);
        writer.Write(CurrentQuests);
        writer.Write(CompletedQuests);
        writer.Write(ChainOrder);
        writer.Write(ActiveTrinkets);
        writer.Write(InventoryCapacity);

        writer.WriteEnum(BuddyMode);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        // Each gate below compares against the version the reader reports for this type; the
        // SaveVersion attribute on this class declares 4.
        int version = reader.GetVersion(typeof(FFateSaveGamePlayer));

        ControlUnit = reader.ReadString();
        BuddyUnit = reader.ReadString();
        // Version 1 saves have no escort field, so EscortUnit keeps its prior value.
        if (version >= 2)
        {
            EscortUnit = reader.ReadString();
        }

        PlayerUnits = reader.ReadRefList<FFateSaveGameUnit>();
        // Version 1 saves carry one extra unit reference right after the list. It is read and
        // discarded so that the following reads line up with the stream.
        if (version == 1)
        {
            reader.ReadRef<FFateSaveGameUnit>();
        }

        UnlockedPlayerCharacters = reader.ReadStringList();
        SharedInventoryItems = reader.ReadRefList<FFateSaveGameInventoryItem>();
        GameStateVariables = reader.ReadRefList<FFateSaveGameGameStateVariable>();

        ActiveQuestDBID = reader.ReadInt();
        ActiveQuestChain = reader.ReadNullableString();
        UnlockedQuests   = reader.ReadIntHashSet();
        CurrentQuests    = reader.ReadIntList();
        CompletedQuests  = reader.ReadIntList();
        ChainOrder       = reader.ReadStringList();
        // Trinkets exist only from version 3 on; earlier saves leave the current list untouched.
        if (version >= 3)
        {
            ActiveTrinkets = reader.ReadStringList();
        }
        InventoryCapacity = reader.ReadInt();

        // Buddy mode was added in version 4; older saves leave BuddyMode as it was.
        if (version >= 4)
        {
            BuddyMode = reader.ReadEnum(FWorld.BuddyModes.Follow);
        }
    }

    #endregion // ISaveRef

    #region Utilities

    /// <summary>
    /// Quest id collections are turned into readable labels first, so the dump shows names next to
    /// ids.
    /// </summary>
    public override void DebugDump(System.Text.StringBuilder builder, int indentLevel)
    {
        List<string> unlockedQuestNames   = GetQuestNames(UnlockedQuests);
        List<string> currentQuestNames    = GetQuestNames(CurrentQuests);
        List<string> completedQuestNames  = GetQuestNames(CompletedQuests);

        this.DebugAppend(builder, indentLevel, this.PlayerUnits, "Player Units");

        this.DebugAppend(builder, indentLevel, this.UnlockedPlayerCharacters, "UnlockedPlayerCharacters");
        this.DebugAppend(builder, indentLevel, this.SharedInventoryItems, "SharedInventoryItems");
        this.DebugAppend(builder, indentLevel, this.GameStateVariables, "GameStateVariables");

        this.DebugAppend(builder, indentLevel, unlockedQuestNames, "Unlocked Quests");
        this.DebugAppend(builder, indentLevel, currentQuestNames, "Current Quests");
        this.DebugAppend(builder, indentLevel, completedQuestNames, "Completed Quests");
        this.DebugAppend(builder, indentLevel, this.ChainOrder, "Quest Chain Order");

        this.DebugAppend(builder, indentLevel, this.ActiveTrinkets, "ActiveTrinkets");
    }

    /// <summary>
    /// Labels each quest id through the quest manager: the quest name followed by the id in
    /// parentheses, or UNKNOWN when no proto quest matches. For example, id 17 with no match
    /// becomes UNKNOWN (17). Output order follows the input's enumeration order.
    /// </summary>
    protected List<string> GetQuestNames(IEnumerable<int> questDBIDs)
    {
        List<string> names = new List<string>(questDBIDs.Count());

        foreach (int dbid in questDBIDs)
        {
            FProtoQuest quest = ValvaVia.FMeta.QuestManager.GetProtoQuestByDBID(dbid);
            if (quest == null)
            {
                names.Add(string.Format("UNKNOWN ({0})", dbid));
            }
            else
            {
                names.Add(string.Format("{0} ({1})", quest.Name, dbid));
            }
        }

        return names;
    }

    #endregion // Utilities
}
