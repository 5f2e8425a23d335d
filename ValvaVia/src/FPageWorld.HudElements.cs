/*
 * Manages the world page's HUD: hiding and restoring HUD nodes, sliding them off screen, tinting
 * them, switching the player-one menu panels, and changing or swapping the characters that players
 * control. HideHudElements records each node's visibility in mElementsVisible before hiding it,
 * and ShowHudElements reads that record back and then clears it, so the two are meant to be called
 * as a pair. UnparentHUD and HackDarkenUI both get their node lists from GetDarkenableUIElements.
 * Panel switching goes from NextPanel or PreviousPanel to UpdatePanels, then to a Show method,
 * which calls SetCurrentPanel. Each HandleCharacterSwitch overload narrows its input down to the
 * one that takes a unit and a CharacterSwitchMode.
 */
using UnityEngine;
using Rewired;
using System;
using System.Collections.Generic;

/// <summary>
/// The World UI for the basic game world.
/// </summary>
public partial class FPageWorld : FUIPage
{
    #region Public API
    /// <summary>
    /// Hides HUD nodes and records their prior visibility in mElementsVisible. Each node is
    /// recorded only if it has no entry yet, so a second hide before ShowHudElements keeps the
    /// first recorded state instead of overwriting it with false. When hideAll is false, the
    /// carousel and the player-one panels are neither hidden nor recorded, so ShowHudElements
    /// leaves them unchanged.
    /// </summary>
    public void HideHudElements(bool hideAll = true)
    {
        // Character panels
        for (int i = 0; i < mPlayerPanels.Count; i++)
        {
            // Recording happens before hiding; reversing the two lines would always store false.
            if (!mElementsVisible.ContainsKey(mPlayerPanels[i])) mElementsVisible.Add(mPlayerPanels[i], mPlayerPanels[i].Visible);
            mPlayerPanels[i].Visible = false;
        }

        // Mobile buttons.
        if (!mElementsVisible.ContainsKey(mMobileButtonNode)) mElementsVisible.Add(mMobileButtonNode, mMobileButtonNode.Visible);
        mMobileButtonNode.Visible = false;

        // Carousel panels
        if (hideAll)
        {
            if (!mElementsVisible.ContainsKey(mCarousel)) mElementsVisible.Add(mCarousel, mCarousel.Visible);
            mCarousel.Visible = false;

            if (!mElementsVisible.ContainsKey(mPlayerOneInventory)) mElementsVisible.Add(mPlayerOneInventory, mPlayerOneInventory.Visible);
            mPlayerOneInventory.Visible = false;

            if (!mElementsVisible.ContainsKey(mPlayerOneParty)) mElementsVisible.Add(mPlayerOneParty, mPlayerOneParty.Visible);
            mPlayerOneParty.Visible = false;

            if (!mElementsVisible.ContainsKey(mPlayerOneCrafting)) mElementsVisible.Add(mPlayerOneCrafting, mPlayerOneCrafting.Visible);
            mPlayerOneCrafting.Visible = false;

            if (!mElementsVisible.ContainsKey(mPlayerOneDungeonMap)) mElementsVisible.Add(mPlayerOneDungeonMap, mPlayerOneDungeonMap.Visible);
            mPlayerOneDungeonMap.Visible = false;

            if (!mElementsVisible.ContainsKey(mPlayerOneQuest)) mElementsVisible.Add(mPlayerOneQuest, mPlayerOneQuest.Visible);
            mPlayerOneQuest.Visible = false;
        }

        // The cipher, boss and timer panels are hidden whatever hideAll is.
        if (!mElementsVisible.ContainsKey(mPanelCipherMinigame)) mElementsVisible.Add(mPanelCipherMinigame, mPanelCipherMinigame.Visible);
        mPanelCipherMinigame.Visible = false;

        if (!mElementsVisible.ContainsKey(mPanelBoss)) mElementsVisible.Add(mPanelBoss, mPanelBoss.Visible);
        mPanelBoss.Visible = false;

        if (!mElementsVisible.ContainsKey(mPanelTimer)) mElementsVisible.Add(mPanelTimer, mPanelTimer.Visible);
        mPanelTimer.Visible = false;

        if (!mElementsVisible.ContainsKey(mMenuNode)) mElementsVisible.Add(mMenuNode, mMenuNode.Visible);
        mMenuNode.Visible = false;
        // The menu and map buttons are disabled along with the menu node, and ShowHudElements
        // re-enables them from the menu node's recorded visibility.
        mMenuButton.Enable(false, false);
        mMapButton.Enable(false, false);

        if (!mElementsVisible.ContainsKey(mMoneyNode)) mElementsVisible.Add(mMoneyNode, mMoneyNode.Visible);
        mMoneyNode.Visible = false;

        if (!mElementsVisible.ContainsKey(mNGPlusTimerNode)) mElementsVisible.Add(mNGPlusTimerNode, mNGPlusTimerNode.Visible);
        mNGPlusTimerNode.Visible = false;

        // The conversation panel's visibility is recorded but not changed here, so ShowHudElements
        // puts it back to whatever it was at this moment.
        if (!mElementsVisible.ContainsKey(mConversationPanel)) mElementsVisible.Add(mConversationPanel, mConversationPanel.Visible);

        for (int i = 0; i < mBoltCutterPanels.Count; i++)
        {
            if (!mElementsVisible.ContainsKey(mBoltCutterPanels[i])) mElementsVisible.Add(mBoltCutterPanels[i], mBoltCutterPanels[i].Visible);
            mBoltCutterPanels[i].Visible = false;
        }

        for (int i = 0; i < mHackPanels.Count; i++)
        {
            if (!mElementsVisible.ContainsKey(mHackPanels[i])) mElementsVisible.Add(mHackPanels[i], mHackPanels[i].Visible);
            mHackPanels[i].Visible = false;
        }

        // The subtitle panel is treated the same way as the conversation panel: it is recorded but
        // left visible.
        if (!mElementsVisible.ContainsKey(mSubtitlePanel)) mElementsVisible.Add(mSubtitlePanel, mSubtitlePanel.Visible);

        if (!mElementsVisible.ContainsKey(mSplitScreenDivider)) mElementsVisible.Add(mSplitScreenDivider, mSplitScreenDivider.Visible);
        mSplitScreenDivider.Visible = false;
    }

