/*
 * Builds and runs the pre-game options panel: a dialog background with a close control, a left
 * stack of navigation buttons, a right stack of three volume sliders, and a selection node that
 * lists the same widgets in stacking order for gamepad navigation. The constructor creates every
 * widget once. LayoutContent, which OnSetMode reruns, re-docks the panel, empties the stacks and
 * refills them through LayoutUnifiedOptions. Input-mode and prompt-art callbacks are attached on
 * stage entry and removed on exit; they switch between the clickable close button and the
 * glyph-plus-label prompt. Volume handlers write to both player data and the sound manager, and
 * player data is saved once the panel has finished transitioning out.
 */
using System;
using UnityEngine;

public class FPagePregameOptions : FPageTabbed
{
    protected FSlicedSprite mContentsBackground;
    protected FUISliderBarSelection mMasterVolumeSlider;
    protected FUISliderBarSelection mFXVolumeSlider;
    protected FUISliderBarSelection mMusicVolumeSlider;
    protected FUIButtonSelection mControllerLayoutButton;
    protected FUIButtonSelection mAboutButton;
    protected FUIButtonSelection mCreditsButton;
    protected FUIButtonSelection mRestorePurchasesButton;
    protected FUIButtonSelection mRestartChapterButton;
    protected FNodeStack mLeftStack;
    protected FNodeStack mRightStack;
    protected FNodeStack mCenterStack;
    protected int mModeGameplay = -1;
    protected int mModeAccount = -1;
    protected int mModeMisc = -1;
    public const float cToggleButtonTextOffset = -20f;
    public static readonly Vector2 cMargin = new Vector2(16f, 16f);
    public static readonly Vector2 cToggleButtonSize = new Vector2 (64f, 64f);
    public static readonly Vector2 cTextButtonSize = new Vector2 (400f, 96f);
    public const float cStackWidth = 500f;
    public const float cStackPlacementWidthMultiplier = 0.55f;
    public static readonly Vector2 cStackOffset = new Vector2 (0.0f, -272f);

    protected FUIButtonSelection mOptionsGraphicsButton;
    protected FUIButton mCloseButton;
    protected FSprite mCloseGlyph;
    protected FLabel mCloseLabel;
    protected FUIButtonSelectionNode mSelectables;
    
    public FPagePregameOptions (string name)
    : base(name)
    {
        SepiaUnder = true;
        
        // create background

        mContentsBackground = new FSlicedSprite ((string) (Name + ".Background"), (string) "Dialog002.png", -1f);
        mContentsBackground.SetParent((FNode) mContents);
        
        
        
        // create close button

        mCloseButton = new FUIButton((string) (Name + ".CloseButton"));
        mCloseButton.SetParent((FNode) mContentsBackground);
        mCloseButton.SetBackground("ButtonClose.png");
        // Releasing the close button plays the close sound and transitions mContents out; the save
        // happens later, in OnCompleteTransitionOut.
        mCloseButton.AddHandleRelease(new System.Action<FUIButton>(HandleCloseButton));

        // closeGlyph
        
        mCloseGlyph = new FSprite(Name + ".CloseGlyph", FInputManager.Instance.GetSmallGlyph((int) eInput.Cancel, FInputManager.RewiredPlayerForHumanPlayerA));
        mCloseGlyph.SetParent((FNode) mContentsBackground);
        
        // closeLabel
        
        mCloseLabel = new FLabel(Name + ".CloseLabel", "DefaultStyle", FLoc.GetString("CloseButton"), 36f, true);
        mCloseLabel.Justify(FNode.Sides.Left, FNode.Sides.Center);
        mCloseLabel.SetParent((FNode) mContentsBackground);

        // create stacks
        
        mLeftStack = new FNodeStack ("LeftStack", FNodeStack.Modes.TopToBottom, FPagePregameOptions.cMargin.y);
        mLeftStack.SetParent (mContents);
        
        mRightStack = new FNodeStack("RightStack", FNodeStack.Modes.TopToBottom, FPagePregameOptions.cMargin.y);
        mRightStack.SetParent (mContents);
        
        mCenterStack = new FNodeStack("CenterStack", FNodeStack.Modes.TopToBottom, FPagePregameOptions.cMargin.y);
        mCenterStack.SetParent (mContents);
        
        // create buttons

        mMasterVolumeSlider = FPageOptions.AllocateSlider("MasterVolume", FApp.PlayerData.MasterVolume, new System.Action<FUISliderBar, float>(HandleMasterVolumeChanged));
        mFXVolumeSlider = FPageOptions.AllocateSlider("FXVolume", FApp.PlayerData.EffectVolume, new System.Action<FUISliderBar, float>(HandleFXVolumeChanged));
        mMusicVolumeSlider = FPageOptions.AllocateSlider("MusicVolume",  FApp.PlayerData.MusicVolume, new System.Action<FUISliderBar, float>(HandleMusicVolumeChanged), true);
        mOptionsGraphicsButton = AllocateButton("PregameOptions.ButtonGraphics", new System.Action<FUIButton>(HandleOptionsGraphicsButton));
        mControllerLayoutButton = AllocateButton("ControllerLayoutButton", new System.Action<FUIButton>(HandleControllerLayoutButton));

        // Buttons are only allocated here; they are placed into a stack, or left out, each time
        // LayoutUnifiedOptions runs.
        mAboutButton = AllocateButton ("About", new System.Action<FUIButton> (this.HandleAboutButton));
        mCreditsButton = AllocateButton ("Credits", new System.Action<FUIButton> (this.HandleCreditsButton));

        mRestorePurchasesButton = AllocateButton("RestorePurchases", new System.Action<FUIButton>(HandleRestorePurchasesButton));


        mRestartChapterButton = AllocateButton("RestartChapterButton", new System.Action<FUIButton>(HandleRestartChapterButton));
                
        // selectables
        
        mSelectables = new FUIButtonSelectionNode(Name + ".Selectables");
        mSelectables.SetParent((FNode)this);
    
        

        // Called here to set the chapter-numbered label text; its return value matters only in
        // LayoutUnifiedOptions, which uses it to decide whether the button is stacked.
        UpdateRestartChapterButton();
    }
    
