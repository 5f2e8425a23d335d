/*
 * Shows the full-screen game over page with a title and details set through SetData, a rotating
 * gameplay tip, and Continue and Quit buttons. When added to the stage it lays out, then runs a
 * staged fade-in that enables the buttons only after a delay through AllowButtonPress. Until then,
 * a full-screen collider kept on top and the mAllowButtonPress checks block every press. Continue
 * and Quit first run optional callbacks set by SetContinueFunc and SetQuitFunc; without a handling
 * callback, Continue reloads the current save, and Quit asks for confirmation and then quits the
 * app. The callbacks are cleared on removal, so callers must set them each time the page is shown.
 */
using System;
using UnityEngine;

public class FPageGameOver : FUIPage
{

	/// <summary>
	/// Builds the node tree; both buttons shift their prompt glyph left by the Continue button's
	/// glyph width.
	/// </summary>
	public FPageGameOver(string name) : base(name)
	{
		SetDefaultTransitionInFade();
		base.Modal = true;
		// Full-screen collider that stays above the buttons until AllowButtonPress moves it to the
		// bottom.
		mBackgroundCollider = new FUICollider("PageGameOverCollider", false);
		mBackgroundCollider.SetParent(this);
		mDialog = new FNode("PageGameOverDialog");
		mDialog.SetParent(this);
		mBackground = new FSprite("BlackSquare.png");
		mBackground.SetParent(mDialog);
		mLogo = new FSprite("MainBackground.png");
		mLogo.SetParent(mDialog);
		mTitleLabel = new FLabel("DefaultStyle", "", 64f, true, true, false);
		mTitleLabel.Color = FColorNames.Get("UI.Title");
		mTitleLabel.Justify(FNode.Sides.Center, FNode.Sides.Down);
		mTitleLabel.SetParent(mDialog);
		mDetailsLabel = new FLabel("DefaultStyle", "", 36f, true, true, false);
		mDetailsLabel.Color = FColorNames.Get("UI.Detail");
		mDetailsLabel.Justify(FNode.Sides.Center, FNode.Sides.Up);
		mDetailsLabel.Wrap = true;
		mDetailsLabel.SetParent(mDialog);
		mTipLabel = new FLabel("DefaultStyle", "", 36f, true, true, false);
		mTipLabel.Color = FColorNames.Get("UI.Detail");
		mTipLabel.Wrap = true;
		mTipLabel.SetParent(mDialog);
		mSelectionNode = new FUIButtonSelectionNode(base.Name + ".SelectionNode");
		mSelectionNode.SetParent(mDialog);
		mSelectionNode.SelectedButtonScale = 1.05f;
		mSelectionNode.SelectedButtonLabelColor = FColorNames.Get("UI.SelectedButtonForeground");
		mSelectionNode.UnselectedButtonLabelColor = FColorNames.Get("UI.UnselectedButtonForeground");
		mButtonNode = new FNode(base.Name + ".ButtonNode");
		mButtonNode.SetParent(mDialog);
		mContinueButton = new FUIButtonSelection(base.Name + ".ContinueButton", 12);
		mContinueButton.SetParent(mButtonNode);
		mContinueButton.AddHandleRelease(new Action<FUIButton>(HandleContinueButton));
		mContinueButton.SetText(FLoc.GetString("GameOverContinue", false), "DefaultStyle", 64f, 8f);
		mContinueButton.PromptGlyphOffset = new Vector2(-mContinueButton.PromptGlyphSize.x, 0f);
		mQuitButton = new FUIButtonSelection(base.Name + ".QuitButton", 12);
		mQuitButton.SetParent(mButtonNode);
		mQuitButton.AddHandleRelease(new Action<FUIButton>(HandleQuitButton));
		mQuitButton.SetText(FLoc.GetString("GameOverQuit", false), "DefaultStyle", 64f, 8f);
		mQuitButton.PromptGlyphOffset = new Vector2(-mContinueButton.PromptGlyphSize.x, 0f);
	}