    /// <summary>
    /// Restores every node that HideHudElements recorded, then empties the record. Nodes with no
    /// entry are skipped, so calling this without a prior hide changes nothing except the divider's
    /// draw order.
    /// </summary>
    public void ShowHudElements()
    {
        // Character panels
        for (int i = 0; i < mPlayerPanels.Count; i++)
        {
            if (!mElementsVisible.ContainsKey(mPlayerPanels[i])) continue;
            mPlayerPanels[i].Visible = mElementsVisible[mPlayerPanels[i]];
        }

        // Mobile buttons.
        if (mElementsVisible.ContainsKey(mMobileButtonNode)) mMobileButtonNode.Visible = mElementsVisible[mMobileButtonNode];

        // Carousel panels
        if (mElementsVisible.ContainsKey(mCarousel)) mCarousel.Visible = mElementsVisible[mCarousel];
        if (mElementsVisible.ContainsKey(mPlayerOneInventory)) mPlayerOneInventory.Visible = mElementsVisible[mPlayerOneInventory];
        if (mElementsVisible.ContainsKey(mPlayerOneParty)) mPlayerOneParty.Visible = mElementsVisible[mPlayerOneParty];
        if (mElementsVisible.ContainsKey(mPlayerOneCrafting)) mPlayerOneCrafting.Visible = mElementsVisible[mPlayerOneCrafting];
        if (mElementsVisible.ContainsKey(mPlayerOneDungeonMap)) mPlayerOneDungeonMap.Visible = mElementsVisible[mPlayerOneDungeonMap];
        if (mElementsVisible.ContainsKey(mPlayerOneQuest)) mPlayerOneQuest.Visible = mElementsVisible[mPlayerOneQuest];

        if (mElementsVisible.ContainsKey(mPanelCipherMinigame)) mPanelCipherMinigame.Visible = mElementsVisible[mPanelCipherMinigame];

        if (mElementsVisible.ContainsKey(mPanelBoss)) mPanelBoss.Visible = mElementsVisible[mPanelBoss];
        if (mElementsVisible.ContainsKey(mPanelTimer)) mPanelTimer.Visible = mElementsVisible[mPanelTimer];

        // The two buttons follow the menu node's recorded visibility. For example, if the menu was
        // hidden before HideHudElements ran, both buttons stay disabled after the restore.
        if (mElementsVisible.ContainsKey(mMenuNode))
        {
            mMenuNode.Visible = mElementsVisible[mMenuNode];
            mMenuButton.Enable(mElementsVisible[mMenuNode], false);
            mMapButton.Enable(mElementsVisible[mMenuNode], false);
        }

        if (mElementsVisible.ContainsKey(mMoneyNode)) mMoneyNode.Visible = mElementsVisible[mMoneyNode];

        if (mElementsVisible.ContainsKey(mNGPlusTimerNode)) mNGPlusTimerNode.Visible = mElementsVisible[mNGPlusTimerNode];

        if (mElementsVisible.ContainsKey(mConversationPanel)) mConversationPanel.Visible = mElementsVisible[mConversationPanel];

        for (int i = 0; i < mBoltCutterPanels.Count; i++)
        {
            if (!mElementsVisible.ContainsKey(mBoltCutterPanels[i])) continue;
            mBoltCutterPanels[i].Visible = mElementsVisible[mBoltCutterPanels[i]];
        }

        for (int i = 0; i < mHackPanels.Count; i++)
        {
            if (!mElementsVisible.ContainsKey(mHackPanels[i])) continue;
            mHackPanels[i].Visible = mElementsVisible[mHackPanels[i]];
        }

        if (mElementsVisible.ContainsKey(mSubtitlePanel)) mSubtitlePanel.Visible = mElementsVisible[mSubtitlePanel];

        if (mElementsVisible.ContainsKey(mSplitScreenDivider)) mSplitScreenDivider.Visible = mElementsVisible[mSplitScreenDivider];
        // This runs whether or not the divider was recorded, so the divider is always moved to the
        // bottom of its container's order.
        mSplitScreenDivider.MoveToBottom();

        // Clearing lets the next HideHudElements call capture fresh visibility instead of reusing
        // stale entries.
        mElementsVisible.Clear();
    }

