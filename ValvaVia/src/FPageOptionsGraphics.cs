/*
 * A modal dialog for graphics options: a resolution button that opens the resolution picker page,
 * and a full-screen toggle, with OK and Cancel below. The constructor builds the nodes and
 * registers the four buttons in mButtons in the order OK, Cancel, resolution, full screen, so
 * selection index 0 is OK. LayoutPage docks everything, calls SyncSettings and stacks the two
 * option buttons only when mobile buttons are not shown. While the page is on stage it follows
 * input-mode changes, and each update rewrites the resolution text and the toggle state to match
 * the live Screen values. OK stores the full-screen choice, saves player data and applies the
 * video mode; Cancel, Escape and gamepad button 6 only play a sound and close.
 */
using System;
using UnityEngine;

public class FPageOptionsGraphics : FUIPage
{
	public const float cToggleButtonOffset = 140;
	/// <summary>
	/// Text offset passed to SetText for every toggle made by AllocateToggle.
	/// </summary>
	public const float cToggleButtonTextOffset = -20;

	protected FNode mDialog;
	protected FLabel mTitle;
	protected FSlicedSprite mDialogBackground;
	protected FNodeStack mStack;
	protected FUIToggleButtonSelection mFullScreenButton;
	protected FUIButtonSelection mChangeResolutionButton;
	protected FUIButtonSelection mOkButton;
	protected FUIButtonSelection mCancelButton;

	/// <summary>
	/// Copied from player data in SyncSettings; HandleUpdate compares the live Screen size against
	/// the width and height to decide whether to rewrite the resolution text.
	/// </summary>
	protected int mDesiredResolutionWidth;
	protected int mDesiredResolutionHeight;
	protected int mDesiredRefreshRate;

	protected FUIButtonSelectionNode mButtons;

	/// <summary>
	/// Set in the constructor to 45% of screen width and 65% of height, for example 864 x 702 on a
	/// 1920 x 1080 screen.
	/// </summary>
	protected Vector2 mDialogSize = Vector2.zero;

