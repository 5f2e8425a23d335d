using ValvaVia;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary> Player's overall persistent data </summary>
[SaveVersion(0)]
public class FPlayerMeta : ISaveRef
{
    public static int cDefaultChapter = 0;

    // -- Constructor --

    /// <summary> Constructor </summary>
    public FPlayerMeta()
    {
        PlayerQuestManager = new FPlayerQuestManager();

        // trinkets and other secret loot
        SharedInventory = new FInventory(new FSimID(FSimID.IDTypes.PlayerMeta, 0));

        UnlockedPlayerCharacters = new List<string>();

        CurrentChapter = cDefaultChapter;
        ChapterTitlePlayed = false;

        mGSVDifficultyLevel.Init();
        mGSVDifficultyHealthMultiplier.Init();
        mGSVDifficultyDamageMultiplier.Init();
    }

    public void SetDifficultyLevelGSVs(int difficulty, int healthMultiplier, int damageMultiplier)
    {
        mGSVDifficultyLevel.SetData(FWorld.cDifficultyLevel, difficulty);
        mGSVDifficultyHealthMultiplier.SetData(FWorld.cDifficultyLevelHealthMultiplier, healthMultiplier);
        mGSVDifficultyDamageMultiplier.SetData(FWorld.cDifficultyLevelDamageMultiplier, damageMultiplier);

        mGSVDifficultiesSet = true;
    }

    // -- Public Functions --