    /// <summary>
    /// Slides each on-stage HUD node outward from its parent origin and unparents it when the slide
    /// ends. Nodes that are already off stage are left alone.
    /// </summary>
    public void UnparentHUD()
    {
        List<FNode> elements = new List<FNode>();
        GetDarkenableUIElements(true, elements);

        FRandom random = FRandom.Generic;
        foreach (FNode element in elements)
        {
            // The direction is the unit vector of the node's own position. For example, a node at
            // (100, 0) gets direction (1, 0) and tweens its x to 600. Unity returns a zero vector
            // for a zero-length position, so a node at the origin does not move before it is
            // unparented.
            Vector2 direction = element.Position.normalized;
            // Each node gets its own random duration of 0.3 to 0.6 seconds, so the nodes leave at
            // staggered speeds.
            float duration = random.RangeFloat(0.3f, 0.6f);
            // The sequence runs the x and y tweens together and calls Unparent only after both
            // finish.
            FEntityActionSequence actionSequence = new FEntityActionSequence(
                new FEntityActionSpawn(
                    new FEntityActionTweenPropertyToFloat(duration, "x", element.Position.x + (direction.x * 500f)),
                    new FEntityActionTweenPropertyToFloat(duration, "y", element.Position.y + (direction.y * 500f))
                ),
                new FEntityActionCallMethod(element.Unparent)
            );
            element.AddAction(actionSequence);
        }
    }
    #endregion


    #region Public API
    /// <summary>
    /// Appends HUD nodes to the caller's list; the list is not cleared first. When onlyOnStage is
    /// true, only nodes currently on stage are added; when false, every node is added. The two
    /// quest status nodes are included here even though HideHudElements and ShowHudElements do not
    /// touch them.
    /// </summary>
    protected void GetDarkenableUIElements(bool onlyOnStage, List<FNode> elements)
    {
        if (mMenuNode.OnStage || !onlyOnStage) elements.Add(mMenuNode);

        for (int i = 0; i < mPlayerPanels.Count; i++)
        {
            if (mPlayerPanels[i].OnStage || !onlyOnStage) elements.Add(mPlayerPanels[i]);
        }

        if (mMobileButtonNode.OnStage || !onlyOnStage) elements.Add(mMobileButtonNode);

        if (mMoneyNode.OnStage || !onlyOnStage) elements.Add(mMoneyNode);

        if (mNGPlusTimerNode.OnStage || !onlyOnStage) elements.Add(mNGPlusTimerNode);

        if (mConversationPanel.OnStage || !onlyOnStage) elements.Add(mConversationPanel);

        for (int i = 0; i < mBoltCutterPanels.Count; i++)
        {
            if (mBoltCutterPanels[i].OnStage || !onlyOnStage) elements.Add(mBoltCutterPanels[i]);
        }

        for (int i = 0; i < mHackPanels.Count; i++)
        {
            if (mHackPanels[i].OnStage || !onlyOnStage) elements.Add(mHackPanels[i]);
        }

        if (mCarousel.OnStage || !onlyOnStage) elements.Add(mCarousel);

        if (mPlayerOneInventory.OnStage || !onlyOnStage) elements.Add(mPlayerOneInventory);

        if (mPlayerOneParty.OnStage || !onlyOnStage) elements.Add(mPlayerOneParty);

        if (mPlayerOneCrafting.OnStage || !onlyOnStage) elements.Add(mPlayerOneCrafting);

        if (mPlayerOneDungeonMap.OnStage || !onlyOnStage) elements.Add(mPlayerOneDungeonMap);

        if (mPlayerOneQuest.OnStage || !onlyOnStage) elements.Add(mPlayerOneQuest);

        if (mPanelCipherMinigame.OnStage || !onlyOnStage) elements.Add(mPanelCipherMinigame);

        if (mPanelBoss.OnStage || !onlyOnStage) elements.Add(mPanelBoss);

        if (mPanelTimer.OnStage || !onlyOnStage) elements.Add(mPanelTimer);

        if (mSplitScreenDivider.OnStage || !onlyOnStage) elements.Add(mSplitScreenDivider);

        if (mSubtitlePanel.OnStage || !onlyOnStage) elements.Add(mSubtitlePanel);

        if (mActiveQuestStatusNode.OnStage || !onlyOnStage) elements.Add(mActiveQuestStatusNode);

        if (mSecondaryQuestStatusNode.OnStage || !onlyOnStage) elements.Add(mSecondaryQuestStatusNode);
    }

    public void DoPauseGameUI()
    {
    }

    public void DoResumeGameUI()
    {
    }