	public FPageOptionsGraphics(string name)
		: base(name)
	{
		TransitionDialogInEaseType = GoEaseType.ExpoOut;
		TransitionDialogOutEaseType = GoEaseType.SineIn;
		TransitionDialogInTime = 0.25f;
		TransitionDialogOutTime = 0.15f;
		TransitionFadeInTime = 0.25f;
		TransitionFadeOutTime = 0.2f;
		TransitionStyle = TransitionStyles.Fade;

		Modal = true;
		SepiaUnder = true;

		mDialog = new FNode("DialogOptions");
		mDialog.SetParent(this);

		mDialogBackground = new FSlicedSprite("Dialog002.png", -1.0f);
		mDialogBackground.SetParent(mDialog);
		mDialogBackground.ExpandToFill(mDialog, 0, 0);

		mTitle = new FLabel("DefaultStyle", FLoc.GetString("GraphicsOptions"), 72.0f, true, true, false);
		mTitle.Color = FColorNames.Get("UI.Title");
		mTitle.SetParent(mDialogBackground);

		mStack = new FNodeStack("Stack", FNodeStack.Modes.HorizCenter, 32.0f);
		mStack.SetParent(mDialog);

		mButtons = new FUIButtonSelectionNode(Name + ".Button");
		mButtons.SetParent(this);
		// Clearing first makes the four AddSelectableNode calls below the only entries, in their
		// call order.
		mButtons.ClearSelectableNodes();

		mOkButton = AllocateButton("OkButton", HandleOkButton);
		mOkButton.SetBackground("Button001.png");
		mOkButton.SetParent(mDialog);
		mButtons.AddSelectableNode(mOkButton);

		mCancelButton = AllocateButton("CancelButton", HandleCancelButton);
		mCancelButton.SetBackground("Button001.png");
		mCancelButton.SetParent(mDialog);
		mButtons.AddSelectableNode(mCancelButton);

		// The resolution button and the toggle are not parented here; only LayoutPage places them,
		// by stacking them into mStack.
		mChangeResolutionButton = AllocateButton("Change Resolution", HandleChangeResolutionButton);
		mButtons.AddSelectableNode(mChangeResolutionButton);

		// The initial state comes from stored player data, but SyncSettings and HandleUpdate
		// overwrite it with Screen.fullScreen.
		mFullScreenButton = AllocateToggle("GraphicsOptions.FullScreen", FApp.PlayerData.FullScreen, HandleFullScreenButton);
		mButtons.AddSelectableNode(mFullScreenButton);

		mDialogSize = new Vector2(Futile.Screen.Width * 9.0f / 20.0f, Futile.Screen.Height * 0.65f);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		mDialog.DockInside(this, InnerDock.Center, mDialogSize);
		mDialogBackground.DockInside(mDialog, InnerDock.Center, mDialogSize);

		// OK and Cancel sit 214 to either side of center, 32 up from the dialog's bottom edge.
		mOkButton.DockInside(mDialog, InnerDock.South, 200.0f, 96.0f, 214.0f, 32.0f);
		mCancelButton.DockInside(mDialog, InnerDock.South, 200.0f, 96.0f, -214.0f, 32.0f);

		mTitle.DockInside(mDialogBackground, InnerDock.North, 984.0f, 72.0f, 0.0f, -32.0f);

		// Runs before stacking, so the resolution text and the toggle state are current when the
		// buttons are placed.
		SyncSettings();

		// The stack spans from 64 inside the dialog's sides and 64 below the title down to 192
		// above the bottom edge, which clears the 96-high OK/Cancel row docked 32 up.
		mStack.DockCustom(mDialogBackground, HorizSide.Left, 64.0f, mDialogBackground, HorizSide.Right, -64.0f, mTitle, VertSide.Bottom, -64.0f, mDialogBackground, VertSide.Bottom, 192.0f);
		// Emptied on every layout so that repeated LayoutPage calls do not stack the same buttons
		// twice.
		mStack.ClearStack(false);

		if(!FApp.HUD.ShowMobileButtons())
		{
			LayoutAndStackButton(mChangeResolutionButton, mStack);
			LayoutAndStackToggle(mFullScreenButton, mStack);
		}

		if (FInputManager.GamepadMode)
		{
			// In gamepad mode the OK button, index 0, gets the initial selection.
			mButtons.SetSelectedButton(0, false, true);
		}

		MarkDirtyRecursive();
	}

	public void LayoutAndStackSlider(FUISliderBar slider, FNodeStack stack)
	{
		stack.StackChild(slider, new Vector2(500, 64));
	}

	public void LayoutAndStackButton(FUIButton button, FNodeStack stack)
	{
		stack.StackChild(button, new Vector2(500, 96));
	}

	public FUIToggleButtonSelection AllocateToggle(string stringId, bool initialValue, Action<FUIButton> handler)
	{
		FUIToggleButtonSelection result = new FUIToggleButtonSelection("Button_" + stringId, 12);
		result.SetForeground("ButtonOn.png", true);
		result.SetForegroundUnchecked("ButtonOff.png");
		result.AddHandleRelease(handler);

		string text = FLoc.GetString(stringId);
		// If the localized lookup returns null or empty, the raw string id is shown instead.
		text = string.IsNullOrEmpty(text) ? stringId : text;
		result.SetText(text, "DefaultStyle", 36, 300.0f, true, FPageOptionsGraphics.cToggleButtonTextOffset);

		result.Checked = initialValue;

		return result;
	}

	public void LayoutAndStackToggle(FUIToggleButton button, FNodeStack stack)
	{
		// The toggle box is 64 x 64 with a 166 offset, leaving room for its text, which is
		// justified left and right.
		stack.StackChild(button, new Vector2(64, 64), new Vector2(166, 0));
		button.JustifyText(FNode.Sides.Left, FNode.Sides.Right);
	}

