using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using ValvaVia;

public partial class FPageWorld : FUIPage
{
    #region Update
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        UpdateTimerPanel();
        UpdateMoney(true);
        if (mNGPlusTimerNode.OnStage)
        {
            UpdateNGPlusTimer();
        }
        UpdateQuestEvents(Time.deltaTime);
    }

    /// <summary>
    /// The first run after the world has its players: panels, bars and buddy art are synced.
    /// </summary>
    public void OnWorldLoaded()
    {
        SyncPlayerPanels();
        UpdateHealthBars(-1, false);
        UpdateMoney(false);
    }

    /// <summary>
    /// unitID -1 updates every panel; otherwise only panels showing that unit (or its buddy).
    /// </summary>
    public void UpdateHealthBars(int unitID = -1, bool doFlash = false)
    {
        for (int i = 0; i < mPlayerPanels.Count; i++)
        {
            FPanelPlayer panel = mPlayerPanels[i];
            if (unitID == -1 || panel.UnitID == unitID || panel.BuddyUnitID == unitID)
            {
                panel.UpdateHealthBar(doFlash);
            }
        }
    }

    /// <summary>
    /// Money is held in cents; the label changes only when the amount does. With animate the
    /// money node pulses on a change.
    /// </summary>
    protected void UpdateMoney(bool animate)
    {
        if (FApp.PlayerMeta == null || FApp.PlayerMeta.SharedInventory == null)
        {
            return;
        }

        int money = FApp.PlayerMeta.SharedInventory.GetQuantity("Money");
        if (money == mLastMoney)
        {
            return;
        }
        mLastMoney = money;

        int dollars = money / 100;
        int cents = money % 100;
        mMoneyString = FLoc.Format("PageInventory.Wallet", dollars.ToString(), cents.ToString("D2"));
        mMoneyLabel.Text = mMoneyString;

        if (animate)
        {
            mMoneyNode.RemoveAllActions();
            mMoneyNode.Scale = 1.0f;
            mMoneyNode.AddAction(new FEntityActionSequence(
                new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1.2f),
                new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1.0f)));
        }
    }

    /// <summary>
    /// The New Game+ timer shows the total running time as hours:minutes:seconds.
    /// </summary>
    protected void UpdateNGPlusTimer()
    {
        TimeSpan time = TimeSpan.FromSeconds(FApp.RunningTimeTotal);
        mNGPlusTimerLabel.Text = string.Format("{0}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
    }

    protected void HandleInventoryChanged(FUnit unit, FProtoUnit protoUnit, int quantity)
    {
        if (protoUnit != null && protoUnit.Name == "Money")
        {
            UpdateMoney(true);
        }
    }
    #endregion

    #region Quest events
    protected void HandleQuestStarted(int questDBID)
    {
        QueueQuestEvent(questDBID, QuestEventType.Started);
    }

    protected void HandleQuestUpdated(int questDBID)
    {
        QueueQuestEvent(questDBID, QuestEventType.Updated);
    }

    protected void HandleQuestCompleted(int questDBID)
    {
        QueueQuestEvent(questDBID, QuestEventType.Completed);
    }

    protected void QueueQuestEvent(int questDBID, QuestEventType eventType)
    {
        if (FMeta.QuestManager == null)
        {
            return;
        }
        FQuestEventData qed = FQuestEventData.Create(FMeta.QuestManager.GetProtoQuestByDBID(questDBID), eventType);
        if (qed != null)
        {
            mPendingQuestEventData.Add(qed);
        }
    }

    /// <summary>
    /// Notices on screen are taken down and put back at the front of the queue, in order, so they
    /// show again once the cinematic is over.
    /// </summary>
    protected void RequeueCurrentQuestEvents()
    {
        List<FQuestEventData> current = new List<FQuestEventData>();
        if (mActiveQuestStatusNode.State != FQuestStatusNode.States.None && mActiveQuestStatusNode.QuestEventData != null)
        {
            current.Add(mActiveQuestStatusNode.QuestEventData);
        }
        if (mSecondaryQuestStatusNode.State != FQuestStatusNode.States.None && mSecondaryQuestStatusNode.QuestEventData != null)
        {
            current.Add(mSecondaryQuestStatusNode.QuestEventData);
        }
        mPendingQuestEventData.InsertRange(0, current);

        mActiveQuestStatusNode.HardReset();
        mSecondaryQuestStatusNode.HardReset();
        mQuestCompleteNode.HardReset();
    }

    /// <summary>
    /// Outside cinematics the next pending event goes to the active quest node (for the active
    /// quest) or the secondary node (for any other), once that node is free. A completed quest
    /// also gets the big banner.
    /// </summary>
    protected void UpdateQuestEvents(float deltaTime)
    {
        bool inCinematic = FApp.CinematicManager != null && FApp.CinematicManager.InCinematicMode;
        if (!inCinematic && mPendingQuestEventData.Count > 0)
        {
            FQuestEventData qed = mPendingQuestEventData[0];
            FProtoQuest activeQuest = FApp.PlayerMeta?.PlayerQuestManager?.GetActiveProtoQuest();
            FQuestStatusNode node = (qed.Quest == activeQuest) ? mActiveQuestStatusNode : mSecondaryQuestStatusNode;
            if (node.State == FQuestStatusNode.States.None)
            {
                mPendingQuestEventData.RemoveAt(0);
                node.SetParent(mHUDContainer);
                node.InitFromQuestEventData(qed);
                mActiveQuestStatusNode.Layout();
                mActiveQuestStatusNode.DockInside(mHUDContainer, FNode.InnerDock.TopRight, mActiveQuestStatusNode.Size, -mXSafeZone, -mYSafeZone);
                mSecondaryQuestStatusNode.Layout();
                mSecondaryQuestStatusNode.DockInside(mHUDContainer, FNode.InnerDock.TopRight, mSecondaryQuestStatusNode.Size, -mXSafeZone, -mYSafeZone - mActiveQuestStatusNode.Size.y);

                if (qed.EventType == QuestEventType.Completed)
                {
                    mQuestCompleteNode.SetParent(mHUDContainer);
                    mQuestCompleteNode.InitFromQuestEventData(qed);
                }
            }
        }

        mActiveQuestStatusNode.Update(deltaTime);
        mSecondaryQuestStatusNode.Update(deltaTime);
        mQuestCompleteNode.Update(deltaTime);
    }
    #endregion

    #region Carousel
    public string GetPanelTitle(PanelOrder panel)
    {
        return FLoc.GetString("PageWorld.Panel." + panel.ToString());
    }

    /// <summary>
    /// Puts the carousel (the modal tab bar that pauses the game) under the open panel. Its tabs
    /// and close controls are hidden with hideButtons: a store or fence hides them.
    /// </summary>
    public void ShowCarousel(bool hideButtons)
    {
        if (!mCarousel.OnStage)
        {
            mCarousel.SetParent(mHUDContainer);
        }

        if (hideButtons)
        {
            mCarousel.HideButtons();
        }
        else
        {
            mCarousel.ShowButtons();
        }
        mCarousel.RefreshButtons();
    }

    /// <summary>
    /// Closes whichever panel is open and the carousel with it.
    /// </summary>
    public void CloseCarousel()
    {
        if (mPlayerOneDungeonMap.OnStage)
        {
            mPlayerOneDungeonMap.Unparent();
        }
        if (mPlayerOneQuest.OnStage)
        {
            mPlayerOneQuest.Unparent();
        }
        if (mPlayerOneInventory.OnStage)
        {
            mPlayerOneInventory.Unparent();
        }
        if (mPlayerOneParty.OnStage)
        {
            mPlayerOneParty.Unparent();
        }
        if (mPlayerOneCrafting.OnStage)
        {
            mPlayerOneCrafting.Unparent();
        }
        if (mCarousel.OnStage)
        {
            mCarousel.Unparent();
        }
    }

    /// <summary>
    /// Opens the inventory of the player's control unit, or closes it when it is already open. With
    /// a storeUnit it opens as that unit's store (or fence).
    /// </summary>
    public void ShowInventory(Player rewiredPlayer, bool directOpen, FUnit storeUnit = null, bool storeIsFence = false)
    {
        FUnit controlUnit = GetControlUnitForPanel(rewiredPlayer);
        if (controlUnit == null) return;

        if (mPlayerOneInventory.OnStage && storeUnit == null)
        {
            mPlayerOneInventory.Close();
        }
        else
        {
            FApp.World.EndBlockOnAllControlUnits();

            // Taken down first so that adding it again applies the new mode.
            if (mPlayerOneInventory.OnStage)
            {
                mPlayerOneInventory.Unparent();
            }
            mPlayerOneInventory.SetDataAndLayout(controlUnit, storeUnit, storeIsFence);

            SetCurrentPanel(PanelOrder.Inventory, directOpen, true);

            mPlayerOneInventory.SetParent(mHUDContainer);
        }
    }

    public void ShowParty(Player rewiredPlayer, bool directOpen)
    {
        FUnit controlUnit = GetControlUnitForPanel(rewiredPlayer);
        if (controlUnit == null) return;

        if (mPlayerOneParty.OnStage)
        {
            mPlayerOneParty.Close();
        }
        else
        {
            FApp.World.EndBlockOnAllControlUnits();

            mPlayerOneParty.SetDataAndLayout(controlUnit);

            SetCurrentPanel(PanelOrder.Party, directOpen, true);

            mPlayerOneParty.SetParent(mHUDContainer);
        }
    }

    /// <summary>
    /// allowCrafting is set only at a crafting station; elsewhere the recipes can be read but not
    /// made.
    /// </summary>
    public void ShowCrafting(Player rewiredPlayer, bool allowCrafting, bool directOpen)
    {
        FUnit controlUnit = GetControlUnitForPanel(rewiredPlayer);
        if (controlUnit == null) return;

        if (mPlayerOneCrafting.OnStage)
        {
            mPlayerOneCrafting.Close();
        }
        else
        {
            FApp.World.EndBlockOnAllControlUnits();

            mPlayerOneCrafting.AllowCrafting = allowCrafting;
            mPlayerOneCrafting.SetDataAndLayout(controlUnit);

            SetCurrentPanel(PanelOrder.Crafting, directOpen, true);

            mPlayerOneCrafting.SetParent(mHUDContainer);
        }
    }

    /// <summary>
    /// The same checks as ShowDungeonMap and ShowQuests: a world, no cinematic, and a control unit
    /// of human player A or B.
    /// </summary>
    protected FUnit GetControlUnitForPanel(Player rewiredPlayer)
    {
        if (rewiredPlayer == null) return null;

        FWorld world = FApp.World;
        if (world == null) return null;

        if (FApp.CinematicManager != null && FApp.CinematicManager.InCinematicMode) return null;

        FUnit controlUnit = world.GetControlUnitByRewiredPlayer(rewiredPlayer);
        if (controlUnit == null) return null;

        if (controlUnit.PlayerID != 1 && controlUnit.PlayerID != 3)
        {
            return null;
        }
        return controlUnit;
    }

    public void RefreshTrinkets()
    {
        mPlayerOneParty.NeedsFullLayout();
        if (FApp.PlayerMeta != null)
        {
            FApp.PlayerMeta.ResyncInventoryBuffs();
        }
    }
    #endregion

    #region Consumables
    public bool TryUseMedkit(Player rewiredPlayer)
    {
        FUnit unit = GetConsumingUnit(rewiredPlayer);
        if (unit == null || unit.Player.GetMedkitCooldownDurationRemaining() > 0.0f)
        {
            return false;
        }
        if (!TryConsume(unit, "Medkit"))
        {
            return false;
        }
        unit.Player.StartMedkitCooldown();
        return true;
    }

    public bool TryUseCoffee(Player rewiredPlayer)
    {
        FUnit unit = GetConsumingUnit(rewiredPlayer);
        if (unit == null || unit.Player.GetCoffeeCooldownDurationRemaining() > 0.0f)
        {
            return false;
        }
        if (!TryConsume(unit, "CupOfCoffee"))
        {
            return false;
        }
        unit.Player.StartCoffeeCooldown();
        return true;
    }

    protected FUnit GetConsumingUnit(Player rewiredPlayer)
    {
        if (rewiredPlayer == null || FApp.World == null)
        {
            return null;
        }
        FUnit unit = FApp.World.GetControlUnitByRewiredPlayer(rewiredPlayer);
        if (unit == null || !unit.IsAliveAndWell || unit.Player == null || unit.Inventory == null)
        {
            return null;
        }
        return unit;
    }

    /// <summary>
    /// One item of the named kind is consumed from the unit's inventory, as the inventory page
    /// does it.
    /// </summary>
    protected bool TryConsume(FUnit unit, string itemName)
    {
        if (unit.Inventory.GetQuantity(itemName) <= 0)
        {
            return false;
        }
        FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(itemName);
        if (protoUnit == null)
        {
            return false;
        }
        FInventoryItem item = unit.Inventory.GetItem(itemName);
        int itemID = (item != null) ? item.ID : -1;
        if (!unit.Consume(protoUnit, itemID))
        {
            return false;
        }
        UpdateHealthBars(unit.ID, true);
        return true;
    }
    #endregion

    #region Characters
    /// <summary>
    /// Switching needs world input for the player (for a swap, for both players), no cinematic and
    /// no switching lock.
    /// </summary>
    protected bool CharactersCanSwitch(int playerID, bool isSwap = false)
    {
        if (FApp.World == null)
        {
            return false;
        }
        if (FApp.CinematicManager != null && FApp.CinematicManager.InCinematicMode)
        {
            return false;
        }
        if (!GetWorldInputEnabled(isSwap ? -1 : playerID))
        {
            return false;
        }
        if (FApp.PlayerMeta == null || FApp.PlayerMeta.IsCharacterSwitchingLocked())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Plays the character switch effect at a sim position, after delay seconds.
    /// </summary>
    protected void StartCharSwapEffect(Vector3 simPosition, float delay = 0.0f)
    {
        FImpactEffect effect = FImpactEffectManager.GetImpactEffect("CharacterSwitch");
        if (effect == null)
        {
            return;
        }

        Vector3 visPos = FWorld.SimToVis(simPosition + Vector3.up * cCharSwapHeightOffset);
        if (delay <= 0.0f)
        {
            mCharSwapEffect = effect.SpawnAtPosition(visPos);
            return;
        }
        AddAction(new FEntityActionSequence(
            new FEntityActionDelay(delay),
            new FEntityActionCallMethod(() => { mCharSwapEffect = effect.SpawnAtPosition(visPos); })));
    }
    #endregion

    #region Tapping
    /// <summary>
    /// Fills the raycast lists for GetTappedUnit: units whose colliders lie under the point, and,
    /// loosely, units standing within one tile of it.
    /// </summary>
    public void CollideUnitsAtWorldPos(FUnit commandUnit, Camera camera, Vector3 worldPosition)
    {
        mRaycastUnitResults.Clear();
        mRaycastVisUnitLooseResults.Clear();

        if (FApp.World == null)
        {
            return;
        }

        Collider2D[] hits = Physics2D.OverlapPointAll(worldPosition);
        for (int i = 0; i < hits.Length; i++)
        {
            FUnit unit = FUnitInfoHelper.GetUnit(hits[i].gameObject);
            if (unit != null && unit != commandUnit && !mRaycastUnitResults.Contains(unit))
            {
                mRaycastUnitResults.Add(unit);
            }
        }

        FApp.World.GetUnitsInArea(FWorld.VisToSim(worldPosition), 1.0f, mRaycastVisUnitLooseResults, (FUnit unit) => unit != commandUnit);
    }
    #endregion

    #region Cinematics
    public void TurnOnSkipCinematicButton()
    {
        if (mSkipCinematicButton == null)
        {
            mSkipCinematicButton = new FUIButton(Name + ".SkipCinematicButton");
            mSkipCinematicButton.SetBackground("Button004.png");
            mSkipCinematicButton.SetText(FLoc.GetString("Cinematic.Skip"), "DefaultStyle", 36.0f, 8.0f);
            mSkipCinematicButton.AddHandleRelease(HandleSkipCinematicButton);
        }
        if (!mSkipCinematicButton.OnStage)
        {
            mSkipCinematicButton.SetParent(this);
            mSkipCinematicButton.DockInside(this, FNode.InnerDock.BottomRight, cMenuNodeSize, -mMargin - mXSafeZone, mMargin + mYSafeZone);
        }
    }

    public void TurnOffSkipCinematicButton()
    {
        if (mSkipCinematicButton != null && mSkipCinematicButton.OnStage)
        {
            mSkipCinematicButton.Unparent();
        }
    }

    protected void HandleSkipCinematicButton(FUIButton button)
    {
        if (FApp.CinematicManager != null)
        {
            FApp.CinematicManager.Skip();
        }
    }
    #endregion

    #region Input
    /// <summary>
    /// The menu key (Escape, or the Options action) opens the pause page; once it is up, the pause
    /// page takes the same keys to close it.
    /// </summary>
    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null)
        {
            return;
        }
        if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape, EventModifiers.None))
        {
            DoHandleMenuButton();
            return;
        }

        // The menu tab keys of the keymapper: the journal opens the last panel shown.
        Player rewiredPlayer = FInputManager.RewiredPlayerForHumanPlayerA;
        if (e.ConsumeMatchingKeyEvent(this, FApp.Keymapper.GetKey("Journal"), EventModifiers.FunctionKey, true, true))
        {
            UpdatePanels(PanelOrder.Null, CurrentPanel, true);
            return;
        }
        if (e.ConsumeMatchingKeyEvent(this, FApp.Keymapper.GetKey("ShowMap"), EventModifiers.FunctionKey, true, true))
        {
            ShowDungeonMap(rewiredPlayer, true);
            return;
        }
        if (e.ConsumeMatchingKeyEvent(this, FApp.Keymapper.GetKey("ShowInventory"), EventModifiers.FunctionKey, true, true))
        {
            ShowInventory(rewiredPlayer, true);
            return;
        }
        if (e.ConsumeMatchingKeyEvent(this, FApp.Keymapper.GetKey("ShowQuests"), EventModifiers.FunctionKey, true, true))
        {
            ShowQuests(rewiredPlayer, true);
            return;
        }
        if (e.ConsumeMatchingKeyEvent(this, FApp.Keymapper.GetKey("ShowCrafting"), EventModifiers.FunctionKey, true, true))
        {
            ShowCrafting(rewiredPlayer, false, true);
            return;
        }
        if (e.ConsumeMatchingKeyEvent(this, FApp.Keymapper.GetKey("ShowParty"), EventModifiers.FunctionKey, true, true))
        {
            ShowParty(rewiredPlayer, true);
        }
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        if (e == null)
        {
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.OptionsMenu, true, true))
        {
            DoHandleMenuButton();
            return;
        }

        // The map, inventory and character keys act for the player whose controller sent them. A
        // keymapper key held down opens its panel through the key event that follows this action
        // (a frame later), so the action leaves that press to it.
        if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.ShowMap, true, true))
        {
            if (!Input.GetKey(FApp.Keymapper.GetKey("ShowMap"))) ShowDungeonMap(e.RewiredPlayer, true);
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.ShowInventory, true, true))
        {
            if (!Input.GetKey(FApp.Keymapper.GetKey("ShowInventory"))) ShowInventory(e.RewiredPlayer, true);
            return;
        }
        int playerID = FInputManager.GetPlayerIDFromRewiredPlayer(e.RewiredPlayer);
        if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.CharacterSwitchNext, true, true))
        {
            if (CharactersCanSwitch(playerID))
            {
                HandleCharacterSwitch(e.RewiredPlayer, true);
            }
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.CharacterSwitchPrev, true, true))
        {
            if (CharactersCanSwitch(playerID))
            {
                HandleCharacterSwitch(e.RewiredPlayer, false);
            }
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.LastHero, true, true))
        {
            if (CharactersCanSwitch(playerID))
            {
                HandleCharacterRecall(e.RewiredPlayer);
            }
            return;
        }

        // Consumables and buddy commands, as the player panel's and buddy panel's buttons do them.
        if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.UseMedkit, true, true))
        {
            FApp.SoundManager.PlaySoundSet(TryUseMedkit(e.RewiredPlayer) ? "UISuccess" : "UIFail");
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.UseCoffee, true, true))
        {
            FApp.SoundManager.PlaySoundSet(TryUseCoffee(e.RewiredPlayer) ? "UISuccess" : "UIFail");
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.BuddySpecial, true, true))
        {
            HandleButtonBuddyAbility(null);
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.BuddyToggleFollow, true, true))
        {
            HandleButtonBuddyState(null);
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.BuddyStay, true, true))
        {
            SetBuddyModeFromInput(FWorld.BuddyModes.Stay);
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.BuddyFollow, true, true))
        {
            SetBuddyModeFromInput(FWorld.BuddyModes.Follow);
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.BuddySwap, true, true))
        {
            if (CharactersCanSwitch(playerID, true))
            {
                HandleSoulSwap();
            }
        }
    }

    /// <summary>
    /// The buddy stays only where the world allows it (not on encounter maps).
    /// </summary>
    protected void SetBuddyModeFromInput(FWorld.BuddyModes mode)
    {
        if (FApp.World == null || (mode == FWorld.BuddyModes.Stay && !FApp.World.IsBuddyModeStayAllowed()))
        {
            return;
        }
        FApp.World.SetBuddyMode(mode);
        SyncBuddyStateButtonArt();
    }
    #endregion
}
