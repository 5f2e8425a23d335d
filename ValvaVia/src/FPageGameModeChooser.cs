/*
 * Shows a modal dialog where the player picks Easy, Standard or Hard before a game starts, either
 * as a reset-and-play run or as new game plus depending on NewGamePlusMode. The constructor builds
 * the node tree once, and LayoutPage sizes and docks it. LayoutPage also refills the button
 * selection, picks title and description text from NewGamePlusMode, and shows either a clickable
 * close button or a gamepad glyph with a label. Releasing a difficulty button goes to StartGame,
 * which stores the difficulty and its health and damage percentages in PlayerMeta and then asks
 * the main menu page to start play. The difficulty description follows mouse hover or gamepad
 * selection through SyncDifficultyLabel.
 */
using System;
using UnityEngine;

public class FPageGameModeChooser : FUIPage
{
	/// <summary>
	/// Read by LayoutPage to choose the title and description, and by StartGame to choose between
	/// new game plus and reset-and-play. LayoutPage runs when the page is added to the stage, so
	/// set this before showing the page.
	/// </summary>
	public bool NewGamePlusMode
	{
		get
		{
			return mNewGamePlusMode;
		}
		set
		{
			mNewGamePlusMode = value;
		}
	}

	/// <summary>
	/// Builds every node once and sets fixed styling; all sizes and positions are left to
	/// LayoutPage.
	/// </summary>
	public FPageGameModeChooser(string name) : base(name)
	{
		base.Modal = true;
		TransitionStyle = FUIPage.TransitionStyles.Scale;
		// The collider sits between the page and the dialog, and LayoutPage stretches it to the
		// full screen behind the modal dialog.
		mCollider = new FUICollider("Pause", false);
		mCollider.SetParent(this);
		base.SepiaUnder = true;
		mDialog = new FNode("DialogPause");
		mDialog.SetParent(mCollider);
		mBackground = new FSlicedSprite(base.Name + ".Background", "Dialog002.png", -1f);
		mBackground.SetParent(mDialog);
		mLine = new FSlicedSprite(base.Name + ".Line", "Dialog002.png", -1f);
		mLine.SetParent(mDialog);
		mButtonClose = new FUIButton("CloseButton");
		mButtonClose.SetBackground("ButtonClose.png");
		mButtonClose.AddHandleRelease(new Action<FUIButton>(HandleCloseButton));
		mButtonClose.Data = -1;
		mButtonClose.SetParent(mDialog);
		// Glyph for input code 6 of human player A; HandleGamepadEvent consumes the same code to
		// close, and OnPromptArtChanged reloads this sprite.
		mCloseGlyph = new FSprite(base.Name + ".CloseGlyph", FInputManager.Instance.GetSmallGlyph(6, FInputManager.RewiredPlayerForHumanPlayerA));
		mCloseGlyph.SetParent(mDialog);
		mCloseLabel = new FLabel(base.Name + ".CloseLabel", "DefaultStyle", FLoc.GetString("CloseButton", false), 36f, true, true, false);
		mCloseLabel.Justify(FNode.Sides.Right, FNode.Sides.Down);
		mCloseLabel.SetParent(mDialog);
		mTitleBackground = new FSprite(base.Name + ".TitleBackground", "BlackSquare.png");
		mTitleBackground.SetParent(mDialog);
		// Starts empty; LayoutPage fills it with the new game plus or reset-and-play title.
		mTitleText = new FLabel("DefaultStyle", "", 64f, true, true, false);
		mTitleText.Color = FColorNames.Get("UI.Title");
		mTitleText.SetParent(mDialog);
		mButtons = new FUIButtonSelectionNode(base.Name + ".Buttons");
		mButtons.SetParent(mDialog);
		mButtons.SelectedButtonScale = 1.05f;
		mButtons.SelectedButtonLabelColor = FColorNames.Get("UI.SelectedButtonForeground");
		mButtons.UnselectedButtonLabelColor = FColorNames.Get("UI.UnselectedButtonForeground");
		// Each change of the gamepad selection rewrites the difficulty description.
		mButtons.AddOnSelectedButtonIndexChanged(new Action(SyncDifficultyLabel));
		mDifficultyStack = new FNodeStack(base.Name + ".DifficultyStack", FNodeStack.Modes.Vertical, 8f);
		mDifficultyStack.SetParent(mDialog);
		mDifficultyEasyButton = new FUIButtonSelection(base.Name + ".EasyButton", 12);
		mDifficultyEasyButton.SetBackground("Button004.png");
		mDifficultyEasyButton.SetParent(mDifficultyStack);
		mDifficultyEasyButton.AddHandleRelease(new Action<FUIButton>(HandleEasyButton));
		mDifficultyEasyButton.SetText(FLoc.GetString("Game.Difficulty.Easy", false), "DefaultStyle", 36f, 8f);
		mDifficultyEasyButton.JustifyText(FNode.Sides.Center, FNode.Sides.Down);
		// Hover tracking lets SyncDifficultyLabel read IsHovered while in mouse mode.
		mDifficultyEasyButton.Collider.TrackHover = true;
		mDifficultyStandardButton = new FUIButtonSelection(base.Name + ".NormalButton", 12);
		mDifficultyStandardButton.SetBackground("Button004.png");
		mDifficultyStandardButton.SetParent(mDifficultyStack);
		mDifficultyStandardButton.AddHandleRelease(new Action<FUIButton>(HandleStandardButton));
		mDifficultyStandardButton.SetText(FLoc.GetString("Game.Difficulty.Standard", false), "DefaultStyle", 36f, 8f);
		mDifficultyStandardButton.JustifyText(FNode.Sides.Center, FNode.Sides.Down);
		mDifficultyStandardButton.Collider.TrackHover = true;
		mDifficultyHardButton = new FUIButtonSelection(base.Name + ".HardButton", 12);
		mDifficultyHardButton.SetBackground("Button004.png");
		mDifficultyHardButton.SetParent(mDifficultyStack);
		mDifficultyHardButton.AddHandleRelease(new Action<FUIButton>(HandleHardButton));
		mDifficultyHardButton.SetText(FLoc.GetString("Game.Difficulty.Hard", false), "DefaultStyle", 36f, 8f);
		mDifficultyHardButton.JustifyText(FNode.Sides.Center, FNode.Sides.Down);
		mDifficultyHardButton.Collider.TrackHover = true;
		mDescriptionBoxBackgorund = new FSlicedSprite(base.Name + ".DescriptionBoxBG", "BlackSquare.png", -1f);
		mDescriptionBoxBackgorund.SetParent(mDialog);
		mDescriptionLabel = new FLabel(base.Name + ".DescriptionLabel", "DefaultStyle", "", 48f, true, true, false);
		mDescriptionLabel.Wrap = true;
		mDescriptionLabel.Color = FColorNames.Get("UI.Detail");
		mDescriptionLabel.SetParent(mDialog);
		// Shows the selection prompt until SyncDifficultyLabelByIndex replaces it with a
		// description or with an empty string.
		mDifficultyLabel = new FLabel(base.Name + ".DifficultyLabel", "DefaultStyle", FLoc.GetString("NewGame.DifficultySelectionPrompt", false), 36f, true, true, false);
		mDifficultyLabel.Wrap = true;
		mDifficultyLabel.Color = FColorNames.Get("UI.Detail");
		mDifficultyLabel.SetParent(mDialog);
	}