	protected void SyncSettings()
	{
		FPlayerData playerData = FApp.PlayerData;

		mDesiredResolutionWidth = playerData.ResolutionWidth;
		mDesiredResolutionHeight = playerData.ResolutionHeight;
		mDesiredRefreshRate = playerData.RefreshRate;

		if(mFullScreenButton != null)
		{
			mFullScreenButton.Checked = Screen.fullScreen;
		}

		if(mChangeResolutionButton != null)
		{
			// The text shows the live Screen width, height and refresh rate, not the desired
			// values copied just above.
			mChangeResolutionButton.SetText(FLoc.Format("GraphicsOptions.Resolution", new object[] { Screen.width, Screen.height, Screen.currentResolution.refreshRate }), "DefaultStyle", 36, 8);
		}
	}

	public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
	{
		if (e == null)
			return;

		// Escape closes the page the same way Cancel does, with a different sound set.
		if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape))
		{
				FApp.SoundManager.PlaySoundSet("UIButtonClose");
			TransitionOut(mDialog);
			return;
		}
	}

	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
		if (e == null)
			return;

		if (e.ConsumeMatchingGamepadEvent(this, 6))
		{
			FApp.SoundManager.PlaySoundSet("UIButtonClose");
			TransitionOut(mDialog);
			return;
		}
	}

	protected void OnInputModeChanged(bool gamepad)
	{
		if (gamepad)
		{
			mButtons.SetSelectedButton(0, false, true);
		}
	}

	protected void OnPromptArtChanged()
	{
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		FInputManager.AddOnInputModeChanged(OnInputModeChanged);
		FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);

		// Applied once right away, so a page opened in gamepad mode selects OK without waiting for
		// a mode change.
		OnInputModeChanged(FInputManager.GamepadMode);

		LayoutPage();

		SyncSettings();

		TransitionIn(mDialog);
		MarkDirtyRecursive();
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		// Removes the same two handlers added in HandleAddedToStage, so a page that leaves the
		// stage no longer reacts to input events.
		FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
		FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		//If button text is different than screen size, fix it.
		if (mChangeResolutionButton != null)
		{
			// The desired values change only in SyncSettings, so while Screen differs from them
			// this rewrites the text on every update.
			if (Screen.width != mDesiredResolutionWidth || Screen.height != mDesiredResolutionHeight)
			{
				mChangeResolutionButton.SetText(FLoc.Format("GraphicsOptions.Resolution", new object[] { Screen.width, Screen.height, Screen.currentResolution.refreshRate }));
			}
		}

		//If the full screen setting and the current are different, sync it.
		if (mFullScreenButton != null && Screen.fullScreen != mFullScreenButton.Checked)
		{
			mFullScreenButton.Checked = Screen.fullScreen;
		}
	}

	protected void HandleCancelButton(FUIButton button)
	{
			FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
	}

	protected void HandleChangeResolutionButton(FUIButton button)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageResolutionPicker, true, false);
	}

	protected void HandleFullScreenButton(FUIButton button)
	{
			FApp.SoundManager.PlaySoundSet("UIButton");
		// Applies the toggle's new state at once; HandleOkButton calls SetFullScreen again with
		// false as the second argument before saving.
		FApp.PlayerData.SetFullScreen(((FUIToggleButton)button).Checked, true);
	}

	/// <summary>
	/// Only this path saves player data and calls UpdateVideoMode; Cancel makes no PlayerData
	/// calls.
	/// </summary>
	protected void HandleOkButton(FUIButton button)
	{
			FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.PlayerData.SetFullScreen(mFullScreenButton.Checked, false);
		FApp.PlayerData.Save();
		FApp.UpdateVideoMode();
		TransitionOut(mDialog);
	}

	/// <summary>
	/// Returns a boxed bool for toggles, the slider value for slider bars, and null for any other
	/// node; toggles are tested first.
	/// </summary>
	protected object GetRelevantValue(FNode node)
	{
		FUIToggleButton toggleButton = node as FUIToggleButton;
		if (toggleButton != null)
		{
			return toggleButton.Checked;
		}

		FUISliderBar sliderBar = node as FUISliderBar;
		if (sliderBar != null)
		{
			return sliderBar.GetSliderValue();
		}

		return null;
	}
}