    /// <summary>
    /// Tints every HUD node gray when darken is true and white when it is false, except
    /// nodeToIgnore. Off-stage nodes are included so that they carry the right tint when shown.
    /// Restoring sets white rather than any earlier color.
    /// </summary>
    public void HackDarkenUI(bool darken, FNode nodeToIgnore)
    {
        // Get a list of elements we can set darkened and the element we shouldn't darken.
        List<FNode> elements = new List<FNode>();
        // Passing false collects every node, whether or not it is on stage.
        GetDarkenableUIElements(false, elements);

        // Remove non-interactable stuff
        elements.Remove(mSplitScreenDivider);

        // Darken or restore all the elements.
        for (int i = 0; i < elements.Count; i++)
        {
            // Ignore the node provided.
            if (elements[i] != nodeToIgnore)
            {
                if (darken)
                {
                    elements[i].Color = Color.gray;
                }
                else
                {
                    elements[i].Color = Color.white;
                }
            }
        }

        // Blocks are ended on all control units whether the call darkens or restores.
        if (FApp.World != null)
        {
            FApp.World.EndBlockOnAllControlUnits();
        }
    }
    
    public bool IsTextEntryOn()
    {
        return false;
    }
    #endregion

    #region Public Control
    /// <summary>
    /// Adds the world collider to the HUD container, or removes it, depending on enable. Each
    /// branch checks OnStage first, so repeated calls with the same value do nothing. A missing
    /// collider makes the call a no-op.
    /// </summary>
    public void EnableWorldCollider(bool enable)
    {
        if (mWorldCollider == null) return;

        if (enable)
        {
            if (!mWorldCollider.OnStage)
            {
                // World collider is disabled on startup, so just reparent without animations
                mWorldCollider.SetParent(mHUDContainer);
                // Moving it to the bottom of the container's order keeps the collider below the
                // HUD nodes that were added before it.
                mWorldCollider.MoveToBottom();
            }
        }
        else
        {
            if (mWorldCollider.OnStage)
            {
                // World collider is disabled on startup, so just unparent it without animations playing
                mWorldCollider.Unparent();
            }
        }
    }

    /// <summary>
    /// Stores the input flag and keeps the collider in step with it. When input is being disabled,
    /// an empty touch is passed to HandleWorldCancel so the world sees a cancel for any interaction
    /// in progress.
    /// </summary>
    public void EnableWorldInput(bool enable)
    {
        mWorldInputEnabled = enable;
        EnableWorldCollider(mWorldInputEnabled);

        if (!mWorldInputEnabled)
        {
            HandleWorldCancel(null, FTouch.CreateHackEmptyTouch());
        }
    }

    public void ToggleMenuButton()
    {
        // Hacky, but it works for now.
        DoHandleMenuButton();
    }

    /// <summary>
    /// Moves to the next panel value. Reaching PanelOrder.Max wraps to DungeonMap, so stepping
    /// forward from the last panel returns to the map.
    /// </summary>
    public void NextPanel()
    {
        // Adjust the panel.
        PanelOrder newPanel = CurrentPanel + 1;
        if (newPanel == PanelOrder.Max)
        {
            newPanel = PanelOrder.DungeonMap;
        }

        // Update the visibility of the panels.
        UpdatePanels(CurrentPanel, newPanel);
    }

    /// <summary>
    /// Moves to the previous panel value. Reaching PanelOrder.Null wraps to Crafting, which mirrors
    /// the wrap in NextPanel.
    /// </summary>
    public void PreviousPanel()
    {
        // Adjust the panel.
        PanelOrder newPanel = CurrentPanel - 1;
        if (newPanel == PanelOrder.Null)
        {
            newPanel = PanelOrder.Crafting;
        }

        // Update the visibility of the panels.
        UpdatePanels(CurrentPanel, newPanel);
    }

    /// <summary>
    /// Unparents the panel for previousPanel and then asks the Show method for nextPanel to open
    /// its panel for human player A. Passing the same panel twice returns early, so a panel is
    /// never closed and reopened in one call. Values that match no case are ignored in either
    /// switch.
    /// </summary>
    public void UpdatePanels(PanelOrder previousPanel, PanelOrder nextPanel, bool directOpen = false)
    {
        if (previousPanel == nextPanel) return;


        // Hide the previous panel.
        switch (previousPanel)
        {
            case PanelOrder.DungeonMap:
                {
                    mPlayerOneDungeonMap.Unparent();
                    break;
                }
            case PanelOrder.Quests:
                {
                    mPlayerOneQuest.Unparent();
                    break;
                }
            case PanelOrder.Inventory:
                {
                    mPlayerOneInventory.Unparent();
                    break;
                }
            case PanelOrder.Party:
                {
                    mPlayerOneParty.Unparent();
                    break;
                }
            case PanelOrder.Crafting:
                {
                    mPlayerOneCrafting.Unparent();
                    break;
                }
        }

        switch (nextPanel)
        {
            case PanelOrder.DungeonMap:
                {
                    ShowDungeonMap(FInputManager.RewiredPlayerForHumanPlayerA, directOpen);
                    break;
                }
            case PanelOrder.Quests:
                {
                    ShowQuests(FInputManager.RewiredPlayerForHumanPlayerA, directOpen);
                    break;
                }
            case PanelOrder.Inventory:
                {
                    ShowInventory(FInputManager.RewiredPlayerForHumanPlayerA, directOpen);
                    break;
                }
            case PanelOrder.Party:
                {
                    ShowParty(FInputManager.RewiredPlayerForHumanPlayerA, directOpen);
                    break;
                }
            case PanelOrder.Crafting:
                {
                    // This Show method takes an extra argument, passed as false here; the other
                    // Show methods have no such parameter.
                    ShowCrafting(FInputManager.RewiredPlayerForHumanPlayerA, false, directOpen);
                    break;
                }
        }
    }

