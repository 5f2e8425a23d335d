/*
 * Tracks one player's quest state: which quest ids are unlocked, in progress and completed, the
 * order in which quest chains first appeared, and which current quest is active. Quest definitions
 * come from FMeta.QuestManager by DBID. The Can* methods check list membership and the
 * definition's requirements, and the Mark* methods then change the lists, raise a static event and
 * set ActiveQuestDirty. The *Manually methods instead run the quest's trigger through
 * context.World.Triggers. UpdateQuests resolves the dirty active quest and polls progress, and
 * SaveInternal and LoadInternal move the lists and event subscribers in one fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvaVia;

[SaveVersion(0)]
public class FPlayerQuestManager : ISaveRef
{
    /// <summary>
    /// A set, so adding an id twice has no effect; CanUnlockQuest and CanStartQuest both test it.
    /// </summary>
    public HashSet<int> UnlockedQuests { get; protected set; }
    /// <summary>
    /// Kept in start order. Index 0 is the fallback active quest in RefreshActiveQuestDBID, and
    /// Remove drops only the first matching entry.
    /// </summary>
    public List<int> CurrentQuests { get; protected set; }
    /// <summary>
    /// Last progress value seen per quest by UpdateQuests; ids with no entry read as 0 through
    /// GetQuestProgress.
    /// </summary>
    public Dictionary<int, float> CurrentQuestProgress { get; protected set; }
    /// <summary>
    /// A list rather than a set, so a repeatable quest completed twice appears twice.
    /// </summary>
    public List<int> CompletedQuests { get; protected set; }
    /// <summary>
    /// Chain names in the order they were first seen, appended by MarkQuestStarted and InjectState
    /// and never reordered here.
    /// </summary>
    public List<string> ChainOrder { get; protected set; }

    /// <summary>
    /// Starts true so the first UpdateQuests call picks an active quest; any start, unlock,
    /// completion or abandon sets it again.
    /// </summary>
    public bool ActiveQuestDirty { get; protected set; } = true;
    public int ActiveQuestDBID { get; protected set; } = -1; // Quest that has the minimap arrow
    /// <summary>
    /// RefreshActiveQuestDBID uses it to prefer another quest from the same chain once the active
    /// quest leaves CurrentQuests.
    /// </summary>
    public string ActiveQuestChain { get; protected set; } = string.Empty; // Chain of the active quest
    
    /// <summary>
    /// Backing delegate for QuestUnlockedAction, raised by MarkQuestUnlocked with the quest DBID
    /// and written out by SaveInternal. It is static, so every manager instance shares the same
    /// subscribers.
    /// </summary>
    protected static event System.Action<int> mQuestUnlockedAction; 
    public static event System.Action<int> QuestUnlockedAction
    {
        // Removing before adding keeps each handler subscribed at most once: adding the same
        // handler twice leaves one copy, because removing a handler that is not present does
        // nothing. The four events below follow the same pattern.
        add {
            mQuestUnlockedAction -= value; 
            mQuestUnlockedAction += value;
        }
        remove {
            mQuestUnlockedAction -= value;
        }
    }
    
    /// <summary>
    /// Raised by MarkQuestStarted after the quest is added and the active quest refreshed.
    /// </summary>
    protected static event System.Action<int> mQuestStartedAction; 
    public static event System.Action<int> QuestStartedAction
    {
        add {
            mQuestStartedAction -= value; 
            mQuestStartedAction += value;
        }
        remove {
            mQuestStartedAction -= value;
        }
    }
    
    /// <summary>
    /// Raised by UpdateQuests when a current quest's calculated progress changes, before the new
    /// value is stored.
    /// </summary>
    protected static event System.Action<int> mQuestUpdatedAction; 
    public static event System.Action<int> QuestUpdatedAction
    {
        add {
            mQuestUpdatedAction -= value; 
            mQuestUpdatedAction += value;
        }
        remove {
            mQuestUpdatedAction -= value;
        }
    }
    
    /// <summary>
    /// Raised by MarkQuestCompleted after the id moves from CurrentQuests to CompletedQuests,
    /// forced completions included.
    /// </summary>
    protected static event System.Action<int> mQuestCompletedAction; 
    public static event System.Action<int> QuestCompletedAction
    {
        add {
            mQuestCompletedAction -= value; 
            mQuestCompletedAction += value;
        }
        remove {
            mQuestCompletedAction -= value;
        }
    }
    
    /// <summary>
    /// Raised by AbandonQuest after removal, with the DBID, whether one copy or all were removed.
    /// </summary>
    protected static event System.Action<int> mQuestAbandonedAction; 
    public static event System.Action<int> QuestAbandonedAction
    {
        add {
            mQuestAbandonedAction -= value; 
            mQuestAbandonedAction += value;
        }
        remove {
            mQuestAbandonedAction -= value;
        }
    }

    public FPlayerQuestManager()
    {

    }

    /// <summary>
    /// Must run before the other members, because the constructor leaves every collection null.
    /// Each collection is replaced with a new empty one before InjectState, since InjectState
    /// starts with Clear, which calls Clear on them. When a current game with a player exists, the
    /// saved active quest, chain and lists are copied in; otherwise the manager stays empty with no
    /// active quest.
    /// </summary>
    public void Init()
    {
        ActiveQuestDirty = true;
        ActiveQuestDBID = -1;
        ActiveQuestChain = string.Empty;
        UnlockedQuests = new HashSet<int>();
        CurrentQuests = new List<int>();
        CurrentQuestProgress = new Dictionary<int, float>();
        CompletedQuests = new List<int>();
        ChainOrder = new List<string>();

        if (FFateSaveGameManager.CurrentGame != null)
        {
            FFateSaveGamePlayer player = FFateSaveGameManager.CurrentGame.Player;
            if (player != null)
            {
                InjectState(player.ActiveQuestDBID, player.ActiveQuestChain, player.UnlockedQuests, player.CurrentQuests, player.CompletedQuests, player.ChainOrder);
            }
        }
    }

    /// <summary>
    /// Empties the lists and resets the active quest to -1 with an empty chain; setting the dirty
    /// flag makes the next UpdateQuests recompute it.
    /// </summary>
    public void Clear()
    {
        ActiveQuestDirty = true;
        ActiveQuestDBID = -1;
        ActiveQuestChain = string.Empty;
        UnlockedQuests.Clear();
        CurrentQuests.Clear();
        CompletedQuests.Clear();
        ChainOrder.Clear();
    }

    /// <summary>
    /// Returns null when FMeta.QuestManager is unset or when the active id (-1 when none) has no
    /// definition.
    /// </summary>
    public FProtoQuest GetActiveProtoQuest()
    {
        FProtoQuest protoQuest = null;
        if(FMeta.QuestManager != null)
        {
            protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(ActiveQuestDBID);
        }
        return protoQuest;
    }

    /// <summary>
    /// Wipes the current state, then copies the given values in; the collections must already
    /// exist. ActiveQuestDBID is taken as given even if it is not in currentQuests, and because
    /// Clear left the dirty flag set, the next UpdateQuests resolves it.
    /// </summary>
    public void InjectState(int activeQuestDBID, string activeQuestChain, IEnumerable<int> unlockedQuests, IEnumerable<int> currentQuests, IEnumerable<int> completedQuests, IEnumerable<string> chainOrder)
    {
        Clear();

        ActiveQuestDBID = activeQuestDBID;
        ActiveQuestChain = activeQuestChain;
        UnlockedQuests.UnionWith(unlockedQuests);
        CurrentQuests.AddRange(currentQuests);
        CompletedQuests.AddRange(completedQuests);
        ChainOrder.AddRange(chainOrder);
        
        //  Backwards compatibility - If the loaded quests are missing a chain in our chain list, add it.
        foreach (int i in CurrentQuests)
        {
            // Example: a saved ChainOrder of ["Main"] with a current quest in chain "Side" becomes
            // ["Main", "Side"]. Quests without a definition are skipped.
            FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(i);
            if (protoQuest != null)
            {
                string questChain = protoQuest.QuestChain;
                if(!ChainOrder.Contains(questChain))
                    ChainOrder.Add(questChain);
            }
        }
    }

    /// <summary>
    /// Returns the first id, in CurrentQuests order, whose chain equals ActiveQuestChain. It
    /// returns -1 when ActiveQuestChain is empty or nothing matches; the comparison is made against
    /// ActiveQuestChain itself.
    /// </summary>
    protected int GetCurrentQuestForChain(string questChain)
    {
        if (!string.IsNullOrEmpty(ActiveQuestChain))
        {
            for (int i = 0; i < CurrentQuests.Count; ++i)
            {
                FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(CurrentQuests[i]);
                if (protoQuest != null && protoQuest.QuestChain == ActiveQuestChain)
                {
                    return protoQuest.DBID;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns an empty string when the id has no definition.
    /// </summary>
    protected string GetQuestChainForQuestDBID(int dbid)
    {
        FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(dbid);
        if (protoQuest != null)
        {
            return protoQuest.QuestChain;
        }
        return string.Empty;
    }

    /// <summary>
    /// Chooses the active quest in priority order: keep the current one if it is still in progress,
    /// else the first current quest from the same chain, else the first current quest, else none.
    /// Example: active quest 12 in chain "Main" was completed and CurrentQuests is [7 (Side), 9
    /// (Main)], so 9 is chosen over 7.
    /// </summary>
    public void RefreshActiveQuestDBID()
    {        
        if(CurrentQuests.Contains(ActiveQuestDBID))
        {
            // The quest is still valid, so only its chain name is resynced and no markers change.
            ActiveQuestChain = GetQuestChainForQuestDBID(ActiveQuestDBID);
            return;
        }

        int dbid = GetCurrentQuestForChain(ActiveQuestChain);
        if(dbid != -1)
        {
            SetActiveQuestDBID(dbid);
            return;
        }

        if(CurrentQuests.Count > 0)
        {
            SetActiveQuestDBID(CurrentQuests[0]);
            return;
        }

        // With no current quests, both fields are reset directly, since SetActiveQuestDBID ignores
        // ids that are not in CurrentQuests.
        ActiveQuestDBID = -1;
        ActiveQuestChain = string.Empty;
    }

    /// <summary>
    /// Does nothing unless questDBID is in CurrentQuests. It hides the previous active quest's
    /// dungeon map markers and shows the new one's. The chain is blanked first, so a missing
    /// definition leaves it empty rather than stale.
    /// </summary>
    public void SetActiveQuestDBID(int questDBID)
    {
        int oldActiveQuestDBID = ActiveQuestDBID;
        if (CurrentQuests.Contains(questDBID))
        {
            ActiveQuestChain = string.Empty;
            ActiveQuestDBID = questDBID;
            FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(oldActiveQuestDBID);
            if(protoQuest != null)
            {
                protoQuest.SetDungeonMapMarkersVisible(false);
            }
            FProtoQuest newActiveProtoQuest = FMeta.QuestManager.GetProtoQuestByDBID(questDBID);
            if(newActiveProtoQuest != null)
            {
                ActiveQuestChain = newActiveProtoQuest.QuestChain;
                newActiveProtoQuest.SetDungeonMapMarkersVisible(true);
            }
        }
    }

    /// <summary>
    /// Re-shows the active quest's markers and resyncs its chain; it does nothing when the active
    /// id has no definition.
    /// </summary>
    public void RefreshActiveQuestMarkers()
    {
        FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(ActiveQuestDBID);
        if (protoQuest != null)
        {
            ActiveQuestChain = protoQuest.QuestChain;
            protoQuest.SetDungeonMapMarkersVisible(true);
        }
    }

    /// <summary>
    /// The -1 guard keeps the "no active quest" value from matching. The CurrentQuests test rejects
    /// a stale active id between a completion and the next refresh.
    /// </summary>
    public bool IsTheActiveQuest(int questDBID)
    {
        return questDBID != -1 && questDBID == ActiveQuestDBID && CurrentQuests.Contains(questDBID);
    }

    /// <summary>
    /// Checks run in order: set lookup, list scan, definition lookup, then the definition's unlock
    /// requirements against the context.
    /// </summary>
    public bool CanUnlockQuest(FContext context, int questDBID)
    {
        // Player has already unlocked this
        if (UnlockedQuests.Contains(questDBID))
            return false;

        // Already started
        if (CurrentQuests.Contains(questDBID))
            return false;

        FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(questDBID);
        if (protoQuest == null)
            return false;

        // Cannot unlock
        if (!protoQuest.CheckUnlockRequirements(context))
            return false;

        return true;
    }

    /// <summary>
    /// Requires a prior unlock, and a quest already in progress cannot start twice. A completed
    /// quest can start again only when its definition is Repeatable.
    /// </summary>
    public bool CanStartQuest(FContext context, int questDBID)
    {
        // Not unlocked
        if (!UnlockedQuests.Contains(questDBID))
            return false;

        // Already started
        if (CurrentQuests.Contains(questDBID))
            return false;

        FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(questDBID);
        if (protoQuest == null)
            return false;

        // Cannot start
        if (!protoQuest.CheckStartRequirements(context))
            return false;

        // Repeatable
        if (protoQuest.Repeatable)
            return true;

        // Already finished
        return !CompletedQuests.Contains(questDBID);
    }

    /// <summary>
    /// Logs an error and returns false for an unknown name; otherwise it defers to the DBID
    /// overload.
    /// </summary>
    public bool MarkQuestStarted(FContext context, string questName)
    {
        FProtoQuest proto = FMeta.QuestManager.GetProtoQuest(questName);
        if(proto == null)
        {
            FConsoleCore.Error(string.Format("Quest '{0}' does not exist", questName));
            return false;
        }

        return MarkQuestStarted(context, proto.DBID);
    }

    /// <summary>
    /// On success the id is appended to CurrentQuests and its chain is added to ChainOrder if new.
    /// The active quest is then refreshed, and only after that is QuestStartedAction raised, so
    /// handlers see the updated active quest.
    /// </summary>
    public bool MarkQuestStarted(FContext context, int questDBID)
    {
        if (!CanStartQuest(context, questDBID))
            return false;

        // Already started
        if (CurrentQuests.Contains(questDBID))
            return true;

        CurrentQuests.Add(questDBID);
        FProtoQuest newQuestProto = FMeta.QuestManager.GetProtoQuestByDBID(questDBID);
        if(newQuestProto != null)
        {
            string questChain = newQuestProto.QuestChain;
            if(!ChainOrder.Contains(questChain))
                ChainOrder.Add(questChain);
        }
        // Keeps the current active quest while it is still in progress.
        RefreshActiveQuestDBID();

        if (mQuestStartedAction != null)
            mQuestStartedAction(questDBID);

        ActiveQuestDirty = true;
        return true;
    }

    public bool StartManually(FContext context, string questName)
    {
        return StartManually(context, FMeta.QuestManager.GetProtoQuestDBIDByName(questName));
    }

    /// <summary>
    /// Rejects -1 and quests already in progress, then runs the quest's start trigger instead of
    /// editing the lists. The result is whatever ActivateAndInvokeTrigger returns.
    /// </summary>
    public bool StartManually(FContext context, int questDBID)
    {
        // You shouldn't manually start a quest you already have or isn't set
        if (CurrentQuests.Contains(questDBID) || questDBID == -1)
            return false;

        FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(questDBID);
        if (protoQuest == null)
            return false;

        // Allow manual start - scripts shouldn't be messing with quest states
        return context.World.Triggers.ActivateAndInvokeTrigger(protoQuest.StartTriggerName, context);
    }

    //------------------------------------------------
    public bool MarkQuestUnlocked(FContext context, string questName)
    {
        // Unlike the start and complete overloads, an unknown name returns false without logging
        // an error.
        FProtoQuest proto = FMeta.QuestManager.GetProtoQuest(questName);
        if (proto == null)
            return false;

        return MarkQuestUnlocked(context, proto.DBID);
    }

    /// <summary>
    /// Adds the id to UnlockedQuests, raises QuestUnlockedAction and marks the active quest dirty.
    /// CanUnlockQuest has already refused ids that are unlocked or in progress.
    /// </summary>
    public bool MarkQuestUnlocked(FContext context, int questDBID)
    {

        if (!CanUnlockQuest(context, questDBID))
            return false;

        // Already unlocked
        if (UnlockedQuests.Contains(questDBID))
            return true;

        UnlockedQuests.Add(questDBID);

        if (mQuestUnlockedAction != null)
            mQuestUnlockedAction(questDBID);
        ActiveQuestDirty = true;
        return true;
    }

    public void UnlockManually(FContext context, string questName)
    {
        UnlockManually(context, FMeta.QuestManager.GetProtoQuestDBIDByName(questName));
    }

    /// <summary>
    /// Fires the quest's unlock trigger unless the id is already unlocked or has no definition; the
    /// trigger's result is not returned.
    /// </summary>
    public void UnlockManually(FContext context, int questDBID)
    {
        // You shouldn't manually unlock a quest two times
        if (UnlockedQuests.Contains(questDBID))
            return;

        FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(questDBID);
        if (protoQuest == null)
            return;

        // Allow manual unlock - scripts shouldn't be messing with quest states
        context.World.Triggers.ActivateAndInvokeTrigger(protoQuest.UnlockTriggerName, context);
    }

    public bool HasUnlockedQuest(int questDBID)
    {
        return UnlockedQuests.Contains(questDBID);
    }

    public bool HasUnlockedQuest(FProtoQuest protoQuest)
    {
        return UnlockedQuests.Contains(protoQuest.DBID);
    }

    public bool HasCompletedQuest(int questDBID)
    {
        return CompletedQuests.Contains(questDBID);
    }

    public bool HasCompletedQuest(FProtoQuest protoQuest)
    {
        return CompletedQuests.Contains(protoQuest.DBID);
    }

    public bool HasQuest(int questDBID)
    {
        return CurrentQuests.Contains(questDBID);
    }

    /// <summary>
    /// Setting mustHaveQuest to false drops the in-progress test, leaving the definition check, the
    /// repeat rule and the completion requirements. Example: a non-repeatable quest in
    /// CompletedQuests fails even with mustHaveQuest false.
    /// </summary>
    public bool CanCompleteQuest(FContext context, int questDBID, bool mustHaveQuest = true)
    {
        FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(questDBID);
        if (protoQuest == null)
            return false;

        // Don't allow repeat of complete non-repeatable quests
        if (HasCompletedQuest(questDBID) && !protoQuest.Repeatable)                
            return false;

        // Don't allow completion of quests you don't have
        if (mustHaveQuest && !HasQuest(questDBID))                
            return false;

        // Don't allow requirement completion failures
        if (!protoQuest.CheckCompleteRequirements(context))                
            return false;

        return true;
    }

    public bool MarkQuestCompleted(FContext context, string questName, out string lootTable, bool force = false)
    {
        lootTable = "";
        FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuest(questName);
        if(protoQuest == null)
        {
            FConsoleCore.Error(string.Format("Quest '{0}' does not exist", questName));
            return false;
        }

        return MarkQuestCompleted(context, protoQuest.DBID, out lootTable, force);
    }

    /// <summary>
    /// force skips CanCompleteQuest but still needs a definition. lootTable is "" on every failure
    /// and the definition's LootTable on success. The active quest is not changed here; the dirty
    /// flag lets the next UpdateQuests choose a new one.
    /// </summary>
    public bool MarkQuestCompleted(FContext context, int questDBID, out string lootTable, bool force = false)
    {
        lootTable = "";
        FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(questDBID);
        if (protoQuest == null)
            return false;

        if (!CanCompleteQuest(context, questDBID) && !force)        
            return false;

        protoQuest.SetDungeonMapMarkersVisible(false);
        lootTable = protoQuest.LootTable;

        // Remove drops only the first copy of the id, while Add appends even if the id is already
        // in CompletedQuests.
        CurrentQuests.Remove(questDBID);
        CompletedQuests.Add(questDBID);

        if (mQuestCompletedAction != null)
            mQuestCompletedAction(questDBID);

        ActiveQuestDirty = true;
        return true;
    }

    public bool CompleteManually(FContext context, string questName, bool force)
    {
        return CompleteManually(context, FMeta.QuestManager.GetProtoQuestDBIDByName(questName), force);
    }

    /// <summary>
    /// Refuses any id already in CompletedQuests, repeatable ones included. The completion trigger
    /// runs first; only when it returns false and force is set is the quest marked complete
    /// directly, bypassing the requirements, and that loot table is discarded.
    /// </summary>
    public bool CompleteManually(FContext context, int questDBID, bool force)
    {
        // You cannot manually complete a quest twice
        if (CompletedQuests.Contains(questDBID))
            return false;

        FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(questDBID);
        if (protoQuest == null)
            return false;

        // Allow manual completion - scripts shouldn't be messing with quest states
        bool completed = context.World.Triggers.ActivateAndInvokeTrigger(protoQuest.CompleteTriggerName, context);

        string l;
        // Mark the quest as completed if the quest failed but was forced
        if (!completed && force)
            completed = MarkQuestCompleted(context, protoQuest.DBID, out l, true);

        return completed;
    }

    /// <summary>
    /// Only quests that have a definition and are currently in progress can be abandoned.
    /// </summary>
    public bool CanAbandonQuest(int questDBID)
    {
        if (FMeta.QuestManager.GetProtoQuestByDBID(questDBID) == null)
            return false;

        // You cannot manually abandon an quest you don't have
        return HasQuest(questDBID);
    }

    /// <summary>
    /// all removes every copy of the id from CurrentQuests; otherwise only the first copy is
    /// removed. The event and the dirty flag follow in both cases, and CompletedQuests and
    /// UnlockedQuests stay unchanged.
    /// </summary>
    public bool AbandonQuest(int questDBID, bool all)
    {
        if (!CanAbandonQuest(questDBID))
            return false;

        FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(questDBID);
        if (protoQuest == null)
            return false;

        // Abandon all copies
        if (all)
        {
            CurrentQuests.RemoveAll(delegate (int i) { return i == questDBID; });
        }
        // Just remove current
        else
        {
            CurrentQuests.Remove(questDBID);
        }

        if (mQuestAbandonedAction != null)
            mQuestAbandonedAction(questDBID);

        ActiveQuestDirty = true;
        return true;
    }

    /// <summary>
    /// Returns 0 when no progress has been recorded for the id.
    /// </summary>
    public float GetQuestProgress(int dbid)
    {
        float value = 0f;
        if (!CurrentQuestProgress.TryGetValue(dbid, out value))
        {
            return 0f;
        }
        return value;
    }

    /// <summary>
    /// The dirty active quest is resolved before polling, so the marker refreshes below act on the
    /// chosen quest.
    /// </summary>
    public void UpdateQuests(FContext context)
    {
        if(ActiveQuestDirty)
        {
            RefreshActiveQuestDBID();
            ActiveQuestDirty = false;
        }
        
        for(int i = 0; i < CurrentQuests.Count; ++i)
        {
            int dbid = CurrentQuests[i];
            FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(dbid);
            if(protoQuest != null)
            {
                // A quest with no stored entry compares against 0, so if its first calculated
                // progress is also 0, no event fires and no entry is stored.
                float prevProgress = GetQuestProgress(dbid);
                float newProgress = protoQuest.CalculateProgress(context);
                if (prevProgress != newProgress)
                {
                    // The event fires before the new value is stored, so a handler calling
                    // GetQuestProgress still reads the previous value.
                    if (mQuestUpdatedAction != null)
                        mQuestUpdatedAction(dbid);

                    if (CurrentQuestProgress.ContainsKey(dbid))
                    {
                        CurrentQuestProgress[dbid] = newProgress;
                    }
                    else
                    {
                        CurrentQuestProgress.Add(dbid, newProgress);
                    }

                    // Runs for every quest whose progress changed, not just the active one, and
                    // always re-shows the active quest's markers.
                    RefreshActiveQuestMarkers();
                }
            }
        }
    }

    /// <summary>
    /// Builds three sections, unlocked then current then completed, each with a count header and
    /// quest names. indention prefixes every line, and indent adds one more level for the name
    /// lines.
    /// </summary>
    public string Dump(string indention, string indent = "  ")
    {
        string s = "";
        s += DumpQuestList(UnlockedQuests, "Unlocked", indention, indent);
        s += DumpQuestList(CurrentQuests, "Current", indention, indent);
        s += DumpQuestList(CompletedQuests, "Completed", indention, indent);
        return s;
    }

    /// <summary>
    /// Names are batched six per line, because count resets after the sixth item. Example: eight
    /// quests give one line of six and one of two. A quest without a definition prints as
    /// UNKNOWN(dbid).
    /// </summary>
    protected string DumpQuestList(IEnumerable<int> list, string label, string indention, string indent)
    {
        string s = "";
        s += indention + list.Count().ToString() + " " + label + " Quests:\n";
        int count = 0;
        string c = "";
        foreach (int dbid in list)
        {
            FProtoQuest protoQuest = FMeta.QuestManager.GetProtoQuestByDBID(dbid);
            string name = "UNKNOWN";
            if (protoQuest != null)
                name = protoQuest.Name;

            string item = string.Format("{0}({1})", name, dbid);

            if (count == 0)
                c = item;
            else
                c += ", " + item;

            count++;
            if (count > 5)
            {
                s += indention + indent + c + "\n";
                c = "";
                count = 0;
            }
        }

        if (!string.IsNullOrEmpty(c))
            s += indention + indent + c + "\n";

        return s;
    }

    //------------------------------------------------

    public void SaveInternal(FSavegameWriter writer)
    {
        // Writes the four collections, then for each of the five events a flag and, when the flag
        // is set, its subscriber list. LoadInternal reads in exactly this order, so both must
        // change together.
        writer.Write(UnlockedQuests);
        writer.Write(CurrentQuests);
        writer.Write(CompletedQuests);
        writer.Write(ChainOrder);

        bool saved = false;

        // The events are static, so their subscribers are shared by all instances and saved with
        // this one.
        saved = mQuestUnlockedAction != null;
        writer.Write(saved);
        if (saved)
            FSaveRef.WriteDelegateArray(writer, mQuestUnlockedAction.GetInvocationList());

        saved = mQuestStartedAction != null;
        writer.Write(saved);
        if (saved)
            FSaveRef.WriteDelegateArray(writer, mQuestStartedAction.GetInvocationList());

        saved = mQuestUpdatedAction != null;
        writer.Write(saved);
        if (saved)
            FSaveRef.WriteDelegateArray(writer, mQuestUpdatedAction.GetInvocationList());

        saved = mQuestCompletedAction != null;
        writer.Write(saved);
        if (saved)
            FSaveRef.WriteDelegateArray(writer, mQuestCompletedAction.GetInvocationList());

        saved = mQuestAbandonedAction != null;
        writer.Write(saved);
        if (saved)
            FSaveRef.WriteDelegateArray(writer, mQuestAbandonedAction.GetInvocationList());
    }

    /// <summary>
    /// Replaces the four collections with freshly read ones, then reads each event's flag and
    /// subscriber array. Read delegates are combined straight into the static backing fields, so
    /// handlers that are already subscribed stay and the accessors' one-copy rule is not applied.
    /// </summary>
    public void LoadInternal(FSavegameReader reader)
    {
        UnlockedQuests = reader.ReadIntHashSet();
        CurrentQuests = reader.ReadIntList();
        CompletedQuests = reader.ReadIntList();
        ChainOrder = reader.ReadStringList();

        if (reader.ReadBool())
        {
            foreach(Delegate d in FSaveRef.ReadDelegateArray<Action<int>>(reader))
            {
                mQuestUnlockedAction += (Action<int>)d;
            }
        }

        if (reader.ReadBool())
        {
            foreach (Delegate d in FSaveRef.ReadDelegateArray<Action<int>>(reader))
            {
                mQuestStartedAction += (Action<int>)d;
            }
        }

        if (reader.ReadBool())
        {
            foreach (Delegate d in FSaveRef.ReadDelegateArray<Action<int>>(reader))
            {
                mQuestUpdatedAction += (Action<int>)d;
            }
        }

        if (reader.ReadBool())
        {
            foreach (Delegate d in FSaveRef.ReadDelegateArray<Action<int>>(reader))
            {
                mQuestCompletedAction += (Action<int>)d;
            }
        }

        if (reader.ReadBool())
        {
            foreach (Delegate d in FSaveRef.ReadDelegateArray<Action<int>>(reader))
            {
                mQuestAbandonedAction += (Action<int>)d;
            }
        }
    }
}
