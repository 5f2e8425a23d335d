/*
 * Builds a modal options dialog with three volume sliders and buttons that open the graphics and
 * controller-layout pages. Each audio change is written to both the player data and the sound
 * manager. The constructor creates every node once, and LayoutPage sizes the dialog from the
 * screen and restacks the controls into the left column each time it runs. Adding the page to the
 * stage lays it out, subscribes to input-mode and prompt-art changes, and pulls the current
 * volumes from the sound manager; removing it unsubscribes. The close button, Start and Escape all
 * transition the dialog out, and finishing that transition saves player data.
 */
using System;
using Rewired;
using TorneVik;
using UnityEngine;

public class FPageOptions : FUIPage {
    /// <summary>
    /// cMargin.y is the vertical gap both stacks leave between their children.
    /// </summary>
    public static readonly Vector2 cMargin = new Vector2(16.0f, 16.0f);
    public const float cToggleButtonTextOffset = -20.0f;
    public static readonly Vector2 cToggleButtonSize = new Vector2(64.0f, 64.0f);
    public const float cStackWidth = 500.0f;
    public static readonly Vector2 cTextButtonSize = new Vector2(400.0f, 96.0f);
    public static readonly Vector2 cSliderSize = new Vector2(400.0f, 96.0f);

	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FSlicedSprite mDialogBackground;
	protected FSprite mTitleBackground;
	protected FLabel mTitle;

	protected FUIButton mResetButton;
	protected FUIButton mCloseButton;
	protected FSprite mCloseGlyph;
	protected FLabel mCloseLabel;

	protected FUISliderBarSelection mMasterVolumeSlider;
	protected FUISliderBarSelection mFXVolumeSlider;
	protected FUISliderBarSelection mMusicVolumeSlider;
    protected FUIButtonSelection mOptionsGraphicsButton;
    protected FUIButtonSelection mControllerLayoutButton;
    
    protected FNodeStack mLeftStack, mRightStack;

   /// <summary>
   /// Ordered list of controls for gamepad and keyboard selection; index 0 is the master volume
   /// slider, the first node added after the list is cleared, and layout and stage entry both
   /// select it.
   /// </summary>
   protected FUIButtonSelectionNode mButtons  = null;
    