    /// <summary>
    /// Makes panel the current one. It rejects values at or beyond the Null and Max bounds and the
    /// panel that is already current. It unparents any other panel still on stage, so at most one
    /// of the five player-one panels stays parented after the call. The sound is "UIPage.Open" for
    /// a direct open and "UIPage.TabSwitch" for a tab change.
    /// </summary>
    protected void SetCurrentPanel(PanelOrder panel, bool directOpen, bool playSound = true)
    {
        // Not a valid panel.
        if (panel <= PanelOrder.Null) return;
        if (panel >= PanelOrder.Max) return;

        // Exit if it's the same.
        if (panel == CurrentPanel) return;
        
        if (panel != PanelOrder.DungeonMap)
        {
            if (mPlayerOneDungeonMap.OnStage)
            {
                mPlayerOneDungeonMap.Unparent();
            }
        }
        if (panel != PanelOrder.Quests)
        {
            if (mPlayerOneQuest.OnStage)
            {
                mPlayerOneQuest.Unparent();
            }
        }
        if (panel != PanelOrder.Inventory)
        {
            if (mPlayerOneInventory.OnStage)
            {
                mPlayerOneInventory.Unparent();
            }
        }
        if (panel != PanelOrder.Party)
        {
            if (mPlayerOneParty.OnStage)
            {
                mPlayerOneParty.Unparent();
            }
        }
        if (panel != PanelOrder.Crafting)
        {
            if (mPlayerOneCrafting.OnStage)
            {
                mPlayerOneCrafting.Unparent();
            }
        }

        if (playSound)
        {
            if (directOpen)
            {
                FApp.SoundManager.PlaySoundSet("UIPage.Open");
            }
            else
            {
                FApp.SoundManager.PlaySoundSet("UIPage.TabSwitch");
            }
        }
        
        // CurrentPanel is set before the carousel refresh so the refreshed buttons reflect the new
        // panel.
        CurrentPanel = panel;
        mCarousel.RefreshButtons();
    }

    /// <summary>
    /// Toggles the dungeon map for the unit that rewiredPlayer controls: closes it if it is on
    /// stage, otherwise lays it out, makes it current and parents it. Each guard returns silently,
    /// so a null player, no world, cinematic mode or no control unit all leave the map unchanged.
    /// </summary>
    public void ShowDungeonMap(Player rewiredPlayer, bool directOpen)
    {
        // Invalid input.
        if (rewiredPlayer == null) return;

        // Can't show the panel yet.
        FWorld world = FApp.World;
        if (world == null) return;

        // Can't open the panel in cinematics.
        if (FApp.CinematicManager != null)
        {
            if (FApp.CinematicManager.InCinematicMode) return;
        }

        // Try to open the panel.
        FUnit controlUnit = world.GetControlUnitByRewiredPlayer(rewiredPlayer);
        if (controlUnit == null) return;

        // Only units whose PlayerID is 1 or 3 may open this panel; every other ID returns without
        // effect.
        if (controlUnit.PlayerID != 1 && controlUnit.PlayerID != 3)
        {
            return;
        }
        
        if (mPlayerOneDungeonMap.OnStage)
        {
            mPlayerOneDungeonMap.Close();
        }
        else
        {
            // Blocks on all control units are ended before the panel opens.
            FApp.World.EndBlockOnAllControlUnits();

            // Position.
            mPlayerOneDungeonMap.Layout();

            // Show the panel
            SetCurrentPanel(PanelOrder.DungeonMap, directOpen, true);

            // Show the actual panel.
            mPlayerOneDungeonMap.SetParent(mHUDContainer);
        }
    }
    
    /// <summary>
    /// Toggles the quest panel with the same guards and steps as ShowDungeonMap, including the rule
    /// that only PlayerID 1 or 3 may open it.
    /// </summary>
    public void ShowQuests(Player rewiredPlayer, bool directOpen)
    {
        // Invalid input.
        if (rewiredPlayer == null) return;

        // Can't show the panel yet.
        FWorld world = FApp.World;
        if (world == null) return;

        // Can't open the panel in cinematics.
        if (FApp.CinematicManager != null)
        {
            if (FApp.CinematicManager.InCinematicMode)
            {
                return;
            }
        }

        // Try to open the panel.
        FUnit controlUnit = world.GetControlUnitByRewiredPlayer(rewiredPlayer);
        if (controlUnit == null) return;

        if (controlUnit.PlayerID != 1 && controlUnit.PlayerID != 3)
        {
            return;
        }

        if (mPlayerOneQuest.OnStage)
        {
            mPlayerOneQuest.Close();
        }
        else
        {
            FApp.World.EndBlockOnAllControlUnits();

            // Position.
            mPlayerOneQuest.Layout();

            // Show the panel
            SetCurrentPanel(PanelOrder.Quests, directOpen, true);

            // Show the actual panel.
            mPlayerOneQuest.SetParent(mHUDContainer);
        }
    }

