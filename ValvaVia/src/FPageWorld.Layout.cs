/*
 * Lays out and runs the world page's HUD: it docks every HUD node against screen-size and
 * safe-zone offsets, and re-arranges the menu, money and timer nodes when the input mode changes.
 * LayoutPage records which nodes were on stage before docking and detaches the rest afterwards, so
 * a re-layout keeps what was visible. HandleAddedToStage and HandleRemovedFromStage subscribe and
 * unsubscribe the same quest, inventory, input and resize handlers in pairs. EnterCinematicMode
 * and ExitCinematicMode queue timed action sequences on the transit screen, the letterbox bars and
 * the HUD container. The enter path hides the HUD and the exit path shows it again.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public partial class FPageWorld : FUIPage
{
    /// <summary>
    /// Records each tracked node's OnStage state before any docking happens. It then docks
    /// everything and finally unparents each node that was off stage, or every node on the first
    /// pass, so a re-layout restores visibility as it was.
    /// </summary>
    public override void LayoutPage()
    {
        base.LayoutPage();

        bool wasOnMenu = mMenuNode.OnStage;
        bool wasOnConversation = mConversationPanel.OnStage;
        // These lists are indexed in parallel with the panel lists. Entry i is read back for panel
        // i in the unparent loops below, so the panel counts must not change during this method.
        List<bool> wasOnBoltCutters = new List<bool>();
        for(int i = 0; i < mBoltCutterPanels.Count; ++i)
        {
            wasOnBoltCutters.Add(mBoltCutterPanels[i].OnStage);
        }
        List<bool> wasOnHacks = new List<bool>();
        for (int i = 0; i < mHackPanels.Count; ++i)
        {
            wasOnHacks.Add(mHackPanels[i].OnStage);
        }
        bool wasOnSubtitle = mSubtitlePanel.OnStage;
        
        bool wasOnDivider = mSplitScreenDivider.OnStage;
        bool wasOnCarousel = mCarousel.OnStage;
        bool wasOnPlayerOneInventory = mPlayerOneInventory.OnStage;
        bool wasOnPlayerOneParty = mPlayerOneParty.OnStage;
        bool wasOnPlayerOneCrafting = mPlayerOneCrafting.OnStage;
        List<bool> wasOnPlayerPanels = new List<bool>();
        for(int i = 0; i < mPlayerPanels.Count; ++i)
        {
            wasOnPlayerPanels.Add(mPlayerPanels[i].OnStage);
        }
        bool wasOnPlayerDungeonMap = mPlayerOneDungeonMap.OnStage;
        bool wasOnPlayerOneQuest = mPlayerOneQuest.OnStage;
        bool wasOnCipherMinigame = mPanelCipherMinigame.OnStage;
        bool wasOnBoss = mPanelBoss.OnStage;
		bool wasOnTimer = mPanelTimer.OnStage;
        bool wasOnMoney = mMoneyNode.OnStage;
		bool wasOnNGPlusTimer = mNGPlusTimerNode.OnStage;
		bool wasOnMobileButto = mMobileButtonNode.OnStage;
		
        mHUDContainer.ExpandToFill(this, 0.0f, 0.0f);
        mWorldCollider.ExpandToFill(mHUDContainer, 0.0f, 0.0f);
        
        // mMargin changes here only when OnIPhoneX is true; otherwise it keeps its current value.
        // Both safe-zone offsets start from it.
        if (FApp.OnIPhoneX())
        {
            mMargin = 32.0f;
        }
        
        //		(mXSafeZone, mYSafeZone) measure offset from corner of screen to go into the "safe zone"
		mXSafeZone = mMargin;
        mYSafeZone = mMargin;
		
		//		(mExtraLeftX, mExtraRightX) measure width of extra "safe zone" space, outside of it which 
		//		anything important should be docked 
		mExtraLeftX = 0f;
        mExtraRightX = 0f;

		// Workaround for Unity's poor support for new resolutions right now
        if (FApp.OnIPhoneX())
        {
            // Example with OnIPhoneX true and the notch on the left: mMargin 32, mXSafeZone 32,
            // mYSafeZone 52, mExtraLeftX 20 and mExtraRightX 0. With the notch on the right, the
            // 20 goes to mExtraRightX instead.
            mYSafeZone += 20.0f;
			float XWidthOfNotchSafeZone = 20f;
            if (FApp.GetIPhoneXNotchOnLeft())
            {
                mExtraLeftX += XWidthOfNotchSafeZone;
            }
            else
            {
                mExtraRightX += XWidthOfNotchSafeZone;
            }
        }
		
		//========================================================================================================
		
		// HUD Docking
		
		mMenuNode.DockInside(mHUDContainer, FNode.InnerDock.TopLeft, cMenuNodeSize, mMargin + mXSafeZone, -mMargin - mYSafeZone);
        // The menu node above is inset by mMargin + mXSafeZone, so the margin counts twice: with a
        // margin of 32 it sits 64 in and 84 down on OnIPhoneX. The button fills the node's left
        // side, and the map button sits 8 units outside it.
        mMenuButton.DockInside(mMenuNode, FNode.InnerDock.Left, cMenuButtonSize, 0.0f, 0.0f);
        mMapButton.DockOutside(mMenuButton, FNode.OuterDock.Left, cMenuButtonSize, 8.0f, 0.0f);

        Vector2 MapButtonGlyphSize = new Vector2(64, 36);
        mMapButtonGlyphLabel.DockInside(mMapButton, FNode.InnerDock.BottomLeft, MapButtonGlyphSize, 11, 7);
		
        // The money node starts at the same corner offset as the menu node. SyncInputMode re-docks
        // it either beside the menu node or in the corner, depending on the input mode.
        mMoneyNode.DockInside(mHUDContainer, FNode.InnerDock.TopLeft, cMoneyNodeSize, mMargin + mXSafeZone, -mMargin - mYSafeZone);
        mMoneyLabel.DockInside(mMoneyNode, FNode.InnerDock.Left, cMoneyNodeSize, 0.0f, 0.0f);
		
		// This starting position is replaced by SyncInputMode, which re-docks the timer node
		// against the money node with its own offset.
		mNGPlusTimerNode.DockOutside(mMoneyNode, FNode.OuterDock.Right, cNGPlusTimerNodeSize, mMargin + mXSafeZone + cMoneyNodeSize.x, 0.0f);
		mNGPlusTimerLabel.DockInside(mNGPlusTimerNode, FNode.InnerDock.Left, cNGPlusTimerNodeSize, 0.0f, 0.0f);

        // Every player panel is laid out at 900x128 before docking, so Size is current when it is
        // read below. Indexes 0, 1 and 2 are used directly, so at least three panels must exist.
        Vector2 playerPanelSize = new Vector2(900.0f, 128.0f);
        for(int i = 0; i < mPlayerPanels.Count; ++i)
        {
            mPlayerPanels[i].Layout(playerPanelSize);
        }
        mPlayerPanels[0].DockInside(mHUDContainer, FNode.InnerDock.BottomLeft, playerPanelSize, mXSafeZone + mExtraLeftX, mYSafeZone);
		
        // Right-docked panels take a negative X, and the notch width is subtracted from that
        // negative value.
        mPlayerPanels[1].DockInside(mHUDContainer, FNode.InnerDock.BottomRight, playerPanelSize, -mXSafeZone - mExtraRightX, mYSafeZone);
		
		// Panel 2 stacks above panel 1 on the right: its y offset is mYSafeZone + 16 + 128, so 196
		// when mYSafeZone is 52.
		mPlayerPanels[2].DockInside(mHUDContainer, FNode.InnerDock.BottomRight, playerPanelSize, -mXSafeZone - mExtraRightX, mYSafeZone + 16.0f + playerPanelSize.y);

		// Ability buttons are raised above the bottom player panels by the panel height plus 8.
		// With mYSafeZone 52 and a panel Size.y of 128, that gives 52 + 128 + 8 = 188.
		mPlayerAbilityButton.DockInside(mMobileButtonNode, FNode.InnerDock.BottomLeft, cMenuButtonSize, mXSafeZone + mExtraLeftX + 4.0f, mYSafeZone + mPlayerPanels[0].Size.y + 8.0f);
        mBlockButton .DockOutside(mPlayerAbilityButton, FNode.OuterDock.Left, cMenuButtonSize, 8.0f, 0.0f);
        mBuddyAbilityButton.DockInside(mMobileButtonNode, FNode.InnerDock.BottomRight, cMenuButtonSize, -mXSafeZone - mExtraRightX - 4.0f, mYSafeZone + mPlayerPanels[1].Size.y + 8.0f);
		// The buddy state button is stacked against the outer top edge of the buddy ability
		// button.
		mBuddyStateButton.DockOutside(mBuddyAbilityButton, FNode.OuterDock.Top, cMenuButtonSize, -8.0f, 0.0f);
		
		//========================================================================================================
		
		// Full screen
		
		mSplitScreenDivider.DockInside(mHUDContainer, FNode.InnerDock.Center, 4.0f, Futile.Screen.Height);
		// Each camera clip is half the screen width minus 2, so both together with the centred
		// 4-wide divider span the full width: (HalfWidth - 2) * 2 + 4 = Width.
		CoopPlayer1CameraClip.DockInside(mHUDContainer, FNode.InnerDock.Left, new Vector2(Futile.Screen.HalfWidth - 2.0f, Futile.Screen.Height), Vector2.zero);
        CoopPlayer2CameraClip.DockInside(mHUDContainer, FNode.InnerDock.Right, new Vector2(Futile.Screen.HalfWidth - 2.0f, Futile.Screen.Height), Vector2.zero);

		mFullScreenSkipFade.DockInside(this, FNode.InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);
		mConversationPanel.DockInside(mHUDContainer, FNode.InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);
		foreach(FPanelBoltCutter panel in mBoltCutterPanels)
        {
            // Bolt-cutter and hacking panels keep their own size and centre offset, unlike the
            // full-screen interactable panels below.
            panel.DockInside(mHUDContainer, FNode.InnerDock.Center, panel.Size, panel.CenterOffset);
        }
		foreach(FPanelMinigameHacking panel in mHackPanels)
        {
            panel.DockInside(mHUDContainer, FNode.InnerDock.Center, panel.Size, panel.CenterOffset);
        }
		foreach(FPanelInteractable panel in mInteractablePanels)
        {
            panel.DockInside(mHUDContainer, FNode.InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);
        }
		mSubtitlePanel.DockInside(mHUDContainer, FNode.InnerDock.Center, Futile.Screen.Size.x, Futile.Screen.Size.y, 0.0f, 0.0f);

        // The world title is docked on every layout but is unparented again at the end of this
        // method.
        mWorldTitle.DockInside(mHUDContainer, FNode.InnerDock.Top, Futile.Screen.Size.x * 0.9f, 96.0f, 0.0f, -16.0f);
		
		mCarousel.DockInside(mHUDContainer, FNode.InnerDock.Top, Futile.Screen.Size, 0.0f, 0.0f);
		mPlayerOneInventory.DockInside(mHUDContainer, FNode.InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);
		mPlayerOneParty.DockInside(mHUDContainer, FNode.InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);
		mPlayerOneCrafting.DockInside(mHUDContainer, FNode.InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);
		mPlayerOneDungeonMap.DockInside(mHUDContainer, FNode.InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);
		mPlayerOneQuest.DockInside(mHUDContainer, FNode.InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);
		mPanelCipherMinigame.DockInside(mHUDContainer, FNode.InnerDock.Center, FPanelCipherMinigame.cPanelSize, 0.0f, 0.0f);

        // The boss and timer panels are laid out before docking so their Size is valid. Both dock
        // at the top with the same offset, so they share one spot.
        Vector2 bossPanelSize = new Vector2(512.0f, 144.0f);
        mPanelBoss.Layout(bossPanelSize);
        mPanelBoss.DockInside(mHUDContainer, FNode.InnerDock.Top, mPanelBoss.Size, 0.0f, -mYSafeZone);

		Vector2 timerPanelSize = new Vector2( 512.0f, 128.0f );
		mPanelTimer.Layout( timerPanelSize );
		mPanelTimer.DockInside( mHUDContainer, FNode.InnerDock.Top, mPanelTimer.Size, 0.0f, -mYSafeZone );
		
		// Cinematics
		
		mTopLetterBox.DockInside(mHUDContainer, FNode.InnerDock.Top, Futile.Screen.Width, Futile.Screen.Height * FApp.CinematicManager.LetterBoxHeightScreenRatio);
		// Both letterbox bars are Screen.Height times the cinematic manager's ratio tall.
		// EnterCinematicMode and ExitCinematicMode slide them by exactly that height.
		mBottomLetterBox.DockInside(mHUDContainer, FNode.InnerDock.Bottom, Futile.Screen.Width, Futile.Screen.Height * FApp.CinematicManager.LetterBoxHeightScreenRatio);

		// virtualWidth is the 16:9 width for the current height. Each pillar is a full-screen rect
		// centred hiddenWidth away, so its inner edge sits at ±virtualWidth/2. At 1280x720 the
		// edges land at ±640, just off screen; at 1440x720 they land at ±640 and cover 80 units on
		// each side.
		float virtualWidth = (Futile.Screen.Height * (16f / 9f));
		float hiddenWidth = (Futile.Screen.Width + virtualWidth) * 0.5f;
		mPillarBoxLeft.DockInside(mHUDContainer, FNode.InnerDock.Center, Futile.Screen.Width, Futile.Screen.Height, -hiddenWidth, 0f);
		mPillarBoxRight.DockInside(mHUDContainer, FNode.InnerDock.Center, Futile.Screen.Width, Futile.Screen.Height, hiddenWidth, 0f);

		mCinematicTransitScreen.DockInside(mHUDContainer, FNode.InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);
		mQuestCompleteNode.DockInside(mHUDContainer, FNode.InnerDock.Center, 800.0f, 400.0f, 0.0f, 0.0f);
		
		// Each quest status node is laid out first so its Size is current. The secondary node
		// docks directly under the active one by the active node's height.
		mActiveQuestStatusNode.Layout();
		mActiveQuestStatusNode.DockInside(mHUDContainer, FNode.InnerDock.TopRight, mActiveQuestStatusNode.Size, -mXSafeZone, -mYSafeZone);

		mSecondaryQuestStatusNode.Layout();
		mSecondaryQuestStatusNode.DockInside(mHUDContainer, FNode.InnerDock.TopRight, mSecondaryQuestStatusNode.Size, -mXSafeZone, -mYSafeZone - mActiveQuestStatusNode.Size.y);

		// Always Unparent() things that aren't on first, as they may have new docking

		if(!wasOnMenu || mFirstInit)
		{
			// On the first layout mFirstInit forces every tracked node off, whatever the snapshot
			// said.
			mMenuNode.Unparent();
		}
		
        if (!wasOnConversation || mFirstInit)
        {
            mConversationPanel.Unparent();
        }

        // This uses the same index into the snapshot list taken before docking.
        for(int i = 0; i < mBoltCutterPanels.Count; ++i)
        {
            if (!wasOnBoltCutters[i] || mFirstInit)
            {
                mBoltCutterPanels[i].Unparent();
            }
        }

        for (int i = 0; i < mHackPanels.Count; ++i)
        {
            if (!wasOnHacks[i] || mFirstInit)
            {
                mHackPanels[i].Unparent();
            }
        }

		if (!wasOnSubtitle || mFirstInit)
		{
			mSubtitlePanel.Unparent();
		}
        
		if (!wasOnDivider || mFirstInit)
		{
			mSplitScreenDivider.Unparent();
		}

		if (!wasOnCarousel || mFirstInit)
		{
			mCarousel.Unparent();
		}

		if (!wasOnPlayerOneInventory || mFirstInit)
		{
			mPlayerOneInventory.Unparent();
		}
		
		if (!wasOnPlayerOneParty || mFirstInit)
		{
			mPlayerOneParty.Unparent();
		}
		
		if (!wasOnPlayerOneCrafting || mFirstInit)
		{
			mPlayerOneCrafting.Unparent();
		}

        for(int i = 0; i < mPlayerPanels.Count; ++i)
        {
            if (!wasOnPlayerPanels[i] || mFirstInit)
            {
                mPlayerPanels[i].Unparent();
            }
        }
        
        if (!wasOnPlayerDungeonMap || mFirstInit)
        {
            mPlayerOneDungeonMap.Unparent();
        }
        
        if (!wasOnPlayerOneQuest || mFirstInit)
        {
            mPlayerOneQuest.Unparent();
        }
		
		if (!wasOnCipherMinigame || mFirstInit)
		{
			mPanelCipherMinigame.Unparent();
		}

		if (!wasOnBoss || mFirstInit)
		{
			// Always kind of hidden by default
			mPanelBoss.Unparent();
        }
		
		if (!wasOnTimer || mFirstInit)
		{
			// Always kind of hidden by default
			mPanelTimer.Unparent();
        }

        if (!wasOnMoney || mFirstInit)
		{
			// Always kind of hidden by default
			mMoneyNode.Unparent();
        }

		if(!wasOnNGPlusTimer || mFirstInit)
		{
			mNGPlusTimerNode.Unparent();
		}
		
		if (!wasOnMobileButto || mFirstInit)
		{
			// Always kind of hidden by default
			mMobileButtonNode.Unparent();
        }

        // After this, later layouts such as resize-driven ones keep the current on-stage state
        // instead of resetting it.
        mFirstInit = false;
        MarkDirtyRecursive();

        // Always hidden by deault
        mWorldTitle.Unparent();
    }
	
	protected void OnPromptArtChanged()
	{
	}
	
	protected bool CheckPaused(bool gamepad)
	{
		return false;
    }
	
	/// <summary>
	/// Registered as the input-mode-changed callback in HandleAddedToStage and removed in
	/// HandleRemovedFromStage.
	/// </summary>
	protected void OnInputModeChanged(bool gamepad)
	{
		SyncInputMode(gamepad);
	}
	
	/// <summary>
	/// Gamepad mode hides the menu, moves the money node to the top-left corner (offset 16, or 32
	/// on OnIPhoneX, plus the safe zone) and drops the map glyph and tooltip. Pointer mode shows
	/// the menu and chains the money and timer nodes to its right, 16 apart.
	/// </summary>
	protected void SyncInputMode(bool gamepad)
	{
		if (gamepad)
		{
			mMenuNode.Unparent();
			
			float offset = 16;
			if (FApp.OnIPhoneX()) {
				offset = 32;
			}
			mMoneyNode.DockInside(mHUDContainer, FNode.InnerDock.TopLeft, cMoneyNodeSize, offset + mXSafeZone, -offset - mYSafeZone);
			mNGPlusTimerNode.DockOutside(mMoneyNode, FNode.OuterDock.Right, cNGPlusTimerNodeSize, offset + mXSafeZone, 0.0f);

            ((FNode)mMapButtonGlyphLabel).Unparent();
            mMapButton.Collider.DestroyTooltip();
		}
		else
		{
			// The menu button is always visible.
			mMenuNode.SetParent(mHUDContainer);
			mMoneyNode.DockOutside(mMenuNode, FNode.OuterDock.Right, cMoneyNodeSize, 16.0f, 0.0f);
			mNGPlusTimerNode.DockOutside(mMoneyNode, FNode.OuterDock.Right, cNGPlusTimerNodeSize, 16.0f, 0.0f);
			
			// Leaving gamepad mode unjoins the second human player if that player is joined.
			FRewiredPlayer buddyPlayer = FInputManager.GetFRewiredPlayerFromRewiredPlayer(FInputManager.RewiredPlayerForHumanPlayerB);
			if(buddyPlayer.IsJoined) 
			{
				buddyPlayer.Unjoin();
			}

            if(FApp.OnMobile() == false)
            {
                ((FNode)mMapButtonGlyphLabel).SetParent((FNode)mMapButton);

                // An empty or null glyph leaves mapHotkey empty, and then no tooltip is made. The
                // HasTooltip check stops repeated syncs from allocating a second tooltip.
                string mapHotkeyGlyph = FInputManager.Instance.GetKeyboardHotkey(RewiredConsts.Action.ShowMap);
                string mapHotkey = "";
                if(string.IsNullOrEmpty(mapHotkeyGlyph) == false)
                {
                    mapHotkey = FLoc.GetString(mapHotkeyGlyph, false);
                }
                
                if (!mMapButton.Collider.HasTooltip && string.IsNullOrEmpty(mapHotkey) == false)
                {
                    string[] textLines = new string[] { FLoc.Format("Hover.Map", mapHotkey) };
                    mMapButton.Collider.AllocateTooltip(FUITooltip.TooltipStyle.Floating, FNode.OuterDock.Bottom, FNode.HorizSide.Left, textLines);
                }
            }
            else
            {
                ((FNode)mMapButtonGlyphLabel).Unparent();
                mMapButton.Collider.DestroyTooltip();
            }
		}
	}
	
	/// <summary>
	/// Every subscription here has a matching removal in HandleRemovedFromStage. The input-mode and
	/// prompt-art handlers are also called once right away, so the current state applies without
	/// waiting for a change event.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		if (FApp.World != null)
		{
			FApp.World.AddInventoryChangedAction(HandleInventoryChanged);	
		}
		
		FPlayerQuestManager.QuestStartedAction += HandleQuestStarted;
		FPlayerQuestManager.QuestUpdatedAction += HandleQuestUpdated;
		FPlayerQuestManager.QuestCompletedAction += HandleQuestCompleted;
		
		FInputManager.SetCheckPausedFunc(CheckPaused);
		FInputManager.AddOnInputModeChanged(OnInputModeChanged);
		FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);
		OnInputModeChanged(FInputManager.GamepadMode);
		OnPromptArtChanged();

		if(!FApp.PlayerMeta.IsNewGamePlus && mNGPlusTimerNode != null)
		{
			mNGPlusTimerNode.Unparent();
		}

		// GameStarted stays false until StartGame finishes and sets it true.
		GameStarted = false;
		
		StartGame();
		
		Futile.Screen.AddSignalResize(HandleResize);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

        // Unless DontRevertData is set, leaving the stage reverts the app's data through
        // RevertToCanonicalData(false).
        if(!DontRevertData)
        {
            FApp.RevertToCanonicalData(false);
        }

		// Passing null clears the paused-check callback registered in HandleAddedToStage.
		FInputManager.SetCheckPausedFunc(null);
		FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
		FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
		
		if (FApp.World != null)
		{
			FApp.World.RemoveInventoryChangedAction(HandleInventoryChanged);
		}
		
		FPlayerQuestManager.QuestStartedAction -= HandleQuestStarted;
		FPlayerQuestManager.QuestUpdatedAction -= HandleQuestUpdated;
		FPlayerQuestManager.QuestCompletedAction -= HandleQuestCompleted;

		Futile.Screen.RemoveSignalResize(HandleResize);
	}
	
	/// <summary>
	/// Blocks input if asked, sets the cinematic flags and cancels any bolt-cutting or hacking
	/// panel on stage. It then queues three timelines: the transit-screen fade around a camera
	/// switch, the letterbox slide-in and the HUD fade-out. Example with fade: fadeTime 0.5 and
	/// delay 0.2 reach full cover at 0.5, switch cameras at 0.7 and clear the screen at 1.2.
	/// </summary>
	public void EnterCinematicMode(bool pauseDuringFading, bool doFade, float fadeTime, float delayTimeAfterFade, bool showLetterBox, float letterBoxTime, bool blockInputs, bool allowSkip)
	{
		
		if (blockInputs) { EnableWorldInput(false); }
		
		FApp.CinematicManager.BlockedInput = blockInputs;
		FApp.CinematicManager.InCinematicMode = true;

		RequeueCurrentQuestEvents();
		
		// Cancel dungeon stuff:
		for(int i = 0; i < mBoltCutterPanels.Count; ++i)
		{
			if(mBoltCutterPanels[i].OnStage)
			{
				CancelBoltCutting(mBoltCutterPanels[i].InitiatingUnitID);
			}
		}
		
		for(int i = 0; i < mHackPanels.Count; ++i)
		{
			if(mHackPanels[i].OnStage)
			{
				CancelHack(mHackPanels[i].InitiatingUnitID);
			}
		}
		
        FApp.CinematicManager.AllowSkipAtAll = allowSkip;
		FApp.CinematicManager.EnteredWithFade = doFade;

		// With doFade false this sequence holds only the camera-switch callback.
		FEntityActionSequence fadeSeq = new FEntityActionSequence();
		if (doFade)
		{	
			mCinematicTransitScreen.RemoveAllActions();
			if (mCinematicTransitScreen.Parent != this)
			{
				mCinematicTransitScreen.Unparent();
				mCinematicTransitScreen.SetParent(this);
			}
			mCinematicTransitScreen.Alpha = 0;
            
			// When pauseDuringFading is set, the cinematic is paused before the fade-in, and the
			// matching Resume is queued after the fade-out.
			if(pauseDuringFading) {	fadeSeq.AddAction( new FEntityActionCallMethod(()=>{ if (FApp.CinematicManager != null) FApp.CinematicManager.Pause(); }, false ) ); }
			fadeSeq.AddAction( new FEntityActionTweenPropertyToFloat(fadeTime, "Alpha", 0.0f, 1.0f) );
            if (delayTimeAfterFade > 0)
            {
                fadeSeq.AddAction(new FEntityActionDelay(delayTimeAfterFade));
            }
        }
		
		// BEGIN one-instance action
		fadeSeq.AddAction( new FEntityActionCallMethod(()=>{ 
			// With doFade this runs only once the screen is fully covered and any delay has
			// passed, so the camera swap is hidden. The pillars below attach right away, outside
			// the sequence.
			if (FApp.World != null)
			{
				FApp.World.ActivateCoopCameras(false);
				FApp.World.UpdateCinematicCamera();
			}
		}, false ) );
		
		// Show pillars.
		mPillarBoxLeft.SetParent(this);
		mPillarBoxRight.SetParent(this);
		// END one-instance action
		
		if(doFade)
		{
            fadeSeq.AddAction(new FEntityActionTweenPropertyToFloat(fadeTime, "Alpha", 1.0f, 0.0f));
            fadeSeq.AddAction(new FEntityActionCallMethod(() => { mCinematicTransitScreen.Unparent(); }, false));
			if(pauseDuringFading) {	fadeSeq.AddAction( new FEntityActionCallMethod(()=>{ if (FApp.CinematicManager != null) FApp.CinematicManager.Resume(); }, false ) ); }
		}
		
		mCinematicTransitScreen.AddAction(fadeSeq);

		if (showLetterBox)
		{
			
			// Each bar is re-parented onto the page if needed, and its actions are cleared so an
			// unfinished exit slide cannot fight the entry slide.
			if (mTopLetterBox.Parent != this)
			{
				mTopLetterBox.Unparent();
				mTopLetterBox.SetParent(this);
			}
			mTopLetterBox.RemoveAllActions();

			if (mBottomLetterBox.Parent != this)
			{
				mBottomLetterBox.Unparent();
				mBottomLetterBox.SetParent(this);
			}
			mBottomLetterBox.RemoveAllActions();

			// Each bar starts one bar-height outside its resting y (top up, bottom down) and
			// tweens back by that height. A 90-high top bar goes from y+90 back to y.
			mTopLetterBox.ClearPosition();
			mTopLetterBox.y += mTopLetterBox.Height;
			FEntityActionSequence topSeq = new FEntityActionSequence();
			// The slide waits fadeTime whenever fadeTime is positive, even when doFade is false.
			if (fadeTime > 0 )
			{
				topSeq.AddAction( new FEntityActionDelay(fadeTime) );
			}
			topSeq.AddAction( new FEntityActionTweenPropertyByFloat(letterBoxTime, "y", -mTopLetterBox.Height)  );
			mTopLetterBox.AddAction( topSeq );
			
			mBottomLetterBox.ClearPosition();
			mBottomLetterBox.y -= mBottomLetterBox.Height;
			FEntityActionSequence bottomSeq = new FEntityActionSequence();
			if (fadeTime > 0 )
			{
				bottomSeq.AddAction( new FEntityActionDelay(fadeTime) );
			}
			bottomSeq.AddAction( new FEntityActionTweenPropertyByFloat(letterBoxTime, "y", mBottomLetterBox.Height)  );
			// mLetterBoxMode turns true only after the bottom bar has finished sliding in.
			bottomSeq.AddAction( new FEntityActionCallMethod( ()=> { mLetterBoxMode = true; }, false ) );
			mBottomLetterBox.AddAction( bottomSeq );

		}

		// The HUD is cleared and re-parented so the fade starts from a known state; it fades to 0
		// over 0.25 s and is then unparented.
		mHUDContainer.RemoveAllActions();
		if (mHUDContainer.Parent != this)
		{
			mHUDContainer.Unparent();
			mHUDContainer.SetParent(this);
		}
		FEntityActionSequence hideHUD = new FEntityActionSequence();
		hideHUD.AddAction( new FEntityActionTweenPropertyToFloat(0.25f, "Alpha", 0f) );
        hideHUD.AddAction(new FEntityActionCallMethod(mHUDContainer.Unparent, false));
		mHUDContainer.AddAction(hideHUD);

		
        // When input is not blocked and the world collider is attached elsewhere, it moves onto
        // the page at the bottom of the draw order. This keeps it attached after mHUDContainer is
        // unparented.
        if (blockInputs == false && mWorldCollider.HasParent && mWorldCollider.Parent != this)
        {
			mWorldCollider.Unparent();
			mWorldCollider.SetParent(this);
			mWorldCollider.ExpandToFill(this);
            mWorldCollider.MoveToBottom();
		}
	}

	/// <summary>
	/// Reuses the fade choice recorded at entry, with no extra buffer time.
	/// </summary>
	public void ExitCinematicMode(Action actionToDoInBetweenFading)
	{
		ExitCinematicMode(actionToDoInBetweenFading, FApp.CinematicManager.EnteredWithFade, 0f);
	}

	/// <summary>
	/// A call when not in cinematic mode does nothing. With doFade, the screen covers in 0.8 s and
	/// holds 0.01 + fadeTransitionTime; then cinematic mode is cleared, cameras and co-op are
	/// restored, and the action runs before the 0.8 s fade-out. Without a fade, that callback runs
	/// first and transitTime stays 0.5.
	/// </summary>
	public void ExitCinematicMode(Action actionToDoInBetweenFading, bool doFade, float fadeTransitionTime)
	{
		if (!FApp.CinematicManager.InCinematicMode) { return; }

		float fadeTime = 0.8f;
		// buffer lengthens how long the screen stays fully covered before the in-between action
		// runs.
		float buffer = fadeTransitionTime;
		float transitTime = 0.5f;

		FEntityActionSequence fadeSeq = new FEntityActionSequence();
		
		// Remove pillars.
		mPillarBoxLeft.Unparent();
		mPillarBoxRight.Unparent();
		
		if (doFade)
		{

			mCinematicTransitScreen.RemoveAllActions();
			if (mCinematicTransitScreen.Parent != this)
			{
				mCinematicTransitScreen.Unparent();
				mCinematicTransitScreen.SetParent(this);
			}
			mCinematicTransitScreen.Alpha = 0;
			transitTime = 0.01f; // 0 is too slow but we need it to update the camera and stuff inbetween so we kind of cheat to make it just barely not-zero

			fadeSeq.AddAction( new FEntityActionTweenPropertyToFloat(fadeTime, "Alpha", 0.0f, 1.0f) );
			fadeSeq.AddAction( new FEntityActionDelay(transitTime + buffer) );
		}
		
		fadeSeq.AddAction( new FEntityActionCallMethod(()=>{ 
			FApp.CinematicManager.InCinematicMode = false;

			if (FApp.World != null)
			{
				FApp.World.ClearCameraFocus();
				FApp.World.CheckAndSetupCoOp();
			}
			
			if (actionToDoInBetweenFading != null)
			{
				actionToDoInBetweenFading();
			}
		}, false ) );
		if (doFade)
		{
			fadeSeq.AddAction( new FEntityActionTweenPropertyToFloat(fadeTime, "Alpha", 1.0f, 0.0f) );
			fadeSeq.AddAction( new FEntityActionCallMethod(()=>{ mCinematicTransitScreen.Unparent(); }, false ) );
		}

		mCinematicTransitScreen.AddAction(fadeSeq);

		// The bars slide out, reversing the entry direction, after fadeTime. The bottom bar's
		// sequence clears mLetterBoxMode once it is off.
		if ((mTopLetterBox.OnStage) || (mBottomLetterBox.OnStage))
		{
			mTopLetterBox.RemoveAllActions();
			mBottomLetterBox.RemoveAllActions();
			FEntityActionSequence topSeq = new FEntityActionSequence();
			topSeq.AddAction( new FEntityActionDelay(fadeTime) );
			topSeq.AddAction( new FEntityActionTweenPropertyByFloat(transitTime, "y", mTopLetterBox.Height) );
			topSeq.AddAction( new FEntityActionCallMethod(mTopLetterBox.Unparent, false) );
			mTopLetterBox.AddAction( topSeq );
			

			FEntityActionSequence bottomSeq = new FEntityActionSequence();
			bottomSeq.AddAction( new FEntityActionDelay(fadeTime) );
			bottomSeq.AddAction( new FEntityActionTweenPropertyByFloat(transitTime, "y", -mBottomLetterBox.Height) );
			bottomSeq.AddAction( new FEntityActionCallMethod(mBottomLetterBox.Unparent, false) );
			bottomSeq.AddAction( new FEntityActionCallMethod(()=>{ mLetterBoxMode = false; }, false ) );
			mBottomLetterBox.AddAction( bottomSeq );
		}

		mHUDContainer.RemoveAllActions();
		if (mHUDContainer.Parent != this)
		{
			mHUDContainer.Unparent();
			mHUDContainer.SetParent(this);
		}
		FEntityActionSequence showHUD = new FEntityActionSequence();
		// The HUD reappears after fadeTime + transitTime and is fully visible 0.25 s later: 1.06 s
		// with a fade and no buffer, 1.55 s without a fade.
		showHUD.AddAction( new FEntityActionDelay(fadeTime + transitTime) );
		showHUD.AddAction( new FEntityActionTweenPropertyToFloat(0.25f, "Alpha", 1.0f) );
		showHUD.AddAction( new FEntityActionCallMethod(()=>{
			if (FApp.CinematicManager != null)
			{
				FApp.CinematicManager.Stop();
			}
			// If input was blocked on entry, the world collider goes back into mHUDContainer and
			// world input is re-enabled.
			if (FApp.CinematicManager.BlockedInput)
			{
				FApp.CinematicManager.BlockedInput = false;
				
				if (mWorldCollider.HasParent && mWorldCollider.Parent != mHUDContainer)
				{
					mWorldCollider.Unparent();
					mWorldCollider.SetParent(mHUDContainer);
				}
				EnableWorldInput(true);
			}
		}, false) );
		mHUDContainer.AddAction(showHUD);
	}
	
	/// <summary>
	/// Does nothing off stage. It always sets mHideUI, turns off hitpoint bars and hides the menu
	/// node; only hideAll hides the whole page.
	/// </summary>
	public void TurnOff(bool hideAll = true)
    {
        if (OnStage == false)
        {
            return;
        }

		// Hides the hud entirely.  When called like this hides stuff like world prompts.
		mHideUI = true;

        if (FApp.World != null)
        {
            FApp.World.TurnOffHitpointBars();
        }

		// If we want to hide prompts & hud elements.
		if (hideAll)
		{
			Visible = false;
		}

        if(mMenuNode != null)
        { 
			mMenuNode.Visible = false;
		}
	}
	
	/// <summary>
	/// Does nothing off stage. It makes the page and the menu node visible whatever hideAll TurnOff
	/// was given, then clears mHideUI.
	/// </summary>
	public void TurnOn()
    {
        if (OnStage == false)
        {
            return;
        }

		Visible = true;

		if(mMenuNode != null)
        {

	    	mMenuNode.Visible = true;
		}
		
		mHideUI = false;
    }
	
	/// <summary>
	/// Puts the page in normal mode, applies the current input mode and player panels, attaches the
	/// money node, and attaches the timer node only in New Game Plus. If the dimmer is attached, it
	/// fades from 0.5 to 0 over 0.2 s and is unparented.
	/// </summary>
	public void StartGame()
	{
		
		mMode = Modes.Normal;
		MarkDirtyRecursive();

        mWorldCollider.MoveToBottom();

		SyncInputMode(FInputManager.GamepadMode);
		SyncPlayerPanels();
		
		mMoneyNode.SetParent(mHUDContainer);
		mLastMoney = -1;
		UpdateMoney(false);

		if (FApp.PlayerMeta != null && FApp.PlayerMeta.IsNewGamePlus)
		{
			mNGPlusTimerNode.SetParent(mHUDContainer);
			UpdateNGPlusTimer();
		}
		else
		{
			mNGPlusTimerNode.Unparent();			
		}

		if (mDimmer.HasParent)
		{
			FEntityActionSequence seq = new FEntityActionSequence(
				new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 0.5f, 0.0f),
				new FEntityActionCallMethod(mDimmer.Unparent, false)
			);
			mDimmer.AddAction(seq);
		}
		
		GameStarted = true;
	}
	
	/// <summary>
	/// Removes any pages above this one and fades the HUD container to 0 over 0.25 s with sine
	/// easing. The container stays parented.
	/// </summary>
	public void FinishGame()
    {
        FApp.HUD.RemovePagesOver(this, false);

		FEntityActionTweenPropertyToFloat fadeOut = new FEntityActionTweenPropertyToFloat(0.25f, "Alpha", 0.0f, GoEaseType.SineIn);
        mHUDContainer.AddAction( fadeOut );
    }

	/// <summary>
	/// Detaches this page from its parent when it has one; with a null parent nothing happens.
	/// </summary>
	protected void OnCompleteFadeOut(AbstractGoTween tween)
	{
		if (mParent != null)
		{
			mParent.RemoveChild(this);
		}
	}
	
	public void PlayerDataChanged(FPlayer player)
	{
	}
	
	public void RefreshPlayerStatus()
	{
	}
}