    public FPageOptions(string name) : base(name)
    {
        TransitionDialogInEaseType = GoEaseType.BackEaseOut;
        TransitionDialogOutEaseType = GoEaseType.BackEaseIn;
        TransitionDialogInTime = 0.5f;
        TransitionDialogOutTime = 0.1f;
        TransitionFadeInTime = 0.25f;
        TransitionFadeOutTime = 0.1f;
        Modal = true;

        TransitionStyle = TransitionStyles.Scale;
        SepiaUnder = true;

		// Full-screen collider under the dialog; it parents the selection node and is the docking
		// frame for the title strip and close button.
		mBackground = new FUICollider("Options");
		mBackground.SetParent(this);

        mDialog = new FNode("DialogOptions");
        mDialog.SetParent(this);

		mDialogBackground = new FSlicedSprite("Dialog002.png");
		mDialogBackground.SetParent(mDialog);

		mTitleBackground = new FSprite(Name + ".TitleBackground", "BlackSquare.png");
		mTitleBackground.SetParent(mDialog);
        mTitle = new FLabel("DefaultStyle", FLoc.GetString("Options.Ingame"), 72.0f);
        mTitle.Color = FColorNames.Get("UI.Title");
		mTitle.SetParent(mDialog);

		mCloseButton = new FUIButton("ButtonClose");
		mCloseButton.SetParent(mDialog);
		mCloseButton.SetBackground("ButtonClose.png");
		mCloseButton.AddHandleRelease(HandleBackButton);
        
		// Start-button glyph for player A, shown with the close label only in gamepad mode;
		// OnPromptArtChanged swaps its sprite when prompt art changes.
		mCloseGlyph = new FSprite(Name + ".CloseGlyph", FInputManager.Instance.GetSmallGlyph((int)GamepadButton.Start, FInputManager.RewiredPlayerForHumanPlayerA));
        mCloseGlyph.SetParent(mDialog);

		mCloseLabel = new FLabel(Name + ".CloseLabel", "DefaultStyle", FLoc.GetString("CloseButton"), 36.0f, true);
		mCloseLabel.Justify(FNode.Sides.Left, FNode.Sides.Right);
		mCloseLabel.SetParent(mDialog);

		mLeftStack = new FNodeStack("LeftStack", FNodeStack.Modes.Vertical, cMargin.y);
        mLeftStack.SetParent(mDialog);

		mRightStack = new FNodeStack("RightStack", FNodeStack.Modes.Vertical, cMargin.y);
        mRightStack.SetParent(mDialog);

		mButtons = new FUIButtonSelectionNode(Name + ".Button");
        mButtons.SetParent(mBackground);
        mButtons.ClearSelectableNodes();

        // The master and FX sliders set continuousUpdates to false, and their handlers each play a
        // "UIButton" sound. The music slider keeps the default of true, and its handler plays
        // nothing. Initial values come from player data, but SyncSettings later overwrites them
        // from the sound manager.
        mMasterVolumeSlider = AllocateSlider("MasterVolume", FApp.PlayerData.MasterVolume, HandleMasterVolumeChanged, continuousUpdates:false);
		mButtons.AddSelectableNode(mMasterVolumeSlider);

        mFXVolumeSlider = AllocateSlider("FXVolume", FApp.PlayerData.EffectVolume, HandleFXVolumeChanged, continuousUpdates:false);
		mButtons.AddSelectableNode(mFXVolumeSlider);

        mMusicVolumeSlider = AllocateSlider("MusicVolume", FApp.PlayerData.MusicVolume, HandleMusicVolumeChanged);
		mButtons.AddSelectableNode(mMusicVolumeSlider);

        mOptionsGraphicsButton = AllocateButton("GraphicsOptions", HandleGraphicsButton);
        mButtons.AddSelectableNode(mOptionsGraphicsButton);

        // Not added to mButtons here; LayoutPage adds it only in gamepad mode when a controller
        // sprite exists.
        mControllerLayoutButton = AllocateButton("ControllerLayoutButton", HandleControllerLayoutButton);
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        // Example: a 1920x1080 screen off iPhone X gives a 1344x756 dialog; on iPhone X the width
        // becomes 1536.
        Vector2 dialogSize = Futile.Screen.Size;
        if(FApp.OnIPhoneX()) {
            dialogSize.x *= 0.8f;
        } else {
            dialogSize.x *= 0.7f;
        }

        dialogSize.y *= 0.7f;

		mBackground.SetSize(Futile.Screen.Size);
        mBackground.DockInside(this, InnerDock.Center, dialogSize);

        mDialog.DockInside(this, InnerDock.Center, dialogSize);
		mDialogBackground.DockInside(mDialog, InnerDock.Center, dialogSize);

        int titleMargin = 12;
        // The title strip leaves room for a back button on each side plus four 12-unit margins,
        // e.g. 1344 - 48 - 2*BackButtonSize.x wide, and sits 24 units below the top of
        // mBackground.
        Vector2 titleBackSize = new Vector2(dialogSize.x - (titleMargin * 4) - (FUI.Buttons.BackButtonSize.x * 2), 80.0f);
        mTitleBackground.DockInside(mBackground, InnerDock.Top, titleBackSize, 0.0f, -titleMargin * 2);
        mTitle.DockInside(mTitleBackground, InnerDock.Center, titleBackSize);

		mCloseButton.DockInside(mBackground, InnerDock.TopLeft, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
        // Mirrors OnInputModeChanged so that a relayout keeps the close button hidden in gamepad
        // mode.
        if(FInputManager.GamepadMode) {
		    mCloseButton.Unparent();
        } else {
		    mCloseButton.SetParent(mDialog);
        }

		mCloseGlyph.DockInside(mDialog, InnerDock.TopLeft, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
		mCloseLabel.DockOutside(mCloseGlyph, OuterDock.Right, new Vector2(128.0f, FUI.Buttons.BackButtonSize.y), -8.0f);

        // Both stacks are 500 wide and as tall as the dialog minus the 80-unit title, the version
        // label and 72 units of margin. They sit 36 units plus the version label height above the
        // dialog bottom, and the right stack is shifted 250 along x. For a 756-high dialog the
        // height is 604 minus the version label height.
        mLeftStack.DockInside(mDialog, InnerDock.Bottom, cStackWidth, dialogSize.y - titleBackSize.y - FVersionLabel.cVersionLabelSize.y - (titleMargin * 6), 0.0f, FVersionLabel.cVersionLabelSize.y + (titleMargin * 3));
        // Cleared so that each layout restacks from an empty column instead of appending after
        // earlier children.
        mLeftStack.ClearStack(false);

        mRightStack.DockInside(mDialog, InnerDock.Bottom, cStackWidth, dialogSize.y - titleBackSize.y - FVersionLabel.cVersionLabelSize.y - (titleMargin * 6), 250.0f, FVersionLabel.cVersionLabelSize.y + (titleMargin * 3));
        mRightStack.ClearStack(false);

        // Call order sets the visual order: master, FX, music, then the optional controller
        // button, then graphics.
        LayoutAndStackSlider(mMasterVolumeSlider, mLeftStack);
        LayoutAndStackSlider(mFXVolumeSlider, mLeftStack);
        LayoutAndStackSlider(mMusicVolumeSlider, mLeftStack);

        // Removing first keeps repeated layouts from adding the button twice. It also drops the
        // button when gamepad mode ends or no controller sprite is available.
        mButtons.RemoveSelectableNode(mControllerLayoutButton);
        if (FInputManager.GamepadMode && !String.IsNullOrEmpty(FInputManager.Instance.GetControllerSprite(FInputManager.RewiredPlayerForHumanPlayerA))) {
            LayoutAndStackButton(mControllerLayoutButton, mLeftStack);
            mButtons.AddSelectableNode(mControllerLayoutButton);
        }

        LayoutAndStackButton(mOptionsGraphicsButton, mLeftStack);

        // Reselects index 0 after the selectable list may have changed above.
        mButtons.SetSelectedButton(0, false, true);
        MarkDirtyRecursive();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        LayoutPage();

        // These subscriptions are removed in HandleRemovedFromStage. The direct OnInputModeChanged
        // call applies the current mode without waiting for a change event.
        FInputManager.AddOnInputModeChanged(OnInputModeChanged);
        FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);
        OnInputModeChanged(FInputManager.GamepadMode);
        // Replaces the slider values taken from player data at construction with the sound
        // manager's live volumes.
        SyncSettings();

        FApp.SoundManager?.PlaySoundSet("UIPage.Open");
        TransitionIn(mDialog);

        mButtons.SetSelectedButton(0, false, true);
        MarkDirtyRecursive();
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        // Pairs with the subscriptions in HandleAddedToStage so that a page off the stage stops
        // reacting to input changes.
        FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
        FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
    }

    /// <summary>
    /// Builds a slider with a range of minValue..maxValue (0..1 by default) and a quantize step of
    /// -1 by default. The value is set before the handler is attached, so that initial set cannot
    /// reach the handler. The label uses the localized stringId, falling back to the raw id when
    /// the lookup gives null or empty.
    /// </summary>
    public static FUISliderBarSelection AllocateSlider(string stringId, float initialValue, Action<FUISliderBar, float> handler, bool continuousUpdates=true, float minValue = 0.0f, float maxValue = 1.0f, float quantizeValue = -1.0f)
    {
        FUISliderBarSelection slider = new FUISliderBarSelection("Slider_" + stringId);
        slider.SetSliderBar("ScrollBarGutter.png");
        slider.SliderBarColor = FColorNames.Get("UI.SliderBackground");
        slider.SetSliderButton("ScrollBarPip.png", 64.0f, 96.0f, Vector2.one);
        slider.MinValue = minValue;
        slider.MaxValue = maxValue;
        slider.QuantizeStep = quantizeValue;
        slider.ContinuousUpdates = continuousUpdates;
        slider.SetSliderValue(initialValue);
        slider.AddHandleSliderValueChanged(handler);

        string localizedStringOrStringId = FLoc.GetString(stringId);
        string sliderName = String.IsNullOrEmpty(localizedStringOrStringId) ? stringId : localizedStringOrStringId;
        FLabel nameLabel = new FLabel("DefaultStyle", sliderName, 36.0f);
        nameLabel.SetParent(slider);
        nameLabel.Color = FColorNames.Get("UI.Detail");
        nameLabel.ExpandToFill(slider);
        slider.SetLabel(nameLabel);

        return slider;
    }

    public void LayoutAndStackSlider(FUISliderBar slider, FNodeStack stack)
    {
        stack.StackChild(slider, cSliderSize);
    }

    /// <summary>
    /// The checked and unchecked foregrounds are ButtonOn and ButtonOff. The label uses the same
    /// localization fallback as the sliders and is shifted by cToggleButtonTextOffset. Checked is
    /// assigned after the release handler is attached.
    /// </summary>
    public FUIToggleButtonSelection AllocateToggle(string stringId, bool initialValue, Action<FUIButton> handler)
    {
        FUIToggleButtonSelection toggle = new FUIToggleButtonSelection("Button_" + stringId);
        toggle.SetForeground("ButtonOn.png", true);
        toggle.SetForegroundUnchecked("ButtonOff.png");
        toggle.AddHandleRelease(handler);

        string localizedStringOrStringId = FLoc.GetString(stringId);
        string buttonName = String.IsNullOrEmpty(localizedStringOrStringId) ? stringId : localizedStringOrStringId;
        toggle.SetText(buttonName, "DefaultStyle", 36.0f, 400.0f, true, cToggleButtonTextOffset);
        toggle.Checked = initialValue;

        return toggle;
    }

    public void LayoutAndStackToggle(FUIToggleButton button, FNodeStack stack)
    {
        // Reserves a 64x64 box offset 214 units along x, then justifies the toggle's text from the
        // left side against the right.
        stack.StackChild(button, cToggleButtonSize, new Vector2(214.0f, 0.0f));
        button.JustifyText(FNode.Sides.Left, FNode.Sides.Right);
    }

    public void LayoutAndStackButton(FUIButton button, FNodeStack stack)
    {
        stack.StackChild(button, cTextButtonSize);
    }

    /// <summary>
    /// Gamepad mode shows the Start glyph and label and hides the close button; keyboard and mouse
    /// mode does the reverse. Selection resets to index 0 only when switching into gamepad mode.
    /// </summary>
    protected void OnInputModeChanged(bool gamepad)
    {
        if (gamepad) {
            mCloseGlyph.SetParent(mDialog);
            mCloseLabel.SetParent(mDialog);
            mButtons.SetSelectedButton(0, false, true);
        } else {
            mCloseGlyph.Unparent();
            mCloseLabel.Unparent();
        }

        if (gamepad) {
		    mCloseButton.Unparent();
        } else {
		    mCloseButton.SetParent(mDialog);
        }
    }

    protected void OnPromptArtChanged()
    {
        string glyph = FInputManager.Instance.GetSmallGlyph((int)GamepadButton.Start, FInputManager.RewiredPlayerForHumanPlayerA);
        mCloseGlyph.SetSprite(glyph);
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        if (e == null) {
            return;
        }

        // Start closes the dialog with the "UIButtonClose" sound; Escape in HandleKeyEvent takes
        // the same path.
        if (e.ConsumeMatchingGamepadEvent(this, (int)GamepadButton.Start)) {
            FApp.SoundManager.PlaySoundSet("UIButtonClose");
            TransitionOut(mDialog);
            return;
        }
    }

    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null) {
            return;
        }