    /// <summary>
    /// Swaps the solo and coop control units. It needs a world, both players, both control units,
    /// and both units alive and well; otherwise it returns without a swap. After the swap it keeps
    /// the tap command and the player panels pointing at the new solo unit.
    /// </summary>
    protected void HandleCharacterSwap()
    {
        if (FApp.World == null)
        {
            return;
        }

        FPlayer soloPlayer = FApp.World.GetPlayer(FApp.World.SoloPlayerID);
        FPlayer coopPlayer = FApp.World.GetPlayer(FApp.World.CoopPlayerID);

        if (soloPlayer == null || coopPlayer == null)
        {
            return;
        }

        FUnit soloControlUnit = soloPlayer.ControlUnit;
        FUnit coopControlUnit = coopPlayer.ControlUnit;

        if (soloControlUnit == null || coopControlUnit == null)
        {
            return;
        }

        // Can't swap if there's nobody alive.
        if (!soloControlUnit.IsAliveAndWell || !coopControlUnit.IsAliveAndWell)
        {
            return;
        }

        // Flush the last tap.
        RemoveTapIndicator();

        Vector3 currentPosition = soloControlUnit.SimPosition;
        // The effect plays at the solo unit's position as it was before the swap.
        StartCharSwapEffect(currentPosition);

        // The switch sound plays only once the world is loaded; the swap itself happens either
        // way.
        if (FApp.World.IsLoaded)
        {
            soloControlUnit.PlaySoundSet("UIBuddySwitch");
        }

        // Handle quip conversations.
        if (mSoloQuip != null)
        {
            // An on-stage quip is given the coop unit in all three arguments, since the coop unit
            // becomes the solo unit after the swap. A quip that is off stage is dropped instead.
            if (mSoloQuip.OnStage)
            {
                mSoloQuip.SwapLayout(coopControlUnit, coopControlUnit, coopControlUnit);
            }
            else
            {
                mSoloQuip = null;
            }
        }

        // Do the swap.
        preventTapIndicatorThisFrame = true;
        FApp.World.SwapControlUnits();

        // A value of -1 means no tap command is active. Otherwise the command is moved to the new
        // solo unit's ID and camera, so it follows the swap.
        if (mTapCommandUnitID != -1)
        {
            if (FApp.World != null && FApp.World.SoloUnit != null && FApp.World.SoloCamera != null)
            {
                mTapCommandUnitID = FApp.World.SoloUnit.ID;
                mTapCamera = FApp.World.SoloCamera.Camera;
            }
        }

        SyncPlayerPanels();
    }

    /// <summary>
    /// Key-event entry point for human player A. It returns false without trying a switch when
    /// CharactersCanSwitch rejects that player's rewired ID.
    /// </summary>
    protected bool HandleCharacterSwitch(FKeyEvent e, int characterIndex)
    {
        int rewiredId = FInputManager.GetPlayerIDFromRewiredPlayer(FInputManager.RewiredPlayerForHumanPlayerA);

        if (!CharactersCanSwitch(rewiredId))
        {
            return false;
        }

        return HandleCharacterSwitch(FInputManager.RewiredPlayerForHumanPlayerA, characterIndex);
    }

    /// <summary>
    /// Switches player A's unit to the character at characterIndex. It returns true only when the
    /// core overload reports Success.
    /// </summary>
    protected bool HandleCharacterSwitch(Player rewiredPlayer, int characterIndex)
    {
        if (rewiredPlayer == null)
        {
            return false;
        }

        if (FApp.World == null)
        {
            return false;
        }

        FUnit controlUnit = FApp.World.GetControlUnitByRewiredPlayer(rewiredPlayer);

        // The named argument lets characterIndex be passed while the exclude list is left null.
        return HandleCharacterSwitch(controlUnit, CharacterSwitchMode.SpecificIndex, null, characterIndex: characterIndex) == CharacterSwitchReturnCodes.Success;
    }

    /// <summary>
    /// Maps next to CharacterSwitchMode.Next and false to Previous, then reports whether the core
    /// switch succeeded.
    /// </summary>
    protected bool HandleCharacterSwitch(Player rewiredPlayer, bool next = true)
    {
        if (rewiredPlayer == null)
        {
            return false;
        }

        if (FApp.World == null)
        {
            return false;
        }

        FUnit controlUnit = FApp.World.GetControlUnitByRewiredPlayer(rewiredPlayer);

        // Hacky translation from old code.
        CharacterSwitchMode switchMode = CharacterSwitchMode.Previous;
        if (next)
        {
            switchMode = CharacterSwitchMode.Next;
        }

        return HandleCharacterSwitch(controlUnit, switchMode, null) == CharacterSwitchReturnCodes.Success;
    }

