/*
 * Builds a modal debug dialog whose buttons play a sound for FPS, open the user config in a file
 * editor, push a data-reset page, and trigger a deliberate crash after a yes/no confirmation. The
 * constructor registers the selectable buttons in one order. LayoutPage chains them vertically
 * below the title in a different order, using DockNextButton and mLastDockedButton. Start, Escape
 * and the back button all transition the dialog out.
 */
using System;
using UnityEngine;

public class FPageOptionsDebug : FUIPage
{
	public bool IsPregame = false;

	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FLabel mTitle;
    protected FUIButtonSelection mResetDataButton;
	protected FSlicedSprite mDialogBackground;
	protected FUIButtonSelection mBackButton;
	protected FUIButtonSelection mFPSButton;
	protected FUIButtonSelection mConfigButton;
	protected FUIButtonSelection mCrashButton;
	protected FUIButtonSelection mAssertButton;

    /// <summary>
    /// Most recently docked button; DockNextButton places the next button beneath it and then
    /// replaces it.
    /// </summary>
    protected FUIButtonSelection mLastDockedButton;

	protected FUIButtonSelectionNode mButtons = null;

	public FPageOptionsDebug(string name) : base(name)
	{
        TransitionStyle = TransitionStyles.Fade;
        Modal = true;
		SepiaUnder = true;

		mBackground = new FUICollider("Debug");
		mBackground.SetParent(this);

		mDialog = new FNode("DialogOptionsDebug");
		mDialog.SetParent(this);

		mDialogBackground = new FSlicedSprite("Dialog002.png");
		mDialogBackground.ExpandToFill(mDialog);
		mDialogBackground.SetParent(mDialog);

		mTitle = new FLabel("DefaultStyle", FLoc.GetString("Debug.Title"), 72.0f);
		mTitle.Color = FColorNames.Get("UI.Title");
		mTitle.SetParent(mDialog);

		mButtons = new FUIButtonSelectionNode(Name + ".Button");
		mButtons.SetParent(mBackground);

		mBackButton = new FUIButtonSelection("BackButton");
		mBackButton.SetBackground("ButtonClose.png");
		mBackButton.AddHandleRelease(HandleBackButton);
		mBackButton.SetParent(mDialog);

		mFPSButton = AllocateButton("ToggleFPS", HandleToggleFPSButton);
		mFPSButton.SetParent(mDialog);
		mButtons.AddSelectableNode(mFPSButton);

        mConfigButton = AllocateButton("EditUserConfig", HandleEditConfigButton);
        mConfigButton.SetParent(mDialog);
        mButtons.AddSelectableNode(mConfigButton);

		mResetDataButton = AllocateButton("ResetDataButton", HandleResetDataButton);
		mResetDataButton.SetParent(mDialog);
		mButtons.AddSelectableNode(mResetDataButton);

        mCrashButton = AllocateButton("Crash", PromptForCrash);
        mCrashButton.SetParent(mDialog);
        mButtons.AddSelectableNode(mCrashButton);

        mAssertButton = AllocateButton("Assert", PromptForCrash);
        mAssertButton.SetParent(mDialog);
        mButtons.AddSelectableNode(mAssertButton);

		// Selection starts on the FPS button, the first selectable added.
		mButtons.SetSelectedButton(0, false, true);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		mBackground.SetSize(Futile.Screen.Size);
		mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);

		// A fixed 400x768 dialog, centered whatever the screen size.
		mDialog.DockInside(this, InnerDock.Center, 400.0f, 768.0f);

		mTitle.DockInside(mDialog, InnerDock.Top, 368.0f, 72.0f, 0.0f, -32.0f);

		mBackButton.DockInside(mDialog, InnerDock.TopLeft, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);

		// The FPS button anchors the chain 32 units below the title. It must be stored in
		// mLastDockedButton before any DockNextButton call, or those calls log and skip docking.
		mFPSButton.DockOutside(mTitle, OuterDock.Bottom, 300.0f, 96.0f, 0.0f, -32.0f);
        mLastDockedButton = mFPSButton;

        // Visual order is FPS, config, crash, reset, assert.
        DockNextButton(mConfigButton);
        DockNextButton(mCrashButton);
        DockNextButton(mResetDataButton);
        DockNextButton(mAssertButton);

        mButtons.SetSelectedButton(0, false, true);
		MarkDirtyRecursive();
	}

    protected void DockNextButton(FUIButtonSelection button)
    {
        if(mLastDockedButton == null) {
            Debug.Log("FPageOptionsDebug.DockNextButton: No last button! Cannot dock.");
            return;
        }

        // Each button is 300x96 and sits 8 units below the previous one, so the chain advances 104
        // units per button.
        button.DockOutside(mLastDockedButton, OuterDock.Bottom, 300.0f, 96.0f, 0.0f, -8.0f);
        mLastDockedButton = button;
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        LayoutPage();
        TransitionIn(mDialog);
        MarkDirtyRecursive();
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        if (e == null) {
            return;
        }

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

	protected void HandleToggleFPSButton(FUIButton button)
	{
        FApp.SoundManager.PlaySoundSet("UIButton");
	}

	protected void HandleBackButton(FUIButton button)
	{
        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOut(mDialog);
	}

    protected void HandleResetDataButton(FUIButton button)
    {
        // Reset is refused while a world exists: a failure dialog opens and the reset page is not
        // pushed.
        if(FApp.World != null) {
            FApp.SoundManager.PlaySoundSet("UIFail");
			FApp.HUD.OpenOkDialog(FLoc.GetString("ResetDataTitleFail"), FLoc.GetString("ResetDataDescriptionFail"), null, null, null,
								  FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageOptionsReset);
    }

    protected void HandleEditConfigButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        // The click sound plays even when there is no user config file to open.
        if(FApp.UserConfigFilename == null) {
            return;
        }

        FDebugFileEditor.Show(FApp.UserConfigFilename, "FAppConfigSaved");
    }

    protected void ThrowInner()
    {
        throw new Exception("test inner");
    }

    /// <summary>
    /// Wraps the first exception, so the thrown exception carries a chain: "outer" with "test
    /// inner" as its inner exception.
    /// </summary>
    protected void TestInnerException()
    {
        try {
            ThrowInner();
        } catch(Exception e) {
            throw new Exception("outer", e);
        }
    }

    /// <summary>
    /// The crash and assert buttons share this handler and are told apart by reference. crashType
    /// chooses both the Yes action and the localization keys, e.g. "CrashWarning" and
    /// "CrashWarning.Desc". The chosen action runs only if Yes is picked.
    /// </summary>
    protected void PromptForCrash(FUIButton button)
    {
        Debug.Log("Button name in PromptForCrash: " + button.Name);
        Action yesSelected = null;
        string crashType;

        if(button == mAssertButton) {
            yesSelected = HandleAssertButton;
            crashType = "Assert";
        } else {
            crashType = "Crash";
            yesSelected = HandleCrashButton;
        }

        FApp.HUD.OpenYesNoDialog(FLoc.GetString(crashType + "Warning"), FLoc.GetString(crashType + "Warning.Desc"), 
                                 FLoc.GetString("YesButton"), yesSelected, 
                                 FLoc.GetString("NoButton"), null, 
                                 null, null,
                                 FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1, false);
    }

    /// <summary>
    /// Reached from the confirmation dialog's Yes; the exception from TestInnerException is not
    /// caught here.
    /// </summary>
    protected void HandleCrashButton()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        TestInnerException();
    }

    protected void HandleAssertButton()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
    }
}