    /// <summary> Start the player's meta data </summary>
    public void Init()
    {
        if (PlayerQuestManager != null)
        {
            PlayerQuestManager.Init();
        }

        // The stored reference is the same instance kept in GameStateVariables. Values restored
        // from the save later in Init therefore show up through it.
        mGSVCharacterSwitchingLocked = GetOrCreateVariable("CharacterSwitchingLocked");

        // trinkets and other secret loot
        var items = FFateSaveGameManager.HaveCurrentGame ? FFateSaveGameManager.CurrentGame.Player.SharedInventoryItems : null;
        if (items != null)
        {
            foreach (var item in items)
            {
                var protoUnit = FProtoUnitManager.GetProtoUnit(item.ProtoUnitName);

                // Items come from the save and are added to the shared inventory each time Init
                // runs.
                SharedInventory.AddItem(null, protoUnit, item.Quantity, true, true);
            }
        }

        // new game plus flag
        var saveGame = FFateSaveGameManager.CurrentGame;
        if (saveGame != null)
        {
            if (saveGame.Campaign != null)
            {
                IsNewGamePlus = saveGame.Campaign.IsNewGamePlus;
            }
        }

        // add all default unlocked player characters and set the current character
        if (InitialUnlockedCharacters == null)
        {
            InitialUnlockedCharacters = new List<ValvaVia.FProtoPlayerCharacter>();
        }
        else
        {
            InitialUnlockedCharacters.Clear();
        }

        var pcm = ValvaVia.FMeta.PlayerCharacterManager;
        for (int i = 0; i < pcm.ProtoPlayerCharacters.Count; ++i)
        {
            var character = pcm.ProtoPlayerCharacters[i];
            // A new-game-plus run starts with none of the default-unlocked characters, and none of
            // them get their unlock effects queued.
            if (character.Unlocked && !IsNewGamePlus)
            {
                UnlockedPlayerCharacters.Add(character.Name);
                InitialUnlockedCharacters.Add(character);
            }
        }

        // Ensures that a demo with a default set of player characters can be supported without having to mess with methods
        // elsewhere that will be changed later breaking this demo build.
        if (!string.IsNullOrEmpty(FConfig.DemoName) && FConfig.DemoName.Contains("Demo001"))
        {
            // This demo configuration replaces the default unlocks with exactly these two
            // characters.
            UnlockedPlayerCharacters.Clear();
            InitialUnlockedCharacters.Clear();
            FProtoPlayerCharacter player = pcm.GetProtoPlayerCharacterByName("Hopper");
            UnlockedPlayerCharacters.Add(player.Name);
            InitialUnlockedCharacters.Add(player);
            player = pcm.GetProtoPlayerCharacterByName("Joyce");
            UnlockedPlayerCharacters.Add(player.Name);
            InitialUnlockedCharacters.Add(player);

            pcm.SetInitialPlayers("Hopper", "Joyce");
        }

        // check for a savegame and do any additional operations on the things already inited
        if (saveGame == null)
            return;

        var player2 = saveGame.Player;
        if (player2 != null)
        {
            // player characters
            if (player2.PlayerUnits != null && player2.PlayerUnits.Count > 0)
            {
                // A save that already holds player units means the game has been played. The
                // default characters are then not fed to CheckInitialUnlockedCharacters, so their
                // unlock effects are not applied a second time.
                InitialUnlockedCharacters.Clear();
            }

            foreach (var item in player2.PlayerUnits)
            {
                if (!UnlockedPlayerCharacters.Contains(item.ProtoUnitName))
                {
                    UnlockedPlayerCharacters.Add(item.ProtoUnitName);
                }
            }
            foreach (var item in player2.UnlockedPlayerCharacters)
            {
                if (!UnlockedPlayerCharacters.Contains(item))
                {
                    UnlockedPlayerCharacters.Add(item);
                }
            }

            // game state variables
            if (player2.GameStateVariables != null)
            {
                foreach (var item in player2.GameStateVariables)
                {
                    if (!string.IsNullOrEmpty(item.VariableName))
                    {
                        GetOrCreateVariable(item.VariableName).SetValue(item.VariableValue);
                    }
                }
            }

            // active trinkets
            if (player2.ActiveTrinkets != null)
            {
                // Slots 0..MaximumActiveTrinkets-1 are filled first from the save. Entries past
                // the last slot are ignored. Slots the save does not cover are then padded with
                // empty names, so all five keys exist whenever the save carries a trinket list.
                // Add throws on an existing key, which is why Reset clears ActiveTrinkets before
                // calling Init.
                for (int i = 0; i < player2.ActiveTrinkets.Count && i < MaximumActiveTrinkets; ++i)
                {
                    ActiveTrinkets.Add(i, player2.ActiveTrinkets[i]);
                }
                for (int i = player2.ActiveTrinkets.Count; i < MaximumActiveTrinkets; ++i)
                {
                    ActiveTrinkets.Add(i, "");
                }
            }
        }

        // These values are copied into the variables only after SetDifficultyLevelGSVs has been
        // called, and only once the saved variables are restored above. This order lets them
        // override whatever difficulty the save held.
        if (mGSVDifficultiesSet)
        {
            FGameStateVariable gsv = GetOrCreateVariable(FWorld.cDifficultyLevel);
            if (gsv != null) { gsv.SetValue(mGSVDifficultyLevel.Value);  }

            gsv = GetOrCreateVariable(FWorld.cDifficultyLevelHealthMultiplier);
            if (gsv != null) { gsv.SetValue(mGSVDifficultyHealthMultiplier.Value); }

            gsv = GetOrCreateVariable(FWorld.cDifficultyLevelDamageMultiplier);
            if (gsv != null) { gsv.SetValue(mGSVDifficultyDamageMultiplier.Value); }
        }

        //Mission
        var campaign = saveGame.Campaign;
        if (campaign != null)
        {
            CurrentChapter = campaign.CurrentChapter;
            ChapterTitlePlayed = campaign.ChapterTitlePlayed;
        }
    }


    // when executing the game, need to check the player characters for any unlock flags that need to baked and used
    public void CheckInitialUnlockedCharacters(FContext context)
    {
        if (InitialUnlockedCharacters == null)
            return;

        foreach (var player in InitialUnlockedCharacters)
        {
            if (player.UnlockEffects != null)
            {
                player.UnlockEffects.Apply(context, null, null, null);
            }
        }

        // The list is cleared after applying, so each initial unlock effect runs at most once per
        // Init.
        InitialUnlockedCharacters.Clear();
    }


    /// <summary> Reset data </summary>
    public void Reset()
    {
        PlayerQuestManager = new FPlayerQuestManager();

        SharedInventory = new FInventory(new FSimID(FSimID.IDTypes.PlayerMeta, 0));

        UnlockedPlayerCharacters = new List<string>();
        // These collections are cleared rather than recreated. Init then rebuilds the trinket
        // slots with Add.
        GameStateVariables.Clear();
        ActiveTrinkets.Clear();
        IsNewGamePlus = false;
        CurrentChapter = cDefaultChapter;
        ChapterTitlePlayed = false;

        Init();
    }