    /// <summary>
    /// Same mapping from bool to mode as above, but it takes a unit directly and returns the full
    /// result code instead of a bool.
    /// </summary>
    public CharacterSwitchReturnCodes HandleCharacterSwitch(FUnit controlUnit, bool next = true, List<string> excludeList = null)
    {
        if (FApp.World == null)
        {
            return CharacterSwitchReturnCodes.Fail_General;
        }

        // Hacky translation from old code.
        CharacterSwitchMode switchMode = CharacterSwitchMode.Previous;
        if (next)
        {
            switchMode = CharacterSwitchMode.Next;
        }

        return HandleCharacterSwitch(controlUnit, switchMode, excludeList);
    }

    /// <param name="extraExcludeList">Exclude additional unit types from the switch, such as if two players shouldn't switch to the same unit type.</param>
    public CharacterSwitchReturnCodes HandleCharacterSwitch(FUnit controlUnit, CharacterSwitchMode characterSwitchMode, List<string> extraExcludeList = null, int characterIndex = -1)
    {
        // The checks run in order, so the first one that fails sets the code. No world gives
        // Fail_General, and locked switching gives Fail_SwitchingLocked before the unit is
        // checked.
        if (FApp.World == null)
        {
            return CharacterSwitchReturnCodes.Fail_General;
        }

        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null || playerMeta.IsCharacterSwitchingLocked())
        {
            return CharacterSwitchReturnCodes.Fail_SwitchingLocked;
        }

        if (controlUnit == null)
        {
            return CharacterSwitchReturnCodes.Fail_General;
        }

        FPlayer user = controlUnit.Player;
        if (user == null)
        {
            return CharacterSwitchReturnCodes.Fail_General;
        }

        // SpecificIndex with the default index of -1 fails with Fail_IndexNotSet before any tap
        // state is changed.
        if (characterSwitchMode == CharacterSwitchMode.SpecificIndex && characterIndex == -1)
        {
            return CharacterSwitchReturnCodes.Fail_IndexNotSet;
        }

        // Flush the last tap and lock it out until the next frame.
        RemoveTapIndicator();
        preventTapIndicatorThisFrame = true;

        // The pooled list is returned in the finally block, so it goes back to the pool on every
        // return path inside the try.
        List<string> excludeList = FListPool<string>.Get();