        if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape)) {
            FApp.SoundManager.PlaySoundSet("UIButtonClose");
            TransitionOut(mDialog);
            return;
        }
    }

    protected void HandleBackButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIPage.Close");
        TransitionOut(mDialog);
    }

	/// <summary>
	/// Toggles music between silence and FSoundManager.DefaultMusicVolume: at 0.6 it becomes 0, and
	/// at 0 it returns to the default. The sound manager and player data both get the new value.
	/// </summary>
	protected void HandleMusicVolumeButton(FUIButton button)
	{
        float volume = FSoundManager.DefaultMusicVolume;

        if(FApp.SoundManager.MusicVolume > 0.0f) {
            volume = 0.0f;
        }

        FApp.SoundManager.MusicVolume = volume;
        FApp.PlayerData.MusicVolume   = volume;

        FApp.SoundManager.PlaySoundSet("UIButton");
	}

	protected void HandleDebugButton(FUIButton button)
	{
	}

    protected void HandleControllerLayoutButton(FUIButton button)
    {
		FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageControllerLayout);
    }

    protected void HandleGraphicsButton(FUIButton button)
    {
		FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageOptionsGraphics);
    }

    protected override void OnCompleteTransitionOut(AbstractGoTween tween)
    {
        // Saving before the base completion makes volume changes from this page persist once the
        // dialog finishes closing.
        FApp.PlayerData.Save();
        base.OnCompleteTransitionOut(tween);
    }

    public void SyncSettings()
    {
		FPlayerData playerData = FApp.PlayerData;
		FSoundManager soundManager = FApp.SoundManager;

		// Each slider is skipped if null; values come from the sound manager, not from player
		// data.
		if(mMasterVolumeSlider != null)
        {
			mMasterVolumeSlider.SetSliderValue(soundManager.MasterVolume);
        }

		if(mFXVolumeSlider != null)
        {
			mFXVolumeSlider.SetSliderValue(soundManager.EffectVolume);
        }

		if(mMusicVolumeSlider != null)
        {
			mMusicVolumeSlider.SetSliderValue(soundManager.MusicVolume);
        }
    }

    /// <summary>
    /// Writes player data and the sound manager together so the stored and live values match; the
    /// disk save waits for OnCompleteTransitionOut.
    /// </summary>
    public void HandleMasterVolumeChanged(FUISliderBar sliderBar, float sliderValue)
    {
        FApp.PlayerData.MasterVolume = sliderValue;
        FApp.SoundManager.MasterVolume = sliderValue;
        FApp.SoundManager.PlaySoundSet("UIButton");
    }

    public void HandleFXVolumeChanged(FUISliderBar sliderBar, float sliderValue)
    {
        FApp.PlayerData.EffectVolume = sliderValue;
        FApp.SoundManager.EffectVolume = sliderValue;
        FApp.SoundManager.PlaySoundSet("UIButton");
    }

    public void HandleMusicVolumeChanged(FUISliderBar sliderBar, float sliderValue)
    {
        FApp.PlayerData.MusicVolume = sliderValue;
        FApp.SoundManager.MusicVolume = sliderValue;
    }

    protected void HandleShowControlUnitHitpointBarButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.PlayerData.ShowControlUnitHitpointBar = !FApp.PlayerData.ShowControlUnitHitpointBar;
    }
}