    protected override void AddTabs()
    {
    }
    
    protected override void LayoutContent()
    {
        // Snapshot of the contents size; it sizes the background and gives every stack a height of
        // contents height minus 32.
        Vector2 mxyz = new Vector2 (this.mContentsSize.x, this.mContentsSize.y);
        this.mContentsBackground.DockInside ((FNode) this.mContents, FNode.InnerDock.Top, mxyz);

        this.mCloseButton.DockInside((FNode) mContentsBackground, FNode.InnerDock.TopRight, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
        
        // Mirrors the switch in OnInputModeChanged so that a re-layout in gamepad mode does not
        // reattach the mouse close button.
        if (FInputManager.GamepadMode)
            mCloseButton.Unparent();
        else
            mCloseButton.SetParent((FNode) mContentsBackground);
        
        mCloseGlyph.DockInside((FNode) mContentsBackground, FNode.InnerDock.TopRight, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
        
        mCloseLabel.DockOutside((FNode) mCloseGlyph, FNode.OuterDock.Left, new Vector2 (128f, FUI.Buttons.BackButtonSize.y), -8f);
        
        // Pushes the sound manager's current volumes into the sliders before they are restacked.
        SyncSettings();

        // common games offset math between the two stack orientations 
        float commonGameOffsetMath = 100.0f;

        // Stacks are 500 wide, centred on the background and shifted horizontally by -275, +275
        // and 0. All share a vertical offset of -272 + 100 = -172.
        this.mLeftStack.DockInside ((FNode) this.mContentsBackground, FNode.InnerDock.Middle, FPagePregameOptions.cStackWidth, mxyz.y - 32.0f, -275.0f + cStackOffset.x, FPagePregameOptions.cStackOffset.y + commonGameOffsetMath);
        // Emptying each stack before LayoutUnifiedOptions refills it keeps repeated LayoutContent
        // calls from stacking the same widgets again.
        this.mLeftStack.ClearStack (false);
        

        this.mRightStack.DockInside((FNode) this.mContentsBackground, FNode.InnerDock.Middle, FPagePregameOptions.cStackWidth, mxyz.y - 32.0f, 275.0f + cStackOffset.x, FPagePregameOptions.cStackOffset.y + commonGameOffsetMath);
        this.mRightStack.ClearStack(false);

        this.mCenterStack.DockInside((FNode) this.mContentsBackground, FNode.InnerDock.Middle, FPagePregameOptions.cStackWidth, mxyz.y - 32.0f, cStackOffset.x, FPagePregameOptions.cStackOffset.y + commonGameOffsetMath);
        this.mCenterStack.ClearStack(false);


        
        LayoutUnifiedOptions();

    }
    
    
    /// <summary>
    /// Gamepad mode attaches the Cancel glyph and label, moves selection to index 0 (the first
    /// selectable added by LayoutUnifiedOptions, the controller layout button) and detaches the
    /// close button. Mouse mode does the reverse.
    /// </summary>
    protected void OnInputModeChanged(bool gamepad)
    {
        if (gamepad)
        {
            mCloseGlyph.SetParent((FNode) mContentsBackground);
            mCloseLabel.SetParent((FNode) mContentsBackground);
            mSelectables.SetSelectedButton(0, false, true);
        }
        else
        {
            mCloseGlyph.Unparent();
            mCloseLabel.Unparent();
        }
        
        
       
        if (gamepad)
            mCloseButton.Unparent();
        else
            mCloseButton.SetParent((FNode) mContentsBackground);
    }
    
    /// <summary>
    /// Re-queries the Cancel glyph so the prompt matches the current controller art.
    /// </summary>
    protected void OnPromptArtChanged()
    {
        string glyph = FInputManager.Instance.GetSmallGlyph((int) eInput.Cancel, FInputManager.RewiredPlayerForHumanPlayerA);
        mCloseGlyph.SetSprite(glyph);
    }


    /// <summary>
    /// Selection order is the order of AddSelectableNode calls: left stack top to bottom, then the
    /// sliders. Restart chapter is included only when UpdateRestartChapterButton returns true, and
    /// restore purchases only on mobile. For example, on desktop with no chapter started the list
    /// has seven entries: controller layout, graphics, about, credits, master, FX and music.
    /// </summary>
    protected void LayoutUnifiedOptions()
    {
        // Emptied first so the navigation list matches exactly what is stacked below.
        mSelectables.ClearSelectableNodes();
        
       // left stack
        
        LayoutAndStackButton(mControllerLayoutButton, mLeftStack);
        mSelectables.AddSelectableNode(mControllerLayoutButton);
        
        LayoutAndStackButton(mOptionsGraphicsButton, mLeftStack);
        mSelectables.AddSelectableNode(mOptionsGraphicsButton);

        if (UpdateRestartChapterButton())
        {
            LayoutAndStackButton(mRestartChapterButton, mLeftStack);
            mSelectables.AddSelectableNode(mRestartChapterButton);
        }

        
        LayoutAndStackButton(mAboutButton, mLeftStack);
        mSelectables.AddSelectableNode(mAboutButton);
        
        LayoutAndStackButton(mCreditsButton, mLeftStack);
        mSelectables.AddSelectableNode(mCreditsButton);
        
        
        if (FApp.OnMobile())
        {
            LayoutAndStackButton(mRestorePurchasesButton, mLeftStack);
            mSelectables.AddSelectableNode(mRestorePurchasesButton);
        }
        
        
       // right stack
        
        LayoutAndStackSlider(mMasterVolumeSlider, mRightStack);
        mSelectables.AddSelectableNode(mMasterVolumeSlider);
        
        LayoutAndStackSlider(mFXVolumeSlider, mRightStack);
        mSelectables.AddSelectableNode(mFXVolumeSlider);
        
        LayoutAndStackSlider(mMusicVolumeSlider, mRightStack);
        mSelectables.AddSelectableNode(mMusicVolumeSlider);
        
        // Restacking rebuilds the selectable list, so in gamepad mode the selection is reset to
        // the first entry.
        if (FInputManager.GamepadMode)
            mSelectables.SetSelectedButton(0, false, true);
        
        
    }
    
    
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // The current mode is applied straight after subscribing, because these callbacks fire
        // only on later changes.
        FInputManager.AddOnInputModeChanged(new System.Action<bool>(OnInputModeChanged));
        FInputManager.AddOnPromptArtChanged(new System.Action(OnPromptArtChanged));
        OnInputModeChanged(FInputManager.GamepadMode);
        SyncSettings();
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        // Removal passes new delegates of the same method and target; C# delegates with equal
        // target and method compare equal.
        FInputManager.RemoveOnInputModeChanged(new System.Action<bool>(OnInputModeChanged));
        FInputManager.RemoveOnPromptArtChanged(new System.Action(OnPromptArtChanged));
    }

    protected void HandleCloseButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        TransitionOut(mContents);
    }