	/// <summary>
	/// Background scales to fill the screen height from a 1920x1080 reference; e.g. on a 1280x720
	/// screen the scale is 720/1080 ≈ 0.667, giving 1280x720. On very wide screens the texture's
	/// own size is used and scaled to the screen width instead.
	/// </summary>
	public override void LayoutPage()
	{
		Vector2 vector = new Vector2(1920f, 1080f);
		if (FApp.OnVeryWideScreen())
		{
			vector = new Vector2(mBackground.TextureRect.width, mBackground.TextureRect.height);
		}
		float num = Futile.Screen.Height / vector.y;
		if (FApp.OnVeryWideScreen())
		{
			num = Futile.Screen.Width / vector.x;
		}
		Vector2 v = new Vector2(400f, 80f);
		base.LayoutPage();
		mBackgroundCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);
		mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);
		mBackground.DockInside(mDialog, InnerDock.Center, vector * num, 0f, 0f);
		mLogo.DockInside(mDialog, InnerDock.Center, new Vector2(1024f, 1024f), 300f, 0f);
		mTitleLabel.DockInside(mDialog, InnerDock.Center, 500f, 192f, -500f, 300f);
		mDetailsLabel.DockOutside(mTitleLabel, OuterDock.Up, 500f, 256f, 0f, -32f);
		mTipLabel.DockCustom(mLogo, HorizSide.LeftOfLeft, 0f, mLogo, HorizSide.RightOfRight, 0f, mLogo, VertSide.BotOfBot, 200f, mLogo, VertSide.BotOfBot, 0f);
		// Holds two 80-high buttons with a 12 gap: 80*2 + 12 = 172.
		mButtonNode.DockOutside(mTitleLabel, OuterDock.Up, v.x, v.y * 2f + 12f, 0f, -500f);
		mContinueButton.DockInside(mButtonNode, InnerDock.Top, v, 0f, 0f);
		mQuitButton.DockOutside(mContinueButton, OuterDock.Up, v, 0f, -12f);
		// Keeps the blocking collider on top if a relayout happens before the buttons unlock.
		if (!mAllowButtonPress)
		{
			mBackgroundCollider.MoveToTop();
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
		TransitionIn(mDialog);
		// Locks the buttons on every show; the delayed AllowButtonPress action queued in
		// TransitionIn unlocks them.
		mAllowButtonPress = false;
		FInputManager.AddOnInputModeChanged(new Action<bool>(OnInputModeChanged));
		// Hooks HandleUpdate into the per-frame signal for tip rotation; HandleRemovedFromStage
		// unhooks it.
		Futile.Instance.AddSignalUpdate(new Action(HandleUpdate));
		if (FApp.World != null)
		{
			FApp.World.RequestPauseGame(false);
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		FInputManager.RemoveOnInputModeChanged(new Action<bool>(OnInputModeChanged));
		Futile.Instance.RemoveSignalUpdate(new Action(HandleUpdate));
		// Callbacks do not survive removal.
		mContinueFunc = null;
		mQuitFunc = null;
	}

	/// <summary>
	/// GameTipChangeTime starts at DateTime.MinValue, so a tip appears on the first update, then
	/// changes every 10 seconds. If no tip is returned, the time is not advanced and the next frame
	/// tries again.
	/// </summary>
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (DateTime.UtcNow > GameTipChangeTime)
		{
			FTip randomTip = FTipManager.GetRandomTip();
			if (randomTip != null)
			{
				mTipLabel.Text = randomTip.Details;
				GameTipChangeTime = DateTime.UtcNow + GameTipMinTimeSpan;
			}
		}
	}

	public void SetData(string info, string details)
	{
		mTitleLabel.Text = info;
		mDetailsLabel.Text = details;
	}

	/// <summary>
	/// Maps a death type to localized title and details. None falls back to the buddy text or the
	/// player text by isBuddyOrEscort. Values not listed leave the labels unchanged.
	/// </summary>
	public void SetData(FAttackInfo.DeathTypes deathType, bool isBuddyOrEscort)
	{
		switch (deathType)
		{
		case FAttackInfo.DeathTypes.OutOfTime:
			SetData(FLoc.GetString("GameOver.OutOfTime", false), FLoc.GetString("GameOver.OutOfTime.Details", false));
			break;
		case FAttackInfo.DeathTypes.AlarmTimer:
			SetData(FLoc.GetString("GameOver.Alarm", false), FLoc.GetString("GameOver.Alarm.Details", false));
			break;
		case FAttackInfo.DeathTypes.ChaseFail:
			SetData(FLoc.GetString("GameOver.Chase", false), FLoc.GetString("GameOver.Chase.Details", false));
			break;
		case FAttackInfo.DeathTypes.Died:
			SetData(FLoc.GetString("GameOver.YouDied", false), FLoc.GetString("GameOver.YouDied.Details", false));
			break;
		case FAttackInfo.DeathTypes.BuddyDied:
			SetData(FLoc.GetString("GameOver.BuddyDied", false), FLoc.GetString("GameOver.BuddyDied.Details", false));
			break;
		case FAttackInfo.DeathTypes.None:
			if (isBuddyOrEscort)
			{
				SetData(FLoc.GetString("GameOver.BuddyDied", false), FLoc.GetString("GameOver.BuddyDied.Details", false));
			}
			else
			{
				SetData(FLoc.GetString("GameOver.YouDied", false), FLoc.GetString("GameOver.YouDied.Details", false));
			}
			break;
		}
	}

	/// <summary>
	/// Gamepad mode selects the first button and mouse mode clears the selection, then the page
	/// relays out.
	/// </summary>
	protected void OnInputModeChanged(bool gamepad)
	{
		if (gamepad)
		{
			mSelectionNode.SetSelectedButton(0, false, true);
		}
		else
		{
			mSelectionNode.ClearSelectedButton(false);
		}
		LayoutPage();
	}

	public void SetContinueFunc(Func<bool> f)
	{
		mContinueFunc = f;
	}

	public void SetQuitFunc(Func<bool> f)
	{
		mQuitFunc = f;
	}

	/// <summary>
	/// Ignored until unlocked. A continue callback returning true means it handled the press.
	/// Otherwise the selection is cleared and the current save is reloaded, passing the new game
	/// plus flag, which is false when PlayerMeta is null.
	/// </summary>
	protected void HandleContinueButton(FUIButton button)
	{
		if (!mAllowButtonPress)
		{
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		if (mContinueFunc != null && mContinueFunc())
		{
			return;
		}
		mSelectionNode.ClearSelectableNodes(true, false);
		bool isNewGamePlus = FApp.PlayerMeta?.IsNewGamePlus ?? false;
		FFateSaveGameManager.LoadAndStartCurrentGame(true, isNewGamePlus);
	}

	protected void HandleQuitButton(FUIButton button)
	{
		if (!mAllowButtonPress)
		{
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Asks for confirmation; the Yes callback runs the parameterless overload that does the
		// quitting.
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("PagePause.QuitGameTitle", false), FLoc.GetString("PagePause.QuitGameDescription", false), FLoc.GetString("YesButton", false), delegate()
		{
			HandleQuitButton();
		}, FLoc.GetString("NoButton", false), null, delegate()
		{
			HandleQuitButton();
		}, null, FUIPage.TransitionStyles.Right, FPageOkDialog.AndroidBackButtonType.Button1, false);
	}

	/// <summary>
	/// Rechecks the lock because this runs later from the dialog. It runs the quit callback,
	/// ignoring its result, then quits the app.
	/// </summary>
	protected void HandleQuitButton()
	{
		if (!mAllowButtonPress)
		{
			return;
		}
		if (mQuitFunc != null)
		{
			mQuitFunc();
		}
		mSelectionNode.ClearSelectableNodes(true, false);
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.QuitGame();
	}

	/// <summary>
	/// Timeline: the logo fades to 0.7 alpha over 1s; the title waits 0.75s and fades in over 0.5s;
	/// the details wait 1.25s and fade over 0.5s. The button node stays at alpha 0 until 0.75 + 0.5
	/// + 1.25 = 2.5s, when AllowButtonPress runs.
	/// </summary>
	protected override void TransitionIn(FNode dialog)
	{
		mLogo.Alpha = 0f;
		mLogo.AddAction(new FEntityActionTweenPropertyToFloat(1f, "Alpha", 0.7f, GoEaseType.Linear));
		mTitleLabel.Alpha = 0f;
		float num = 0.75f;
		float secs = 0.5f;
		FEntityActionSpawn fentityActionSpawn = new FEntityActionSpawn(new FEntityAction[]
		{
			new FEntityActionTweenPropertyToFloat(secs, "Alpha", 1f, GoEaseType.Linear)
		});
		FEntityActionSequence a = new FEntityActionSequence(new FEntityAction[]
		{
			new FEntityActionDelay(num, false),
			fentityActionSpawn
		});
		mTitleLabel.AddAction(a);
		mDetailsLabel.Alpha = 0f;
		FEntityActionSequence a2 = new FEntityActionSequence(new FEntityAction[]
		{
			new FEntityActionDelay(num + 0.5f, false),
			new FEntityActionTweenPropertyToFloat(secs, "Alpha", 1f, GoEaseType.Linear)
		});
		mDetailsLabel.AddAction(a2);
		mButtonNode.Alpha = 0f;
		FEntityActionSequence a3 = new FEntityActionSequence(new FEntityAction[]
		{
			new FEntityActionDelay(num + secs + 1.25f, false),
			new FEntityActionCallMethod(new Action(AllowButtonPress), false)
		});
		mButtonNode.AddAction(a3);
		base.TransitionIn(dialog);
	}

	/// <summary>
	/// Shows the buttons, moves the blocking collider under them, rebuilds the selection as
	/// Continue (index 0) and Quit (index 1), selects Continue, and only then accepts presses.
	/// </summary>
	protected void AllowButtonPress()
	{
		mButtonNode.Alpha = 1f;
		mBackgroundCollider.MoveToBottom();
		mSelectionNode.ClearSelectableNodes(true, false);
		mSelectionNode.AddSelectableNode(mContinueButton);
		mSelectionNode.AddSelectableNode(mQuitButton);
		mSelectionNode.SetSelectedButton(0, false, true);
		mAllowButtonPress = true;
	}

	protected FUICollider mBackgroundCollider;

	protected FNode mDialog;

	protected FSprite mBackground;

	protected FSprite mLogo;

	protected FLabel mTitleLabel;

	protected FLabel mDetailsLabel;

	protected FLabel mTipLabel;

	protected FNode mButtonNode;

	protected FUIButtonSelection mContinueButton;

	protected FUIButtonSelection mQuitButton;

	protected FUIButtonSelectionNode mSelectionNode;

	/// <summary>
	/// Minimum time a tip stays on screen: 10 seconds.
	/// </summary>
	protected TimeSpan GameTipMinTimeSpan = new TimeSpan(0, 0, 10);

	protected DateTime GameTipChangeTime = DateTime.MinValue;

	protected bool mAllowButtonPress;

	protected Func<bool> mContinueFunc;

	protected Func<bool> mQuitFunc;
}
