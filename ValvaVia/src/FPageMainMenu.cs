/*
 * Builds and runs the title menu page. The constructor creates a full-page container, a background
 * collider, a selection node for keyboard and gamepad focus, and the buttons. The continue,
 * sign-in, switch-profile and unlock-chapter buttons are not parented there; they are attached,
 * docked and made selectable later from save, purchase and user state. Adding the page to the
 * stage subscribes to player-data, input and user events, lays the page out, then either resolves
 * a platform user asynchronously or fixes up save slots; removing it unsubscribes the same
 * handlers. The button handlers lead to confirmation dialogs, the game mode chooser, the options
 * page or the save manager, which starts a game.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class FPageMainMenu : FUIPage
{
	/// <summary>
	/// Font size passed to every button label's SetText on this page.
	/// </summary>
	public const int cButtonLabelTextSize = 48;
	
	/// <summary>
	/// Root node for every visible widget on the page. Hiding a button means unparenting it from
	/// here, and showing it means parenting it back.
	/// </summary>
	protected FNode mUIContainer;
	
	/// <summary>
	/// Full-page collider, parented first under the container so the buttons added after it sit
	/// above it.
	/// </summary>
	protected FUICollider mBGCollider;
	
	protected FLabel mCopyrightInfo;
	
	/// <summary>
	/// Only the reset-and-play, eliminator, options and quit buttons are parented in the
	/// constructor. Quit exists only off mobile and unlock-chapter only on mobile, so either may be
	/// null, and every later use of those two checks for that.
	/// </summary>
	protected FUIButtonSelection mContinueButton;
	protected FUIButtonSelection mResetAndPlayButton;
	protected FUIButtonSelection mNewEliminatorGameButton;
	protected FUIButtonSelection mOptionsButton;
	protected FUIButtonSelection mQuitButton;
	protected FUIButtonSelection mSignInButton;
	protected FUIButtonSelection mSwitchProfileButton;
	protected FUIButtonSelection mUnlockChapterButton;
	
	/// <summary>
	/// Node the unlock-chapter button docks beneath. LayoutPage sets it to the options button only
	/// when the unlock button exists; otherwise it stays null.
	/// </summary>
	protected FNode mDockNode;

	protected FUIButtonSelectionNode mSelectionNode;

	protected float mLastVisSwitch;

	/// <summary>
	/// Edge margin: 16 by default and 64 on iPhone X, both set again in the constructor.
	/// </summary>
	protected float mMargin = 16;
	/// <summary>
	/// Width and height for every docked button. The 80 height also feeds the vertical offset of
	/// the reset-and-play button in LayoutPage.
	/// </summary>
	protected Vector2 mButtonSize = new Vector2(1000, 80);

	/// <summary>
	/// Purchase key and chapter number of the next chapter to buy. An empty key means nothing is
	/// for sale, which hides the unlock button; -1 means no number, which drops the number from the
	/// label.
	/// </summary>
	private KeyValuePair<string, int> mCurrentChapterToPurchase = new KeyValuePair<string, int>("", -1);

	protected FPanelUser mUserPanel;
	/// <summary>
	/// The sign-in failure dialog while it is open, otherwise null. UpdateUIUser uses it so at most
	/// one such dialog is open, and a later successful sign-in closes it.
	/// </summary>
	protected FPageOkDialog mSignInFailedDialog;
	
	public FPageMainMenu(string name) : base(name)
	{
		// Before doing anything else, set the save filename to the default filename. Load save games knows how to grab the appropriate filename, but
		// we will using the existing filename instead.
		FFateSaveGameManager.SetCurrentFilename(FFateSaveGameManager.DefaultFilename);
		
		if (FApp.PlayerMeta != null)
		{
			// Do this early in case the player quits during the title sequence.
			FApp.PlayerMeta.Init();
		}

		mUIContainer = new FNode("UIContainer");
		mUIContainer.SetParent( this );
		mUIContainer.ExpandToFill( this, 0, 0 );

		mBGCollider = new FUICollider(Name + ".BGCollider", true);
		mBGCollider.ExpandToFill( this, 0, 0 );
		mBGCollider.SetParent(mUIContainer);

		mSelectionNode = new FUIButtonSelectionNode(Name + ".SelectionNode");
		mSelectionNode.SetParent(mUIContainer);
		// The focused button is drawn at 105% scale, and the label colours come from named
		// colours.
		mSelectionNode.SelectedButtonScale = 1.05f;
		mSelectionNode.SelectedButtonLabelColor = FColorNames.Get("UI.SelectedButtonForeground");
		mSelectionNode.UnselectedButtonLabelColor = FColorNames.Get("UI.UnselectedButtonForeground");
		
		// Parented only by ShowContinueButton, so it is absent until CheckPlayButtonState finds a
		// save.
		mContinueButton = new FUIButtonSelection(Name + ".ContinueButton", 12);
		
		// If this button is show, don't add it to the button selection node. It will get added automatically depending on if we have a save game or not...
		mContinueButton.AddHandleRelease(HandleNewGameButton);
		// Every button moves its prompt glyph left by the glyph's own width, so the glyph sits
		// just outside the button's left edge.
		mContinueButton.PromptGlyphOffset = new Vector2(-mContinueButton.PromptGlyphSize.x, 0);
		
		mResetAndPlayButton = new FUIButtonSelection(Name + ".NewNormalGameButton", 12);
		mResetAndPlayButton.SetParent(mUIContainer);
		mResetAndPlayButton.AddHandleRelease(HandleResetAndPlayButton);
		mResetAndPlayButton.SetText(FLoc.GetString("ResetAndPlayButton"), "DefaultStyle", cButtonLabelTextSize, 8);
		mResetAndPlayButton.JustifyText(FNode.Sides.Left, FNode.Sides.Center);
		mResetAndPlayButton.PromptGlyphOffset = new Vector2(-mResetAndPlayButton.PromptGlyphSize.x, 0);

		mNewEliminatorGameButton = new FUIButtonSelection(Name + ".NewEliminatorGameButton", 12);
		mNewEliminatorGameButton.SetParent(mUIContainer);
		mNewEliminatorGameButton.AddHandleRelease(HandleNewGamePlusButton);
		string ngpButtonText = FLoc.GetString("NewGamePlusButton");
		mNewEliminatorGameButton.SetText(ngpButtonText, "DefaultStyle", cButtonLabelTextSize, 8);
		mNewEliminatorGameButton.JustifyText(FNode.Sides.Left, FNode.Sides.Center);
		mNewEliminatorGameButton.PromptGlyphOffset = new Vector2(-mNewEliminatorGameButton.PromptGlyphSize.x, 0);

		mOptionsButton = new FUIButtonSelection(Name + ".OptionsButton", 12);
		mOptionsButton.SetParent(mUIContainer);
		mOptionsButton.AddHandleRelease(HandleOptionsButton);
		mOptionsButton.SetText(FLoc.GetString("OptionsButton"), "DefaultStyle", cButtonLabelTextSize, 8);
		mOptionsButton.JustifyText(FNode.Sides.Left, FNode.Sides.Center);
		mOptionsButton.PromptGlyphOffset = new Vector2(-mOptionsButton.PromptGlyphSize.x, 0);

		mSignInButton = new FUIButtonSelection(Name + ".UserSignInButton", 12);
		mSignInButton.PromptGlyphOffset = new Vector2(-mSignInButton.PromptGlyphSize.x, 0);
		mSignInButton.AddHandleRelease(HandleSignInButton);

		mSwitchProfileButton = new FUIButtonSelection(Name + ".UserSwitchProfileButton", 12);
		mSwitchProfileButton.PromptGlyphOffset = new Vector2(-mSwitchProfileButton.PromptGlyphSize.x, 0);
		mSwitchProfileButton.AddHandleRelease(HandleSwitchProfile);

		// Add Unlock Chapter Button
		if (FApp.OnMobile())
		{
			mUnlockChapterButton = new FUIButtonSelection(name + ".UnlockChapterButton", 12);
			mUnlockChapterButton.PromptGlyphOffset = new Vector2(-mUnlockChapterButton.PromptGlyphSize.x, 0);
			mUnlockChapterButton.AddHandleRelease(HandleUnlockChapterButton);
		}

		mUserPanel = new FPanelUser(Name + ".UserPanel");
		
		// On mobile the quit button is never created, so mQuitButton stays null there.
		if(!FApp.OnMobile())
		{
			mQuitButton = new FUIButtonSelection(Name + ".QuitButton", 12);
			mQuitButton.SetParent(mUIContainer);
			mQuitButton.AddHandleRelease(DoHandleQuitGame);
			mQuitButton.SetText(FLoc.GetString("QuitButton"), "DefaultStyle", cButtonLabelTextSize, 8);
			mQuitButton.JustifyText(FNode.Sides.Left, FNode.Sides.Center);
			mQuitButton.PromptGlyphOffset = new Vector2(-mQuitButton.PromptGlyphSize.x, 0);
		}

		mCopyrightInfo = new FLabel(Name + ".CopyrightInfo", "DefaultStyle", FLoc.GetString("CopyrightInfo"), 32);
		mCopyrightInfo.Color = FColorNames.Get("DarkGrey");
		mCopyrightInfo.SetParent(mUIContainer);

		mMargin = 16;
		if (FApp.OnIPhoneX())
		{
			mMargin = 64;
		}
	}

	/// <summary>
	/// Shows the continue button if a save exists under either value of the CurrentGameExists flag,
	/// and hides it only when both checks fail. It always ends by refreshing the unlock-chapter
	/// button.
	/// </summary>
	public void CheckPlayButtonState()
	{
		if (mContinueButton != null)
		{
			if (!FFateSaveGameManager.CurrentGameExists(true) && !FFateSaveGameManager.CurrentGameExists(false))
			{
				// Hide the play button. The player must start a new game.
				HideContinueButton();
			}
			else
			{
				ShowContinueButton();
			}
		}

		CheckUnlockChapterButtonState();
	}

	/// <summary>
	/// Does anything only on mobile, where the unlock button exists. If the purchaser is null, the
	/// previously stored chapter is kept and decides visibility.
	/// </summary>
	public void CheckUnlockChapterButtonState()
	{
		if (mUnlockChapterButton != null)
		{
			if (FApp.UnityPurchaser != null)
			{
				mCurrentChapterToPurchase = FApp.UnityPurchaser.NextChapterToPurchase();
			}

			if (string.IsNullOrEmpty(mCurrentChapterToPurchase.Key))
			{
				// Hide the unlock chapter
				HideUnlockChapterButton();
			}
			else
			{
				ShowUnlockChapterButton();
			}
		}
	}

	/// <summary>
	/// Docks continue at a top-centre offset of 192, 400. LayoutPage gives reset-and-play 400 - 80
	/// - 8 = 312, one button height plus an 8-unit gap less. The selection is cleared before the
	/// button is added so no stale focus survives, and in gamepad mode focus moves straight to
	/// continue.
	/// </summary>
	protected void ShowContinueButton()
	{
		mContinueButton.SetParent(mUIContainer);
		mContinueButton.SetText(FLoc.GetString("ContinueGameButton"), "DefaultStyle", cButtonLabelTextSize, 8);
		mContinueButton.JustifyText(FNode.Sides.Left, FNode.Sides.Center);
		mContinueButton.DockInside(mUIContainer, InnerDock.TopCenter, mButtonSize, 192, 400);

		mSelectionNode.ClearSelectedButton(false);
		mSelectionNode.AddSelectableNode(mContinueButton);
		if (FInputManager.GamepadMode)
		{
			mSelectionNode.SetSelectedButton(mContinueButton, true, true);
		}

		MarkDirtyRecursive();
	}
	
	/// <summary>
	/// Takes the button out of the selectable list before unparenting it, so the selection node
	/// never points at a detached button. In gamepad mode focus falls back to index 0.
	/// </summary>
	protected void HideContinueButton()
	{
		mSelectionNode.ClearSelectedButton(false);
		mSelectionNode.RemoveSelectableNode(mContinueButton);
		mContinueButton.Unparent();
		if (FInputManager.GamepadMode)
		{
            mSelectionNode.SetSelectedButton(0, false, true);
        }
		
		MarkDirtyRecursive();
	}

	/// <summary>
	/// Docks relative to mDockNode, or to the options button when that is null, and returns without
	/// showing anything if neither is available. Example: with chapter 3 pending, the label is
	/// formatted with 3; with -1 the format argument is an empty string.
	/// </summary>
	protected void ShowUnlockChapterButton()
	{
		FNode dockWrtNode = mDockNode;
		if (dockWrtNode == null)
		{
			if (mOptionsButton != null)
			{
				dockWrtNode = mOptionsButton;
			}

			if (dockWrtNode == null)
			{
				return;
			}
		}

		if (mUnlockChapterButton == null)
		{
			return;
		}
		
		mUnlockChapterButton.SetParent(mUIContainer);
		if (mCurrentChapterToPurchase.Value >= 0)
		{
			mUnlockChapterButton.SetText(FLoc.Format("UnlockChapterButton", mCurrentChapterToPurchase.Value), "DefaultStyle", cButtonLabelTextSize, 8);
		}
		else
		{
			mUnlockChapterButton.SetText(FLoc.Format("UnlockChapterButton", ""), "DefaultStyle", cButtonLabelTextSize, 8);
		}
		mUnlockChapterButton.JustifyText(FNode.Sides.Left, FNode.Sides.Center);
		mUnlockChapterButton.DockOutside(dockWrtNode, OuterDock.BottomLeft, mButtonSize, 0, -8);

		mSelectionNode.ClearSelectedButton(false);
		mSelectionNode.AddSelectableNode(mUnlockChapterButton);
		if (FInputManager.GamepadMode)
		{
			mSelectionNode.SetSelectedButton(0, false, true);
		}
		
		MarkDirtyRecursive();
	}
	
	/// <summary>
	/// Returns early off mobile, where the button was never created.
	/// </summary>
	protected void HideUnlockChapterButton()
	{
		if (mUnlockChapterButton == null)
		{
			return;
		}

		mSelectionNode.ClearSelectedButton(false);
		mSelectionNode.RemoveSelectableNode(mUnlockChapterButton);
		mUnlockChapterButton.Unparent();
		if (FInputManager.GamepadMode)
		{
			mSelectionNode.SetSelectedButton(0, false, true);
		}

		MarkDirtyRecursive();
	}

	/// <summary>
	/// Opens the purchase confirmation only when a chapter is pending. Yes buys the stored key and
	/// then re-queries the purchaser, so the button either advances to the next chapter or hides.
	/// No has a null action and changes nothing.
	/// </summary>
	protected void HandleUnlockChapterButton(FUIButton button)
	{
		Action yesAction = delegate {
			if (FApp.UnityPurchaser != null && !string.IsNullOrEmpty(mCurrentChapterToPurchase.Key))
			{
				FApp.UnityPurchaser.BuyChapter(mCurrentChapterToPurchase.Key);
			}

			CheckUnlockChapterButtonState();
		};

		// Open the dialog.
		if (!string.IsNullOrEmpty(mCurrentChapterToPurchase.Key))
		{
			string title = FLoc.Format("UnlockChapter.Title", mCurrentChapterToPurchase.Value);
			string body = FLoc.Format("UnlockChapter.Description", mCurrentChapterToPurchase.Value);
			string yesText = FLoc.GetString("YesButton");
			string noText = FLoc.GetString("NoButton");
			FApp.HUD.OpenYesNoDialog(title, body, yesText, yesAction, noText, null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1, false);
		}
	}

	/// <summary>
	/// Rebuilds the selectable list from scratch. The order is reset-and-play, eliminator, options,
	/// then quit and unlock where they exist. Each button docks below the previous one with an
	/// 8-unit gap.
	/// </summary>
	public override void LayoutPage()
	{
		base.LayoutPage();

		mSelectionNode.ClearSelectableNodes();
		mSelectionNode.SetParent(mUIContainer);

		mResetAndPlayButton.DockInside(mUIContainer, InnerDock.TopCenter, mButtonSize, 192, 400 - mButtonSize.y - 8);
		mNewEliminatorGameButton.SetParent(mUIContainer);
		mNewEliminatorGameButton.DockOutside(mResetAndPlayButton, OuterDock.BottomLeft, mButtonSize, 0, -8);
		mOptionsButton.DockOutside(mNewEliminatorGameButton, OuterDock.BottomLeft, mButtonSize, 0, -8);
		if (mUnlockChapterButton != null)
		{
			mDockNode = mOptionsButton;
			// This first dock is replaced further down, where the button is docked below
			// mDockNode.
			mUnlockChapterButton.DockInside(mUIContainer, InnerDock.TopLeft, mButtonSize, 0, 0);
		}
		if (mQuitButton != null)
		{
			mQuitButton.DockOutside(mOptionsButton, OuterDock.BottomLeft, mButtonSize, 0, -8);
		}

		// Add the selectable nodes
		mSelectionNode.AddSelectableNode(mResetAndPlayButton);
		mSelectionNode.AddSelectableNode(mNewEliminatorGameButton);
		mSelectionNode.AddSelectableNode(mOptionsButton);
		if (mQuitButton != null)
		{
			mSelectionNode.AddSelectableNode(mQuitButton);
		}
		if (mUnlockChapterButton != null)
		{
			mUnlockChapterButton.DockOutside(mDockNode, OuterDock.BottomLeft, mButtonSize, 0, -8);
			mSelectionNode.AddSelectableNode(mUnlockChapterButton);
		}
		mSelectionNode.ClearSelectedButton(true);
		if (FInputManager.GamepadMode)
		{
            mSelectionNode.SetSelectedButton(0, false, true);
        }

        // The buttons that depend on state are re-added here, because ClearSelectableNodes removed
        // them. CheckPlayButtonState brings continue back when a save exists and refreshes
        // unlock-chapter.
        CheckPlayButtonState();
		
		float bottomInset = 8;
		if (FApp.OnIPhoneX())
		{
			bottomInset += 20;
		}

		mCopyrightInfo.DockInside(mUIContainer, InnerDock.BottomCenter, 1024, 36, 0, bottomInset);

		// Only with a platform present does the layout also refresh the user panel and sign-in
		// state.
		if (FApp.Platform != null)
		{
			UpdateUIUser(FUserManager.SingleUser);
		}
	}
	
	protected void OnNewGamePlusAvailabileChanged()
	{
		UpdateNGPButtonText();
	}

	/// <summary>
	/// Replaces the constructor's label with the eliminator title. When player data reports the
	/// mode unavailable, the text becomes the title followed by a bracketed locked word. With no
	/// player data, the plain title is used.
	/// </summary>
	protected void UpdateNGPButtonText()
	{
		string ngpButtonText = FLoc.GetString("NewGame.Eliminator.Title.Caps");
		if (FApp.PlayerData != null && !FApp.PlayerData.NewGamePlusAvailable)
		{
			ngpButtonText = ngpButtonText + " (" + FLoc.GetString("Locked.Caps") + ")";
		}
		mNewEliminatorGameButton.SetText(ngpButtonText, "DefaultStyle", cButtonLabelTextSize, 8);
	}
	
	/// <summary>
	/// Order matters: the handlers are registered, then OnInputModeChanged runs once with the
	/// current mode, which already calls LayoutPage; LayoutPage then runs again before the
	/// eliminator text and the user state are set.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		FPregameSceneManager.ActivateArea("BackgroundScene");
		if (FApp.PlayerData != null)
		{
			FApp.PlayerData.AddOnNewGamePlusAvailableChanged(OnNewGamePlusAvailabileChanged);
		}

		if (FApp.SoundManager != null)
		{
			FApp.SoundManager.PlayMusic("MainMenuLoop", 0.25f, 0.25f, true);
		}
		
		FInputManager.AddOnInputModeChanged(OnInputModeChanged);
		FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);
		OnInputModeChanged(FInputManager.GamepadMode);
		OnPromptArtChanged();
		
		LayoutPage();
		
		UpdateNGPButtonText();
		
		if (FApp.Platform != null)
		{
			RegisterUserEvents();
			
			// Fetched before RegisterCoopUser(null) clears the co-op user. If player B is still
			// joined, they are unjoined; otherwise the app is told about the join state directly.
			FRewiredPlayer rewiredPlayerB = FInputManager.GetFRewiredPlayerFromRewiredPlayer(FInputManager.RewiredPlayerForHumanPlayerB);
			// Should this be in the platform post init? Doesn't matter since it will be immediately called.
			FUserManager.RegisterCoopUser(null);
			
			// Its possible to switch here from the coop menu - it just doesn't set these on load initially because the controller can change later.
			if (rewiredPlayerB.IsJoined)
			{
				rewiredPlayerB.Unjoin();
			}
			else
			{
				FApp.OnJoinStateChanged();
			}
			
			// With no user yet, sign-in starts as a fire-and-forget async call. Otherwise the
			// existing user is shown at once.
			if (FUserManager.SingleUser == null)
			{
				ObtainFirstUserAsync();
			}
			else
			{
				UpdateUIUser(FUserManager.SingleUser);
			}
		}
		else
		{
			// Without a platform there is no user flow. A wait dialog covers the save-slot fixup,
			// and the continue button is re-checked once it finishes.
			FApp.HUD.OpenWaitDialogForAsync(FLoc.GetString("CheckingSaves.Message"), FLoc.GetString("CheckingSaves.Message"),
			                                FixupSaveSlots());
		}
	}

	protected async Task FixupSaveSlots()
	{
		await FFateSaveGameManager.FixupGameSlotsAsync();
		
		CheckPlayButtonState();
	}

	/// <summary>
	/// Must be paired with UnregisterUserEvents in HandleRemovedFromStage, or the static event
	/// keeps calling into this page.
	/// </summary>
	protected void RegisterUserEvents()
	{
		FUserManager.OnSingleUserChanged += HandleSingleUserChange;
	}
	
	protected void UnregisterUserEvents()
	{
		FUserManager.OnSingleUserChanged -= HandleSingleUserChange;
	}
	
	/// <summary>
	/// A null current user sends the player to pick a user; any other user refreshes the panel and
	/// buttons.
	/// </summary>
	protected void HandleSingleUserChange(IPlatformUser previous, IPlatformUser current)
	{
		if (current == null)
		{
			SelectUserAsync();
		}
		else
		{
			UpdateUIUser(current);
		}
	}

	protected void HandleSwitchProfile(FUIButton button)
	{
		SwitchUserAsync();
	}

	/// <summary>
	/// Async void, so callers never await it. It closes any old failure dialog and shows a
	/// signing-in dialog. It then prefers the registered user, then the platform's current user,
	/// then asks the player to pick one. Save objects, user options and player data are reset and
	/// reloaded before the user is registered. Slot fixup runs under a second wait dialog before
	/// the UI update and before the first dialog closes.
	/// </summary>
	protected async void ObtainFirstUserAsync()
	{
		if (mSignInFailedDialog != null)
		{
			mSignInFailedDialog.Close();
			mSignInFailedDialog = null;
		}

		FPageOkDialog waitingDialog = FApp.HUD.OpenWaitDialog(FLoc.GetString("User.SigningInTitle"), FLoc.GetString("User.SigningInMessage"),
		                                                      null, null, null, FUIPage.TransitionStyles.Fade, false, true);
		
		IPlatformUser user = null;
		// We're already signed in.
		if (FUserManager.SingleUser != null)
		{
			user = FUserManager.SingleUser;
		}
		else
		{
			// get the current user
			user = await FApp.Platform?.GetCurrentUserAsync();
		}

		// Make the user select one
		if (user == null)
		{
			user = await FApp.Platform?.SelectUserAsync();
		}
		
		FFateSaveGameManager.ClearSaveObjects();
		FUserOptions.Init();
		FApp.PlayerData?.Load();
		
		FUserManager.RegisterSingleUser(user);
		
		await FApp.HUD.OpenWaitDialogForAsync(FLoc.GetString("CheckingSaves.Message"), FLoc.GetString("CheckingSaves.Message"),
		                                      FFateSaveGameManager.FixupGameSlotsAsync());
		
		UpdateUIUser(user);

		waitingDialog.Close();
	}

	/// <summary>
	/// Unlike SwitchUserAsync, a null result is still registered and passed to UpdateUIUser, which
	/// then shows the sign-in failure dialog.
	/// </summary>
	protected async void SelectUserAsync()
	{
		FPageOkDialog waitingDialog = FApp.HUD.OpenWaitDialog(FLoc.GetString("User.SigningInTitle"), FLoc.GetString("User.SigningInMessage"),
		                                                      null, null, null, FUIPage.TransitionStyles.Fade, false, true);
		IPlatformUser user = await FApp.Platform?.SelectUserAsync();
		
		FUserManager.RegisterSingleUser(user);
		
		await FApp.HUD.OpenWaitDialogForAsync(FLoc.GetString("CheckingSaves.Message"), FLoc.GetString("CheckingSaves.Message"),
		                                      FFateSaveGameManager.FixupGameSlotsAsync());

		UpdateUIUser(user);

		waitingDialog.Close();
	}

	/// <summary>
	/// A cancelled or failed pick, meaning a null user, only closes the wait dialog and keeps the
	/// current user and state.
	/// </summary>
	protected async void SwitchUserAsync()
	{
		FPageOkDialog waitingDialog = FApp.HUD.OpenWaitDialog(FLoc.GetString("User.SigningInTitle"), FLoc.GetString("User.SigningInMessage"),
		                                                      null, null, null, FUIPage.TransitionStyles.Fade, false, true);
		
		IPlatformUser user = await FApp.Platform?.SelectUserAsync();
		if (user == null)
		{
			waitingDialog.Close();
			return;
		}
		
		FUserManager.RegisterSingleUser(user);
		
		await FApp.HUD.OpenWaitDialogForAsync(FLoc.GetString("CheckingSaves.Message"), FLoc.GetString("CheckingSaves.Message"),
		                                      FFateSaveGameManager.FixupGameSlotsAsync());

		UpdateUIUser(user);

		waitingDialog.Close();
	}

	/// <summary>
	/// Three cases. With no user, the panel is removed and a single failure dialog opens; each of
	/// its actions clears the field and shows the sign-in button. With a guest, a yes/no dialog
	/// asks whether to continue; yes and its back action re-register and restore the menu, while no
	/// and its back action show sign-in. With any other user, the panel and buttons are refreshed.
	/// </summary>
	protected void UpdateUIUser(IPlatformUser user)
	{
		if (user == null)
		{
			if (mUserPanel != null)
			{
				mUserPanel.Unparent();
			}

			if (mSignInFailedDialog == null)
			{
				Action okAction = delegate()
				{
					mSignInFailedDialog = null;
					ShowSignInButton();
				};
				mSignInFailedDialog = FApp.HUD.OpenOkDialog(FLoc.GetString("User.SignInFailureTitle"),
				                                            FLoc.GetString("User.SignInFailureMessage"),
				                                            okAction, okAction, okAction,
				                                            FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
			}
		}
		else
		{
			if (mSignInFailedDialog != null)
			{
				mSignInFailedDialog.Close();
				mSignInFailedDialog = null;
			}

			if (user.IsGuest)
			{
				Action yesAction = delegate()
				{
					FUserManager.RegisterSingleUser(user);
					HideSignInButton();
				};
				Action noAction = delegate()
				{
					ShowSignInButton();
					MarkDirtyRecursive();
				};
				FApp.HUD.OpenYesNoDialog(FLoc.GetString("User.GuestSignInTitle"), FLoc.GetString("User.GuestSignInMessage"),
				                         FLoc.GetString("YesButton"), yesAction,
				                         FLoc.GetString("NoButton"), noAction,
				                         yesAction, noAction,
				                         FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1, false);
			}
			else
			{
				// Apply UI to see user name.
				mUserPanel.SetParent(mUIContainer);
				// The panel docks bottom-right at its fixed size, offset by 32, -32.
				mUserPanel.DockInside(mUIContainer, InnerDock.BottomRight, FPanelUser.cSize, new Vector2(32, -32));

				mUserPanel.SetUser(user);

				CheckPlayButtonState();

				// Also hide the sign-in button if its visible.
				HideSignInButton();
				// HideSignInButton has just parented the switch-profile button; these lines take
				// it out of the selection and the tree again, so after this branch it is neither
				// visible nor selectable.
				mSelectionNode.RemoveSelectableNode(mSwitchProfileButton);
				mSwitchProfileButton.Unparent();
				if (FInputManager.GamepadMode)
				{
		            mSelectionNode.SetSelectedButton(0, false, true);
		        }
			}
		}
	}

	/// <summary>
	/// Puts the menu in signed-out mode. It docks sign-in below options and removes continue. It
	/// disables continue, reset, options and eliminator, and makes sign-in focused regardless of
	/// input mode. The disabled buttons, switch-profile and unlock are removed from the selectable
	/// list, but quit, if present, stays selectable.
	/// </summary>
	protected void ShowSignInButton()
	{
		mSignInButton.SetParent(mUIContainer);
		mSignInButton.SetText(FLoc.GetString("User.SignInMessage"), "DefaultStyle", cButtonLabelTextSize, 8);
		mSignInButton.JustifyText(FNode.Sides.Left, FNode.Sides.Center);
		mSignInButton.DockOutside(mOptionsButton, OuterDock.BottomLeft, mButtonSize, 0, -8);

		HideContinueButton();

		mSelectionNode.ClearSelectedButton(false);

		mContinueButton.Enable(false);
		mResetAndPlayButton.Enable(false);
		mOptionsButton.Enable(false);
		mNewEliminatorGameButton.Enable(false);

		mSelectionNode.AddSelectableNode(mSignInButton);
		mSelectionNode.SetSelectedButton(mSignInButton, true, true);

		mSelectionNode.RemoveSelectableNode(mContinueButton);
		mSelectionNode.RemoveSelectableNode(mResetAndPlayButton);
		mSelectionNode.RemoveSelectableNode(mNewEliminatorGameButton);
		mSelectionNode.RemoveSelectableNode(mSwitchProfileButton);
		mSelectionNode.RemoveSelectableNode(mOptionsButton);
		if (mUnlockChapterButton != null)
		{
			mSelectionNode.RemoveSelectableNode(mUnlockChapterButton);
		}

		mSwitchProfileButton.Unparent();
		if (FApp.PlayerData.NewGamePlusAvailable)
		{
			mResetAndPlayButton.Enable(false);
		}
		
		MarkDirtyRecursive();
	}
	
	/// <summary>
	/// Reverses signed-out mode. It shows switch-profile below options and swaps sign-in out of the
	/// selectable list for reset, options, switch-profile and unlock. It re-enables all four main
	/// buttons and refreshes the eliminator label, since its locked state may differ for the new
	/// user.
	/// </summary>
	protected void HideSignInButton()
	{
		mSwitchProfileButton.SetParent(mUIContainer);
		mSwitchProfileButton.SetText(FLoc.GetString("User.SwitchProfile"), "DefaultStyle", cButtonLabelTextSize, 8);
		mSwitchProfileButton.JustifyText(FNode.Sides.Left, FNode.Sides.Center);
		mSwitchProfileButton.DockOutside(mOptionsButton, OuterDock.BottomLeft, mButtonSize, 0, -8);

		mSelectionNode.ClearSelectedButton(false);
		mSelectionNode.RemoveSelectableNode(mSignInButton);
		mSelectionNode.AddSelectableNode(mResetAndPlayButton);
		mSelectionNode.AddSelectableNode(mOptionsButton);
		mSelectionNode.AddSelectableNode(mSwitchProfileButton);
		if (mUnlockChapterButton != null)
		{
			mSelectionNode.AddSelectableNode(mUnlockChapterButton);
		}

		mSignInButton.Unparent();
		
		mContinueButton.Enable(true);
		mOptionsButton.Enable(true);
		mResetAndPlayButton.Enable(true);
		mNewEliminatorGameButton.Enable(true);
		UpdateNGPButtonText();
		if (FInputManager.GamepadMode)
		{
            mSelectionNode.SetSelectedButton(0, false, true);
        }
		
		MarkDirtyRecursive();
	}
	
	protected void HandleSignInButton(FUIButton button)
	{
		SelectUserAsync();
	}

	/// <summary>
	/// Gamepad mode focuses index 0; pointer mode clears focus and its visuals. A full relayout
	/// follows either way.
	/// </summary>
	protected void OnInputModeChanged(bool gamepad)
	{
		if (gamepad)
		{
            mSelectionNode.SetSelectedButton(0, false, true);
        }
		else
		{
			mSelectionNode.ClearSelectedButton(true);
		}
		
		LayoutPage();
	}
	
	/// <summary>
	/// Removes exactly the subscriptions HandleAddedToStage made, so repeated stage visits do not
	/// stack handlers.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		if (FApp.PlayerData != null)
		{
			FApp.PlayerData.RemoveOnNewGamePlusAvailableChanged(OnNewGamePlusAvailabileChanged);
		}

		UnregisterUserEvents();
		
		FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
		FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
	}
	
	protected void OnPromptArtChanged()
	{
	}
	
	/// <summary>
	/// The options-menu action toggles the options page, and cancel opens the quit confirmation.
	/// Both consume the event so it does not reach other handlers. This also holds on mobile, where
	/// no quit button exists.
	/// </summary>
	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
		if (e == null)
		{
			return;
		}
		
		if (e.ConsumeMatchingGamepadEvent(this, (int)RewiredConsts.Action.OptionsMenu, true, true))
		{
			DoHandleOptionsButton();
		}
		else if (e.ConsumeMatchingGamepadEvent(this, (int)RewiredConsts.Action.Cancel, true, true))
		{
			DoHandleQuitGame(null);
		}
	}
	
	/// <summary>
	/// Handler for the continue button. When CurrentGameExists(true) holds, the player picks a
	/// slot; otherwise the normal save is loaded directly.
	/// </summary>
	protected void HandleNewGameButton(FUIButton button)
	{
		if (FFateSaveGameManager.CurrentGameExists(true))
		{
			SelectContinueSlotAsync();
		}
		else
		{
			DoHandleNewGameButton(false);
		}
	}

	/// <summary>
	/// Only the Normal and NewGamePlus results load a game; any other result leaves the menu as it
	/// is.
	/// </summary>
	protected async void SelectContinueSlotAsync()
	{
		FPageSaveSlotChooser.Slot slot = await FApp.HUD.SelectSaveSlotAsync();
		if (slot == FPageSaveSlotChooser.Slot.Normal)
		{
			DoHandleNewGameButton(false);
		}
		else if (slot == FPageSaveSlotChooser.Slot.NewGamePlus)
		{
			DoHandleNewGameButton(true);
		}
	}

	/// <summary>
	/// Acts only when player B pressed the options-menu action this frame and player A did not. If
	/// both players have a joystick, their first joysticks are exchanged by clearing and re-adding
	/// them. Example: B presses start on pad 2, and A ends up owning pad 2.
	/// </summary>
	protected void HackToSwapControllersIfP2StartedGame()
	{
		Rewired.Player playerA = FInputManager.RewiredPlayerForHumanPlayerA;
		Rewired.Player playerB = FInputManager.RewiredPlayerForHumanPlayerB;
		
		// Check if only the coop player hit start - it could be a disconnected controller on the menu - we only want to check button down on start here, to allow for quick
		// hits of the button.
		if (playerA.GetButtonDown((int)RewiredConsts.Action.OptionsMenu) == false && playerB.GetButtonDown((int)RewiredConsts.Action.OptionsMenu) == true)
		{
			FRewiredPlayer frewiredPlayerA = FInputManager.GetFRewiredPlayerFromRewiredPlayer(playerA);
			FRewiredPlayer frewiredPlayerB = FInputManager.GetFRewiredPlayerFromRewiredPlayer(playerB);
			
			// Swap the controllers now so that the start player gets the controller with the start button pressed early.
			if (playerA.controllers.joystickCount > 0 &&
			    playerB.controllers.joystickCount > 0)
			{
				// Get the controllers
				Rewired.Joystick colA = playerA.controllers.Joysticks[0];
				Rewired.Joystick colB = playerB.controllers.Joysticks[0];
				
				// Clear the controller collections
				playerA.controllers.ClearControllersOfType<Rewired.Joystick>();
				playerB.controllers.ClearControllersOfType<Rewired.Joystick>();
				
				// Add the controllers back but reversed
				playerA.controllers.AddController(colB, true);
				playerB.controllers.AddController(colA, true);
			}
		}
	}
	
	protected void DoHandleNewGameButton(bool ngp)
	{
		// The controller swap has to happen before the game starts, so the player who pressed
		// start owns that pad in the game.
		HackToSwapControllersIfP2StartedGame();
		
		if (FApp.SoundManager != null)
		{
			FApp.SoundManager.FadeOutMusic(0.1f);
			FApp.SoundManager.PlaySoundSet("UIPage.TabSwitchStart");
		}

		// The file name is reset to the default before loading, so the load always uses the
		// default save. Any exception during load or start opens a failure dialog instead of
		// propagating.
		try
		{
			// This assumes that the player has continued more than once and is tapping the "new game" button, not the continue button. So we'll reset the save slots back to normal
			// which overwrites any continue() progress.
			FFateSaveGameManager.SetCurrentFilename(FFateSaveGameManager.DefaultFilename);
			FFateSaveGameManager.LoadAndStartCurrentGame(false, ngp);
		}
		catch (Exception)
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("LoadGameFailedTitle"), FLoc.GetString("LoadGameFailedMessage"), null, null, null,
			                      FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
		}
	}
	
	protected void HandleResetAndPlayButton(FUIButton button)
	{
		DoHandleResetAndPlayButton();
	}
	
	/// <summary>
	/// When a normal save exists, a confirmation is shown first; yes and its back action open the
	/// chooser, while no does nothing. With no save, the chooser opens at once.
	/// </summary>
	public void DoHandleResetAndPlayButton()
	{
		FApp.SoundManager?.PlaySoundSet("UISelect");
		
		if (FFateSaveGameManager.CurrentGameExists(false))
		{
			FApp.HUD.OpenYesNoDialog(FLoc.GetString("ResetDataTitle"), FLoc.GetString("ResetDataDescription"),
			                         FLoc.GetString("YesButton"), OpenGameChooserOnNormal,
			                         FLoc.GetString("NoButton"), null,
			                         OpenGameChooserOnNormal, null,
			                         FUIPage.TransitionStyles.Right, FPageOkDialog.AndroidBackButtonType.Button1, false);
		}
		else
		{
			OpenGameChooserOnNormal();
		}
	}

	protected void OpenGameChooserOnNormal()
	{
		OpenGameChooser(false);
	}

	protected void OpenGameChooserOnEliminator()
	{
		OpenGameChooser(true);
	}

	/// <summary>
	/// The mode flag must be set before the page is pushed, so the chooser opens in the right mode.
	/// </summary>
	protected void OpenGameChooser(bool isEliminator)
	{
		FApp.HUD.PageGameModeChooser.NewGamePlusMode = isEliminator;
		FApp.HUD.PushPage(FApp.HUD.PageGameModeChooser);
	}
	
	/// <summary>
	/// Resets the options with the ngp flag, swaps controllers if needed, changes the music,
	/// creates a fresh game in the default file and starts it with a single true argument.
	/// </summary>
	public void ResetDataAndPlay(bool ngp)
	{
		FApp.DoResetOptions(false, true, ngp);
		
		HackToSwapControllersIfP2StartedGame();
		
		if (FApp.SoundManager != null)
		{
			FApp.SoundManager.FadeOutMusic(0.1f);
			FApp.SoundManager.PlaySoundSet("UIMainMenu.Start");
		}

		FFateSaveGameManager.SetCurrentFilename(FFateSaveGameManager.DefaultFilename);
		FFateSaveGameManager.CreateGame();
		FFateSaveGameManager.StartCurrentGame(true);
	}
	
	protected void HandleNewGamePlusButton(FUIButton button)
	{
		DoHandleNewGamePlusButton();
	}
	
	/// <summary>
	/// Locked eliminator mode shows an information dialog and nothing else. Null player data counts
	/// as unlocked.
	/// </summary>
	protected void DoHandleNewGamePlusButton()
	{
		if (FApp.PlayerData != null && !FApp.PlayerData.NewGamePlusAvailable)
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("NewGame.Eliminator.Title.Caps"), FLoc.GetString("NewGamePlus.Locked.Body"),
			                      null, null, null,
			                      FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
		}
		else
		{
			FApp.SoundManager?.PlaySoundSet("UISelect");
			
			if (FFateSaveGameManager.CurrentGameExists(true))
			{
				FApp.HUD.OpenYesNoDialog(FLoc.GetString("ResetDataTitle"), FLoc.GetString("ResetDataDescription"),
				                         FLoc.GetString("YesButton"), OpenGameChooserOnEliminator,
				                         FLoc.GetString("NoButton"), null,
				                         OpenGameChooserOnEliminator, null,
				                         FUIPage.TransitionStyles.Right, FPageOkDialog.AndroidBackButtonType.Button1, false);
			}
			else
			{
				OpenGameChooserOnEliminator();
			}
		}
	}

	/// <summary>
	/// Same sequence as ResetDataAndPlay(true), except that StartCurrentGame also gets a second
	/// true argument.
	/// </summary>
	public void StartNewGamePlus()
	{
		FApp.DoResetOptions(false, true, true);
		
		HackToSwapControllersIfP2StartedGame();
		
		if (FApp.SoundManager != null)
		{
			FApp.SoundManager.FadeOutMusic(0.1f);
			FApp.SoundManager.PlaySoundSet("UIMainMenu.Start");
		}
		
		FFateSaveGameManager.SetCurrentFilename(FFateSaveGameManager.DefaultFilename);
		FFateSaveGameManager.CreateGame();
		FFateSaveGameManager.StartCurrentGame(true, true);
	}

	protected void HandleOptionsButton(FUIButton button)
	{
		DoHandleOptionsButton();
	}
	
	/// <summary>
	/// Pressing again while the options page is on stage transitions it out instead of pushing it a
	/// second time.
	/// </summary>
	protected void DoHandleOptionsButton()
	{
		FApp.SoundManager?.PlaySoundSet("UISelect");

		if (FApp.HUD.PagePregameOptions.OnStage)
		{
			FApp.HUD.PagePregameOptions.TransitionOut();
		}
		else
		{
			FApp.HUD.PushPage(FApp.HUD.PagePregameOptions);
		}
	}
	
	/// <summary>
	/// Both yes and the dialog's back action quit; no closes the dialog.
	/// </summary>
	protected void DoHandleQuitGame(FUIButton button)
	{
		FApp.SoundManager?.PlaySoundSet("UISelect");
		
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("PagePause.QuitGameTitle"), FLoc.GetString("PagePause.QuitGameTitle"),
		                         FLoc.GetString("YesButton"), () => HandleQuitButton(),
		                         FLoc.GetString("NoButton"), null,
		                         () => HandleQuitButton(), null,
		                         FUIPage.TransitionStyles.Right, FPageOkDialog.AndroidBackButtonType.Button1, false);
	}
	
	protected void HandleQuitButton()
	{
		// Unity ignores Application.Quit in the editor, so this has no visible effect there.
		Application.Quit();
	}
}