        try
        {
            // Exclude characters controlled by other players.
            for (int i = 0; i < FApp.World.PotentialControlPlayers.Count; i++)
            {
                FPlayer player = FApp.World.PotentialControlPlayers[i];
                if (player == user) continue;
                if (player.ControlUnit == null) continue;

                excludeList.Add(player.ControlUnit.ProtoUnitName);
            }

            // Include any additional unit types in the exclusion list.
            if (extraExcludeList != null)
            {
                foreach (var extraExcludedCharacter in extraExcludeList)
                {
                    // Duplicates are skipped. For example, extras ["X", "Y"] added to ["X"] give
                    // ["X", "Y"].
                    if (!excludeList.Contains(extraExcludedCharacter))
                    {
                        excludeList.Add(extraExcludedCharacter);
                    }
                }
            }

            string nextHeroicName = "";
            switch (characterSwitchMode)
            {
                case CharacterSwitchMode.Next:
                // Any mode not handled below falls into Next.
                default:
                    {
                        nextHeroicName = FApp.World.GetNextUnlockedCharacter(controlUnit.ProtoUnitName, true, excludeList);
                        break;
                    }
                case CharacterSwitchMode.Previous:
                {
                    nextHeroicName = FApp.World.GetNextUnlockedCharacter(controlUnit.ProtoUnitName, false, excludeList);
                    break;
                }
                case CharacterSwitchMode.SpecificIndex:
                    {
                        nextHeroicName = FApp.World.GetCharacterByIndex(controlUnit.ProtoUnitName, characterIndex, excludeList);
                        break;
                    }
            }

            // A null or empty name from the lookup means every candidate was excluded or locked,
            // which gives Fail_NothingToSwitchTo.
            if (string.IsNullOrEmpty(nextHeroicName))
            {
                return CharacterSwitchReturnCodes.Fail_NothingToSwitchTo;
            }

            // Do the swap.
            if (controlUnit.ProtoUnitName != nextHeroicName)
            {
                FApp.World.SetControlUnit(user.ID, nextHeroicName);
                return CharacterSwitchReturnCodes.Success;
            }

            return CharacterSwitchReturnCodes.Fail_General;
        }
        finally
        {
            FListPool<string>.Release(excludeList);
        }
    }

    /// <summary>
    /// Picks a character for abilityTag and switches the unit that rewiredPlayer controls to it. No
    /// switch happens when switching is locked or the player is in New Game Plus. Every failed
    /// guard returns silently.
    /// </summary>
    public void HandleCharacterAutoSwitch(Player rewiredPlayer, int abilityTag)
    {
        // Invalid input.
        if (rewiredPlayer == null)
        {
            return;
        }

        // Can't if solo unit isn't valid.
        FWorld world = FApp.World;
        if (world == null)
        {
            return;
        }

        // Exit early if we can't switch characters.
        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null || playerMeta.IsCharacterSwitchingLocked())
        {
            return;
        }

        // Exit early if the player is in NG+. Don't want to bug folks into curling up in a ball.
        if (playerMeta.IsNewGamePlus)
        {
            return;
        }

        // Solo unit.
        FUnit controlUnit = world.GetControlUnitByRewiredPlayer(rewiredPlayer);
        if (controlUnit == null)
        {
            return;
        }

        FPlayer user = controlUnit.Player;
        if (user == null)
        {
            return;
        }

        List<string> excludedCharacters = FListPool<string>.Get();

        try
        {
            // Exclude characters controlled by the other player.
            FUnit otherControlUnit = null;
            for (int i = 0; i < FApp.World.PotentialControlPlayers.Count; i++)
            {
                FPlayer player = FApp.World.PotentialControlPlayers[i];
                if (player == user) continue;
                if (player.ControlUnit == null) continue;

                // A buddy held by another player is remembered rather than excluded, so it stays a
                // candidate; if several players hold buddies, the last one found is remembered.
                // Non-buddy units of other players are excluded.
                if (player.ControlUnit.IsBuddy())
                {
                    otherControlUnit = player.ControlUnit;
                }
                else
                {
                    excludedCharacters.Add(player.ControlUnit.ProtoUnitName);
                }
            }

            string nextPickedCharacterName = FApp.World.GetAutoUnlockedCharacter(controlUnit.ProtoUnitName, abilityTag, excludedCharacters);

            // Exit if we don't have a unit to swap to.
            if (string.IsNullOrEmpty(nextPickedCharacterName))
            {
                return;
            }

            // Exit if we would swap to the same unit we're already controlling.
            if (controlUnit.ProtoUnitName == nextPickedCharacterName)
            {
                return;
            }

            // If we're swapping to the buddy that's already with the player, break the bond.
            if (otherControlUnit != null && otherControlUnit.ProtoUnitName == nextPickedCharacterName)
            {
                // The effect marks the buddy's position, and the 0.75f is passed through as
                // StartCharSwapEffect's second argument.
                StartCharSwapEffect(otherControlUnit.SimPosition, 0.75f);
                FApp.World.SetControlUnit(otherControlUnit.PlayerID, user.ControlUnit.ProtoUnitName);
            }

            // Do the swap.
            FApp.World.SetControlUnit(user.ID, nextPickedCharacterName);
        }
        finally
        {
            FListPool<string>.Release(excludedCharacters);
        }
    }

    /// <summary>
    /// Switches to the first recall character the player controller offers and stores it as the
    /// recall choice. It returns true only when a switch was made.
    /// </summary>
    public bool HandleCharacterRecall(Player rewiredPlayer)
    {
        // Invalid input.
        if (rewiredPlayer == null)
        {
            return false;
        }

        FWorld world = FApp.World;
        if (world == null)
        {
            return false;
        }

        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null || playerMeta.IsCharacterSwitchingLocked())
        {
            return false;
        }

        FUnit controlUnit = world.GetControlUnitByRewiredPlayer(rewiredPlayer);
        if (controlUnit == null)
        {
            return false;
        }

        FPlayer user = controlUnit.Player;
        if (user == null)
        {
            return false;
        }

        FWorldPlayerController playerController = user.PlayerController;
        if (playerController == null)
        {
            return false;
        }

        List<string> excludeList = FListPool<string>.Get();

        try
        {
            for (int i = 0; i < world.PotentialControlPlayers.Count; i++)
            {
                FPlayer player = world.PotentialControlPlayers[i];
                if (player == user) continue;
                if (player.ControlUnit == null) continue;

                excludeList.Add(player.ControlUnit.ProtoUnitName);
            }

            // The player's own current character is excluded too, so recall always moves to a
            // different character.
            excludeList.Add(controlUnit.ProtoUnitName);

            string firstAvailableRecallCharacter = playerController.GetFirstAvailableRecallCharacter(excludeList);

            if (!string.IsNullOrEmpty(firstAvailableRecallCharacter))
            {
                FApp.World.SetControlUnit(user.ID, firstAvailableRecallCharacter);
                // The recall choice is stored after SetControlUnit, so it is recorded only for a
                // switch that was made.
                playerController.StoreRecallCharacter(firstAvailableRecallCharacter);
                return true;
            }

            return false;
        }
        finally
        {
            FListPool<string>.Release(excludeList);
        }
    }

    /// <summary>
    /// Triggers the coop unit's special ability toward targetUnit and targetDirection. It returns
    /// false when coop cameras are active or the coop unit is missing, not alive and well, or has
    /// no inventory.
    /// </summary>
    protected bool HandleBuddySpecial(FUnit targetUnit, Vector3 targetDirection)
    {
        if (FApp.World == null)
        {
            return false;
        }

        if (FApp.World.CoopCamerasActive)
        {
            return false;
        }

        FUnit coopUnit = FApp.World.CoopUnit;
        if (coopUnit == null || !coopUnit.IsAliveAndWell || coopUnit.Inventory == null)
        {
            return false;
        }

        // The button sound plays before the ability call, so it plays even when DoSpecialAbility
        // returns false.
        FApp.SoundManager.PlaySoundSet("UIButton");
        return coopUnit.DoSpecialAbility(-1, targetUnit, targetDirection, true);
    }
    #endregion
}