	/// <summary>
	/// Can run many times (on stage add and on each input mode change), so it clears and rebuilds
	/// the selection and stack instead of appending to them.
	/// </summary>
	public override void LayoutPage()
	{
		base.LayoutPage();
		mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);
		mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);
		int num = 16;
		Vector2 vector = new Vector2(1300f, 721f);
		float num2 = 96f;
		float num3 = 150f;
		float num4 = 256f;
		Vector2 vector2 = new Vector2(450f, 80f);
		// Title width leaves room for the close buttons on both sides: 1300 - 16*4 -
		// 2*BackButtonSize.x, with a height of 100.
		Vector2 v = new Vector2(vector.x - (float)(num * 4) - FUI.Buttons.BackButtonSize.x * 2f, 100f);
		Vector2 v2 = new Vector2(vector.x - 24f, num4);
		// Column height fits three 80-high buttons plus the two gaps between them: 240 +
		// 2*BetweenItemDefaultMargin; width is 40% of the dialog, 520.
		Vector2 v3 = new Vector2(vector.x * 0.4f, vector2.y * 3f + mDifficultyStack.BetweenItemDefaultMargin * 2f);
		mBackground.DockInside(mDialog, InnerDock.Center, vector, 0f, 0f);
		mTitleBackground.DockInside(mBackground, InnerDock.Top, v, 0f, (float)(-(float)num * 2));
		mTitleText.DockInside(mTitleBackground, InnerDock.Center, v, 0f, -10f);
		mButtonClose.DockInside(mBackground, InnerDock.BottomRight, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
		mCloseGlyph.DockInside(mBackground, InnerDock.BottomRight, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
		mCloseLabel.DockOutside(mCloseGlyph, OuterDock.Right, new Vector2(128f, FUI.Buttons.BackButtonSize.y), -8f, 0f);
		// Clearing first keeps repeated layouts from adding duplicates; the order Easy, Standard,
		// Hard gives indices 0, 1 and 2, which SyncDifficultyLabelByIndex maps to their
		// descriptions.
		mButtons.ClearSelectableNodes(true, true);
		mButtons.AddSelectableNode(mDifficultyEasyButton);
		mButtons.AddSelectableNode(mDifficultyStandardButton);
		mButtons.AddSelectableNode(mDifficultyHardButton);
		// In gamepad mode Standard is preselected, so a description is visible at once.
		if (FInputManager.GamepadMode)
		{
			mButtons.SetSelectedButton(mDifficultyStandardButton, false, true);
			SyncDifficultyLabel();
		}
		// Buttons are narrowed by the prompt glyph width, e.g. 450 minus the glyph width, matching
		// the narrowed stack below.
		vector2.x -= mDifficultyEasyButton.PromptGlyphSize.x;
		// Stack sits on the right, shifted 150 inward and 32 on the vertical axis; the difficulty
		// label below mirrors it on the left with +150.
		mDifficultyStack.DockInside(mBackground, InnerDock.Right, v3.x - mDifficultyEasyButton.PromptGlyphSize.x, v3.y, -num3, (float)(num * 2));
		mDifficultyStack.ClearStack(false);
		mDifficultyStack.StackChild(mDifficultyEasyButton, vector2, default(Vector2));
		mDifficultyStack.StackChild(mDifficultyStandardButton, vector2, default(Vector2));
		mDifficultyStack.StackChild(mDifficultyHardButton, vector2, default(Vector2));
		mDescriptionBoxBackgorund.DockInside(mBackground, InnerDock.Top, v2, 0f, -32f - num2);
		mDescriptionLabel.DockInside(mDescriptionBoxBackgorund, InnerDock.Center, v2.x, v2.y - 32f, 0f, 0f);
		// Separator sits just above the description label and is 500 narrower than the description
		// box.
		mLine.DockOutside(mDescriptionLabel, OuterDock.Up, v2.x - 500f, 20f, 0f, -10f);
		mDifficultyLabel.DockInside(mBackground, InnerDock.Left, v3.x - mDifficultyEasyButton.PromptGlyphSize.x, v3.y, num3, (float)(num * 2));
		string text = "";
		if (NewGamePlusMode)
		{
			if (FApp.PlayerData != null)
			{
				bool newGamePlusAvailable = FApp.PlayerData.NewGamePlusAvailable;
			}
			text = FLoc.GetString("NewGamePlusButton", false);
			mDescriptionLabel.Text = FLoc.GetString("NewGame.Plus.Description.1", false);
		}
		else
		{
			text = FLoc.GetString("ResetAndPlayButton", false);
			mDescriptionLabel.Text = FLoc.GetString("NewGame.Normal.Description", false);
		}
		mTitleText.Text = text;
		// Gamepad mode shows the glyph and label and removes the clickable button; mouse mode does
		// the reverse.
		if (FInputManager.GamepadMode)
		{
			mCloseGlyph.SetParent(mDialog);
			mCloseLabel.SetParent(mDialog);
			mButtonClose.Unparent();
		}
		else
		{
			mCloseGlyph.Unparent();
			mCloseLabel.Unparent();
			mButtonClose.SetParent(mDialog);
		}
		base.SepiaUnder = true;
		base.MarkDirtyRecursive();
	}

	/// <summary>
	/// Gamepad input code 6, the one whose glyph is drawn, closes the dialog like Escape and the
	/// close button.
	/// </summary>
	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
		if (e == null)
		{
			return;
		}
		if (e.ConsumeMatchingGamepadEvent(this, 6, true, true))
		{
			DoClose();
			return;
		}
	}

	public override void TransitionOut()
	{
		TransitionOut(mDialog);
	}

	/// <summary>
	/// Lays out before the transition starts, then subscribes to input mode and prompt art changes;
	/// HandleRemovedFromStage removes both handlers.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
		TransitionIn(mDialog);
		FInputManager.AddOnInputModeChanged(new Action<bool>(OnInputModeChanged));
		FInputManager.AddOnPromptArtChanged(new Action(OnPromptArtChanged));
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		FInputManager.RemoveOnInputModeChanged(new Action<bool>(OnInputModeChanged));
		FInputManager.RemoveOnPromptArtChanged(new Action(OnPromptArtChanged));
	}

	/// <summary>
	/// Selects Standard for gamepad or clears the selection for mouse, updates the description,
	/// then relays out so the close controls match the new mode.
	/// </summary>
	protected void OnInputModeChanged(bool gamepad)
	{
		if (gamepad)
		{
			mButtons.SetSelectedButton(mDifficultyStandardButton, false, true);
		}
		else
		{
			mButtons.ClearSelectedButton(true);
		}
		SyncDifficultyLabel();
		LayoutPage();
	}

	protected void OnPromptArtChanged()
	{
		string smallGlyph = FInputManager.Instance.GetSmallGlyph(6, FInputManager.RewiredPlayerForHumanPlayerA);
		mCloseGlyph.SetSprite(smallGlyph);
	}

	/// <summary>
	/// Empty override with no base call, so the base per-frame update does not run for this page.
	/// </summary>
	protected override void HandleUpdate()
	{
	}

	public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
	{
		if (e == null)
		{
			return;
		}
		if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape, EventModifiers.None, true, true))
		{
			DoClose();
			return;
		}
	}

	protected void HandleCloseButton(FUIButton button)
	{
		DoClose();
	}

	/// <summary>
	/// Shared by the close button, Escape and gamepad code 6: plays the click sound, then animates
	/// mDialog out.
	/// </summary>
	protected void DoClose()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut();
	}

	protected void HandleEasyButton(FUIButton button)
	{
		StartGame(FWorld.GameDifficultyLevel.Easy);
	}

	protected void HandleStandardButton(FUIButton button)
	{
		StartGame(FWorld.GameDifficultyLevel.Standard);
	}

	protected void HandleHardButton(FUIButton button)
	{
		StartGame(FWorld.GameDifficultyLevel.Hard);
	}

	/// <summary>
	/// Percentages come from the GameVariables multipliers times 100, truncated by the int cast: a
	/// multiplier of 1.5 gives 150 and 0.333 gives 33. Standard keeps 100 and 100. The enum value
	/// itself is passed as the difficulty level.
	/// </summary>
	protected void StartGame(FWorld.GameDifficultyLevel selectedDifficulty)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Drops the highlight before leaving the page.
		mButtons.ClearSelectedButton(true);
		int dataValue = (int)selectedDifficulty;
		new FGameStateVariable();
		// Difficulty values are stored only when PlayerMeta exists; otherwise play starts without
		// them.
		if (FApp.PlayerMeta != null)
		{
			int eh = 100;
			int ed = 100;
			switch (selectedDifficulty)
			{
			case FWorld.GameDifficultyLevel.Easy:
				eh = (int)(ValvaVia.FMeta.GameVariables.EasyHealthMultiplier * 100f);
				ed = (int)(ValvaVia.FMeta.GameVariables.EasyDamageMultiplier * 100f);
				break;
			case FWorld.GameDifficultyLevel.Hard:
				eh = (int)(ValvaVia.FMeta.GameVariables.HardHealthMultiplier * 100f);
				ed = (int)(ValvaVia.FMeta.GameVariables.HardDamageMultiplier * 100f);
				break;
			}
			FApp.PlayerMeta.SetDifficultyLevelGSVs(dataValue, eh, ed);
		}
		if (FApp.SoundManager != null)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
		}
		else
		{
			if (FApp.HUD?.PageMainMenu != null)
			{
				FApp.HUD.PageMainMenu.ResetDataAndPlay(false);
			}
		}
		// New game plus starts only when there is no PlayerData or PlayerData reports it
		// available; in any other case the method simply returns.
		if (NewGamePlusMode)
		{
			if (FApp.PlayerData == null || FApp.PlayerData.NewGamePlusAvailable)
			{
				if (FApp.HUD?.PageMainMenu != null)
				{
					FApp.HUD.PageMainMenu.StartNewGamePlus();
				}
			}
			return;
		}
		else
		{
			if (FApp.HUD?.PageMainMenu != null)
			{
				FApp.HUD.PageMainMenu.ResetDataAndPlay(false);
			}
			return;
		}
	}

	/// <summary>
	/// In mouse mode on non-mobile platforms, the first hovered button in Easy, Standard, Hard
	/// order gives the index. On mobile, or with nothing hovered, the index stays -1 and the label
	/// is cleared. In gamepad mode the selection index is used.
	/// </summary>
	protected void SyncDifficultyLabel()
	{
		int index = -1;
		if (!FInputManager.GamepadMode)
		{
			if (!FApp.OnMobile())
			{
				if (mDifficultyEasyButton.Collider.IsHovered)
				{
					index = 0;
				}
				else
				{
					if (mDifficultyStandardButton.Collider.IsHovered)
					{
						index = 1;
					}
					else
					{
						if (mDifficultyHardButton.Collider.IsHovered)
						{
							index = 2;
						}
					}
				}
			}
		}
		else
		{
			index = mButtons.SelectedButtonIndex;
		}
		SyncDifficultyLabelByIndex(index);
	}

	/// <summary>
	/// Indices 0 to 2 map to the three descriptions; any other value, including -1, blanks the
	/// label.
	/// </summary>
	protected void SyncDifficultyLabelByIndex(int index)
	{
		switch (index)
		{
		case 0:
			mDifficultyLabel.Text = FLoc.GetString("Game.Difficulty.Easy.Description", false);
			break;
		case 1:
			mDifficultyLabel.Text = FLoc.GetString("Game.Difficulty.Standard.Description", false);
			break;
		case 2:
			mDifficultyLabel.Text = FLoc.GetString("Game.Difficulty.Hard.Description", false);
			break;
		default:
			mDifficultyLabel.Text = "";
			break;
		}
	}

	protected FUICollider mCollider;

	protected FNode mDialog;

	protected FSlicedSprite mBackground;

	protected FSlicedSprite mLine;

	protected FUIButton mButtonClose;

	protected FSprite mCloseGlyph;

	protected FLabel mCloseLabel;

	protected bool mNewGamePlusMode;

	protected FSprite mTitleBackground;

	protected FLabel mTitleText;

	protected FUIButtonSelectionNode mButtons;

	protected FNodeStack mDifficultyStack;

	protected FUIButtonSelection mDifficultyEasyButton;

	protected FUIButtonSelection mDifficultyStandardButton;

	protected FUIButtonSelection mDifficultyHardButton;

	protected FSlicedSprite mDescriptionBoxBackgorund;

	protected FLabel mDescriptionLabel;

	protected FLabel mDifficultyLabel;
}