    /// <summary> Unitialized the meta data </summary>
    public void Destroy()
    {
        if (PlayerQuestManager != null)
        {
            PlayerQuestManager.Clear();
            PlayerQuestManager = null;
        }
    }

    /// <summary> Saves the current state of this Meta </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        // save the player's questmanager first
        if (PlayerQuestManager == null)
        {
            // SaveInternal and LoadInternal must write and read the same fields in the same order:
            // quest manager, shared inventory, then the unlocked character list. Both return
            // before writing or reading anything when there is no quest manager, which keeps the
            // stream layout matched.
            return;
        }

        PlayerQuestManager.SaveInternal(writer);

        SharedInventory.SaveInternal(writer);


        // unlocked player characters
        writer.Write(UnlockedPlayerCharacters);
    }

    /// <summary> Loads in the current state of this Meta </summary>
    public void LoadInternal(FSavegameReader reader)
    {
        // load the playerquestmanager first
        if (PlayerQuestManager == null)
        {
            // This must mirror SaveInternal. With no quest manager, nothing is read, just as
            // nothing was written.
            return;
        }

        PlayerQuestManager.LoadInternal(reader);

        SharedInventory.LoadInternal(reader);


        // The list is replaced, not merged, so anything unlocked before the load is dropped.
        UnlockedPlayerCharacters = reader.ReadStringList(false);

    }

    /// <summary> Locks an existing player character </summary>
    public void LockPlayerCharacter(string name)
    {
        // Locking applies only in new game plus. UnlockPlayerCharacter below is the reverse case
        // and does nothing in new game plus.
        if (!IsNewGamePlus)
            return;

        if (string.IsNullOrEmpty(name))
            return;

        if (!UnlockedPlayerCharacters.Contains(name))
            return;

        if (!FMeta.PlayerCharacterManager.IsValidPlayerCharacter(name))
            return;

        UnlockedPlayerCharacters.Remove(name);
    }

    /// <summary> Unlocks a new player character </summary>
    public void UnlockPlayerCharacter(string name, FContext context)
    {
        if (IsNewGamePlus)
            return;

        if (string.IsNullOrEmpty(name))
            return;

        if (UnlockedPlayerCharacters.Contains(name))
            return;

        if (!FMeta.PlayerCharacterManager.IsValidPlayerCharacter(name))
            return;

        UnlockedPlayerCharacters.Add(name);

        var character = FMeta.PlayerCharacterManager.GetProtoPlayerCharacterByName(name);
        if (character != null)
        {
            // A character's unlock effects are applied only when the name is newly added.
            character.UnlockEffects.Apply(context, null, null, null);
        }
        // Trigger the message only if this is unlocked after being in the game for a while. Don't trigger it for new ones
        // when first started since we don't want to crush the message notification display with a million messages on game
        // startup.
        mOnPlayerCharacterUnlocked?.Invoke(character);
    }

    public void SetNewGamePlus(bool set)
    {
        IsNewGamePlus = set;
    }

    public void UnlockAllPlayerCharacters(FContext context)
    {
        // Unlike UnlockPlayerCharacter, this ignores the new-game-plus flag.
        foreach (var player in FMeta.PlayerCharacterManager.ProtoPlayerCharacters)
        {
            if (!UnlockedPlayerCharacters.Contains(player.Name))
            {
                UnlockedPlayerCharacters.Add(player.Name);
                player.UnlockEffects.Apply(context, null, null, null);
                mOnPlayerCharacterUnlocked?.Invoke(player);
            }
        }
    }

    /// <summary> Returns the next unlocked player character for the provided starting point </summary>
    public FProtoPlayerCharacter GetUnlockedPlayerCharacter(string startingFromHere, bool forward, List<string> excludeList = null)
    {
        if (UnlockedPlayerCharacters == null || FMeta.PlayerCharacterManager == null)
            return null;

        // Copy the unlocked player character list to a temp list so we can remove the ones we want to exclude (if any).
        List<string> playerCharacters = new List<string>(UnlockedPlayerCharacters);
        if (excludeList != null)
        {
            playerCharacters.RemoveAll(item => excludeList.Contains(item));
        }

        string playerCharacterName = string.Empty;
        if (forward)
        {
            // The list wraps around. For [A,B,C], forward from C gives A and backward from A gives
            // C. If the starting name is absent or excluded, the first remaining entry is used.
            // When every entry is excluded, the name stays empty for the lookup.
            for (int i = 0; i < playerCharacters.Count; ++i)
            {
                if (playerCharacters[i] == startingFromHere)
                {
                    if (i >= playerCharacters.Count - 1)
                    {
                        playerCharacterName = playerCharacters[0];
                    }
                    else
                    {
                        playerCharacterName = playerCharacters[i + 1];
                    }
                }
            }
        }
        else
        {
            int count = playerCharacters.Count - 1;
            for (int i = count; i >= 0; --i)
            {
                if (playerCharacters[i] == startingFromHere)
                {
                    if (i <= 0)
                    {
                        playerCharacterName = playerCharacters[count];
                    }
                    else
                    {
                        playerCharacterName = playerCharacters[i - 1];
                    }
                }
            }
        }
        // Covers a start name that was not found in the filtered list.
        if (string.IsNullOrEmpty(playerCharacterName) && playerCharacters.Count >= 1)
        {
            playerCharacterName = playerCharacters[0];
        }

        return FMeta.PlayerCharacterManager.GetProtoPlayerCharacterByName(playerCharacterName);
    }

    // returns the difficulty level as retrieved from this player's game state variables
    public FWorld.GameDifficultyLevel GetDifficultyLevel()
    {
        // Standard is returned when no difficulty variable exists yet.
        FWorld.GameDifficultyLevel level = FWorld.GameDifficultyLevel.Standard;
        FGameStateVariable difficultyLevelGSV;
        if (GameStateVariables.TryGetValue(FWorld.cDifficultyLevel, out difficultyLevelGSV))
        {
            level = ((FWorld.GameDifficultyLevel)difficultyLevelGSV.Value);
        }

        return level;
    }

    /// <summary> Returns the requested Game State Variable </summary>
    public FGameStateVariable GetVariable(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;

        FGameStateVariable gsv;
        if (!GameStateVariables.TryGetValue(name, out gsv))
        {
            return null;
        }
        return gsv;
    }

    /// <summary> Returns the requested Game State Variable, or creates one if none exist </summary>
    public FGameStateVariable GetOrCreateVariable(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;

        FGameStateVariable gsv;
        if (!GameStateVariables.TryGetValue(name, out gsv))
        {
            gsv = new FGameStateVariable();
            gsv.Init();
            // New variables start at 0. For the switching lock, 0 reads as unlocked.
            gsv.SetData(name, 0);

            GameStateVariables.Add(gsv.Name, gsv);
        }
        return gsv;
    }


    // retrieves the name of the trinket at the provided slot
    public string GetActiveTrinket(int index)
    {
        if (index < 0 || index >= MaximumActiveTrinkets)
        {
            return null;
        }

        string trinketName;
        if (!ActiveTrinkets.TryGetValue(index, out trinketName))
        {
            return null;
        }

        return trinketName;
    }

    public int GetActiveTrinketCount()
    {
        int count = 0;

        foreach (var name in ActiveTrinkets.Values)
        {
            if (!string.IsNullOrEmpty(name))
            {
                count++;
            }
        }

        return count;
    }

    // Returns the number of trinkets we have equipped with the provided name
    public int GetActiveTrinketCount(string trinketName)
    {
        int count = 0;

        foreach (var equippedTrinketName in ActiveTrinkets.Values)
        {
            if (equippedTrinketName == trinketName)
            {
                count++;
            }
        }

        return count;
    }

    // changes out a currently active trinket with the requested one
    public bool SetActiveTrinket(int index, string name)
    {
        if (index < 0 || index >= MaximumActiveTrinkets)
        {
            return false;
        }


        if (SharedInventory == null)
        {
            return false;
        }

        // do further validation of the trinket name here
        int quantityInPlayerInventory = SharedInventory.GetQuantity(name);
        // A trinket can be equipped only while the number already equipped under that name is
        // below the quantity owned. With 2 owned and 2 equipped, a third slot is refused.
        // Re-setting a slot to the name it already holds also counts that slot.
        if (GetActiveTrinketCount(name) >= quantityInPlayerInventory)
        {
            return false;
        }

        if (!ActiveTrinkets.ContainsKey(index))
        {
            ActiveTrinkets.Add(index, name);
        }
        else
        {
            ActiveTrinkets[index] = name;
        }

        ResyncInventoryBuffs();
        return true;
    }

    /// <summary> Moves the player to the next chapter </summary>
    public void NextChapter(int chapter)
    {
        // The chapter only moves forward. Passing the current or an earlier chapter changes
        // nothing, including the title flag.
        if (chapter > CurrentChapter)
        {
            CurrentChapter = chapter;
            ChapterTitlePlayed = false;
        }
    }

    public void SetChapterTitlePlayed()
    {
        ChapterTitlePlayed = true;
    }

    /// <summary> Dumps the meta data to string for debug printing </summary>
    public string DumpPlayerMeta(bool includeQuests = true)
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("-----   PlayerMeta Dump   -----");

        sb.AppendLine($"IsNewGamePlus = {IsNewGamePlus}");
        sb.AppendLine($"Current Chapter = {CurrentChapter}");
        sb.AppendLine($"Chapter Title Played = {ChapterTitlePlayed}");

        // quests
        if (includeQuests && PlayerQuestManager != null)
        {
            string playerQuestLog = PlayerQuestManager.Dump("");
            sb.AppendLine(playerQuestLog);
        }

        if (GameStateVariables == null || GameStateVariables.Count <= 0)
        {
            sb.AppendLine("No Game State Variables defined");
        }
        else
        {
            sb.AppendLine("   -- Game State Variables --");
            foreach (var gsv in GameStateVariables.Values)
            {
                sb.AppendLine("   GSV = '" + gsv.Name + "'  Value = " + gsv.Value);
            }
        }

        // Active Trinkets
        if (ActiveTrinkets == null || ActiveTrinkets.Count <= 0)
        {
            sb.AppendLine("No ActiveTrinkets defined");
        }
        else
        {
            sb.AppendLine("   -- ActiveTrinkets --");
            foreach (var trinket in ActiveTrinkets)
            {
                sb.AppendLine($"   ActiveTrinket[{trinket.Key}]={trinket.Value}");
            }
        }

        return sb.ToString();
    }

    public void PostSceneLoad()
    {
        FContext context = FApp.World.CreateContext();
        // Initial unlock effects need a world context, so they are deferred until a scene exists.
        CheckInitialUnlockedCharacters(context);


        SharedInventory.ResyncInventoryBuffs();
    }

    public void ResyncInventoryBuffs()
    {
        SharedInventory.ResyncInventoryBuffs();
    }

    // return true if an invalid trinket is found
    public bool ValidateTrinkets()
    {
        // The old slots are copied, then all five are blanked and each trinket is equipped again
        // through SetActiveTrinket. Any trinket that now exceeds the owned quantity, or sits at an
        // out-of-range slot, stays empty. The method returns true if at least one was dropped.
        Dictionary<int, string> oldTrinketList = new Dictionary<int, string>();

        foreach (var kvp in ActiveTrinkets)
        {
            oldTrinketList.Add(kvp.Key, kvp.Value);
        }

        ActiveTrinkets.Clear();

        for (int i = 0; i < MaximumActiveTrinkets; ++i)
        {
            ActiveTrinkets.Add(i, "");
        }

        bool foundInvalid = false;

        foreach (var kvp in oldTrinketList)
        {
            if (!string.IsNullOrEmpty(kvp.Value)
                && !SetActiveTrinket(kvp.Key, kvp.Value))
            {
                // invalid trinket found
                foundInvalid = true;
            }
        }

        return foundInvalid;
    }

    public void HandleInventoryChanged(FInventory inventory, FProtoUnit item, int amount, bool fromLoad)
    {
        // Only changes to this player's shared inventory are forwarded.
        if (inventory != SharedInventory)
            return;

        mOnInventoryChanged?.Invoke(inventory, item, amount, fromLoad);

        // if an item was removed, determine if we need to reset trinket buffs
        if (amount < 0)
        {
            // invalid trinket found
            if (ValidateTrinkets())
            {
                ResyncInventoryBuffs();
            }
        }
    }


    public void OnWorldDestroy()
    {
        if (SharedInventory != null)
        {
            SharedInventory.OnWorldDestroy();
        }
    }

    #region Character Swap Lock Down Functions
    // -- Character Swap Lock Down Functions --

    public bool IsCharacterSwitchingLocked()
    {
        // In new game plus, switching is never reported as locked, whatever the variable holds.
        if (!IsNewGamePlus && mGSVCharacterSwitchingLocked != null && mGSVCharacterSwitchingLocked.Value == 1)
        {
            return true;
        }
        return false;
    }

    public bool CanCycleCharacters(List<string> charactersUsed)
    {
        List<string> playableCharacters = new List<string>();

        playableCharacters.AddRange(UnlockedPlayerCharacters);

        foreach (string s in charactersUsed)
        {
            // Remove drops one matching entry per name used. Cycling is possible while any
            // unlocked name is left over.
            playableCharacters.Remove(s);
        }

        // only available if there are other playable chars we can cycle into
        if (playableCharacters.Count > 0)
        {
            return true;
        }

        return false;
    }

    #endregion
    // -- Data Members --

    public FPlayerQuestManager PlayerQuestManager { get; protected set; }              // questlines, current questline/quest, numquestreplaysremaining, giver, ender

    public FInventory SharedInventory { get; protected set; }                           // trinkets and other secrets

    public List<string> UnlockedPlayerCharacters { get; protected set; }                // all the player character names unlocked thru the game        
    public Dictionary<string, FGameStateVariable> GameStateVariables { get; protected set; } = new Dictionary<string, FGameStateVariable>(); // anycalues that need to remember arebetween runs

        public Dictionary<int, string> ActiveTrinkets { get; protected set; } = new Dictionary<int, string>();                         // current trinkets the player is using, max of 5, keyed by slot index

    public bool IsNewGamePlus { get; protected set; }               // is this a new game plus run
    public int CurrentChapter { get; protected set; } = cDefaultChapter;            // the real story progress

    public bool ChapterTitlePlayed { get; protected set; }      // whether the chapter title has been shown for the current chapter

    public List<ValvaVia.FProtoPlayerCharacter> InitialUnlockedCharacters { get; protected set; } = null;

    public static int MaximumActiveTrinkets = 5;

    protected bool mGSVDifficultiesSet = false;

    protected FGameStateVariable mGSVCharacterSwitchingLocked = new FGameStateVariable();

    protected FGameStateVariable mGSVDifficultyLevel = new FGameStateVariable();

    protected FGameStateVariable mGSVDifficultyHealthMultiplier = new FGameStateVariable();

    protected FGameStateVariable mGSVDifficultyDamageMultiplier = new FGameStateVariable();

    // events
    static Action<ValvaVia.FProtoPlayerCharacter> mOnPlayerCharacterUnlocked;
    public static void AddOnPlayerCharacterUnlocked(Action<ValvaVia.FProtoPlayerCharacter> action)
    {
        // Removing before adding keeps a handler from being subscribed twice.
        mOnPlayerCharacterUnlocked -= action;
        mOnPlayerCharacterUnlocked += action;
    }
    public static void RemoveOnPlayerCharacterUnlocked(Action<ValvaVia.FProtoPlayerCharacter> action)
    {
        mOnPlayerCharacterUnlocked -= action;
    }

    static Action<FInventory, FProtoUnit, int, bool> mOnInventoryChanged;
    public static void AddOnInventoryChanged(Action<FInventory, FProtoUnit, int, bool> action)
    {
        // Removing before adding keeps a handler from being subscribed twice.
        mOnInventoryChanged -= action;
        mOnInventoryChanged += action;
    }
    public static void RemoveOnInventoryChanged(Action<FInventory, FProtoUnit, int, bool> action)
    {
        mOnInventoryChanged -= action;
    }

}