    /// <summary>
    /// Any mode change relays out both the tabs and the whole content, which also rebuilds the
    /// stacks and selectables.
    /// </summary>
    protected override void OnSetMode(int oldMode, int currentMode)
    {
        this.LayoutTabs();
        this.LayoutContent();
    }
    
    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null)
            return;
        // Escape with no modifiers is consumed and behaves like the close button.
        if (e.ConsumeMatchingKeyEvent((FInputHandlerInterface) this, KeyCode.Escape, EventModifiers.None, true, true))
        {
            FApp.SoundManager.PlaySoundSet("UIButtonClose");
            TransitionOut(mContents);
        }
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        if (e == null)
            return;
        // The gamepad Cancel input closes the panel the same way as Escape and the close button.
        if (e.ConsumeMatchingGamepadEvent((FInputHandlerInterface) this, (int) eInput.Cancel))
        {
            FApp.SoundManager.PlaySoundSet("UIButtonClose");
            TransitionOut(mContents);
            return;
        }
    }

    public void LayoutAndStackSlider(FUISliderBar slider, FNodeStack stack)
    {
        // Sliders take FPageOptions' slider size, so they match the sliders on that page.
        stack.StackChild(slider, FPageOptions.cSliderSize);
    }

    public FUIToggleButtonSelection AllocateToggle(string stringId, bool initialValue, System.Action<FUIButton> handler)
    {
        FUIToggleButtonSelection toggle = new FUIToggleButtonSelection("Button_" + stringId);
        toggle.SetForeground("ButtonOn.png", true);
        toggle.SetForegroundUnchecked("ButtonOff.png");
        toggle.AddHandleRelease(handler);
        string s = FLoc.GetString(stringId);
        // The label falls back to the raw string id when localisation returns null or empty.
        string t = string.IsNullOrEmpty(s) ? stringId : s;
        toggle.SetText(t, "DefaultStyle", 36f, 400f, true, cToggleButtonTextOffset);
        toggle.Checked = initialValue;
        return toggle;
    }

    public void LayoutAndStackToggle(FUIToggleButton button, FNodeStack stack)
    {
        // Toggles are stacked at 64×64 with an extra (214, 0) vector. Their text is then
        // left-justified and centred vertically.
        stack.StackChild(button, cToggleButtonSize, new Vector2(214f, 0f));
        button.JustifyText(FNode.Sides.Left, FNode.Sides.Center);
    }

    public void LayoutAndStackButton(FUIButton button, FNodeStack stack)
    {
        // Every text button is stacked at a fixed 400×96, whatever its label length.
        stack.StackChild(button, cTextButtonSize);
    }

    protected void HandleMusicVolumeButton(FUIButton button)
    {
        // Works as a mute toggle: any volume above 0 becomes 0, and 0 becomes
        // FSoundManager.DefaultMusicVolume. The result goes to both the sound manager and player
        // data.
        float volume = (FApp.SoundManager.MusicVolume > 0.0f) ? 0.0f : FSoundManager.DefaultMusicVolume;
        FApp.SoundManager.MusicVolume = volume;
        FApp.PlayerData.MusicVolume = volume;
        FApp.SoundManager.PlaySoundSet("UIButton");
    }

    protected void HandleAboutButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageAbout);
    }

    protected void HandleRestorePurchasesButton(FUIButton button)
    {
    }

    protected void HandleCreditsButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageCredits, true, false);
    }

    /// <summary>
    /// Asks for confirmation. On Yes, it shows a fading wait dialog, resets through
    /// DoResetOptions(true, false, false) and closes the wait dialog in the same synchronous call.
    /// </summary>
    protected void HandleResetOptionsButton(FUIButton button)
    {
        System.Action resetAction = () =>
        {
            FPageOkDialog modal = FApp.HUD.OpenWaitDialog("", FLoc.GetString("GenericLoading.Body"), null, null, null, FUIPage.TransitionStyles.Fade);
            FApp.DoResetOptions(true, false, false);
            modal.Close();
        };
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.OpenYesNoDialog(FLoc.GetString("ResetOptionsTitle"), FLoc.GetString("ResetOptionsDescription"), FLoc.GetString("YesButton"), resetAction, FLoc.GetString("NoButton"), null, resetAction);
    }

    /// <summary>
    /// On confirmation, it calls DoResetOptions twice, differing only in the last flag. It then
    /// refreshes the main menu's play button when the HUD exists and reruns LayoutContent, so the
    /// restart chapter entry reappears or drops out to match the reset data.
    /// </summary>
    protected void HandleResetDataButton(FUIButton button)
    {
        System.Action resetAction = () =>
        {
            FPageOkDialog modal = FApp.HUD.OpenWaitDialog("", FLoc.GetString("GenericLoading.Body"), null, null, null, FUIPage.TransitionStyles.Fade);
            FApp.DoResetOptions(false, true, true);
            FApp.DoResetOptions(false, true, false);
            modal.Close();
            FApp.HUD?.PageMainMenu.CheckPlayButtonState();
            LayoutContent();
        };
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.OpenYesNoDialog(FLoc.GetString("ResetDataTitle"), FLoc.GetString("ResetDataDescription"), FLoc.GetString("YesButton"), resetAction, FLoc.GetString("NoButton"), null, resetAction);
    }

    protected void HandleRestartChapterButton(FUIButton button)
    {
        DoHandleRestartChapterAsync();
    }

    protected async void DoHandleRestartChapterAsync()
    {
        // A missing PlayerData counts as chapter 0. Any chapter not above 0 plays the fail sound
        // and returns without a dialog.
        int chapter = FApp.PlayerData?.LastChapterStarted ?? 0;
        if (chapter > 0)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
        }
        else
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            return;
        }
        // The awaited dialog resolves to true only for Yes. With LastChapterStarted = 3, both
        // texts are formatted with 3 and Yes calls DoRestartChapter(3).
        bool yes = await FApp.HUD.OpenYesNoDialogAsync(FLoc.Format("RestartChapterTitle", chapter), FLoc.Format("RestartChapterDescription", chapter), FLoc.GetString("YesButton"), FLoc.GetString("NoButton"));
        if (yes)
        {
            FApp.DoRestartChapter(chapter);
        }
    }

    protected void HandleControllerLayoutButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageControllerLayout, true, false);
    }

    protected void HandleLeaderboardsButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
    }

    protected void HandleOptionsGraphicsButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageOptionsGraphics, true, false);
    }

    protected override void OnCompleteTransitionOut(AbstractGoTween tween)
    {
        // Saves before the base transition-out handling, so volume changes made while the panel
        // was open persist.
        FApp.PlayerData.Save();
        base.OnCompleteTransitionOut(tween);
    }

    /// <summary>
    /// Reads the live sound manager values, not player data. Any slider that is still null is
    /// skipped.
    /// </summary>
    public void SyncSettings()
    {
        FPlayerData playerData = FApp.PlayerData;
        FSoundManager soundManager = FApp.SoundManager;
        
        
        if (mMasterVolumeSlider != null)
            mMasterVolumeSlider.SetSliderValue(soundManager.MasterVolume);
        if (mFXVolumeSlider != null)
            mFXVolumeSlider.SetSliderValue(soundManager.EffectVolume);
        if (mMusicVolumeSlider != null)
            mMusicVolumeSlider.SetSliderValue(soundManager.MusicVolume);

    }
    /// <summary>
    /// Each slider change is written to player data and applied immediately. Master and FX changes
    /// play a UI sound as audible feedback; music changes play none.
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

    protected bool UpdateRestartChapterButton()
    {
        int chapter = FApp.PlayerData?.LastChapterStarted ?? 0;
        // The button counts as available only when a chapter above 0 was started and the save
        // manager reports a current game. When it is not available, the label text is left
        // unchanged.
        if (chapter > 0 && FFateSaveGameManager.CurrentGameExists(false))
        {
            mRestartChapterButton.SetText(FLoc.Format("RestartChapterButton", chapter));
            return true;
        }
        return false;
    }
}
