/*
 * Wraps Unity's TouchScreenKeyboard in a HUD page that shows the typed text in a panel at the
 * bottom of the screen. OpenKeyboard stores the callback, options, default text and placeholder,
 * then pushes the HUD's keyboard page. HandleAddedToStage reads those stored fields to open the
 * native keyboard, so they must be set before the page reaches the stage. HandleUpdate polls the
 * keyboard each frame and mirrors its text, with emoji removed, into the entry label. Once the
 * keyboard reports that it was cancelled or done, FinishKeyboard passes the result to the callback
 * and transitions out. HandleRemovedFromStage then closes the keyboard and clears the stored
 * state.
 */
using UnityEngine;
using System;

public class FPageKeyboard : FUIPage
{
    protected const float cEntryTextPointSize = 48.0f;
    protected const float cInstructionTextPointSize = 24.0f;

    /// <summary>
    /// The panel is 600 by 200, raised 40 from the bottom. The dialog collider uses the same size
    /// and offset, so its area matches the panel.
    /// </summary>
    protected static readonly Vector2 cDialogSize = new Vector2(600.0f, 200.0f);
    protected static readonly Vector2 cDialogOffset = new Vector2(0.0f, 40.0f);
    protected static readonly Vector2 cEntryTextSize = new Vector2(560.0f, 60.0f);
    protected static readonly Vector2 cEntryTextOffset = new Vector2(0.0f, -20.0f);
    protected static readonly Vector2 cInstructionTextSize = new Vector2(560.0f, 36.0f);
    protected static readonly Vector2 cInstructionTextOffset = new Vector2(0.0f, 20.0f);

    protected FUICollider mScreenCollider;
    protected FUICollider mCollider;
    protected FNode mDialog;
    protected FSlicedSprite mBackground;
    protected FLabel mEntryText;
    protected FLabel mInstructionText;

    protected Action<bool, string> OnKeyboardFinish;
    protected FKeyboardOptions mKeyboardOptions;

    protected string mDefaultText = "";
    protected string mPlaceholderText = "";
    protected TouchScreenKeyboard mKeyboard;

    public FPageKeyboard() : base("PageKeyboard")
    {
        // The page slides in over half a second with an ExpoOut ease and leaves in a tenth of a
        // second.
        TransitionDialogInEaseType = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.SineIn;
        TransitionDialogInTime = 0.500f;
        TransitionDialogOutTime = 0.100f;
        TransitionFadeInTime = 0.250f;
        TransitionFadeOutTime = 0.100f;

        TransitionStyle = FUIPage.TransitionStyles.Bottom;

        // This collider is sized to the whole screen in LayoutPage; releasing a touch on it closes
        // the keyboard through DoClose.
        mScreenCollider = new FUICollider("ScreenCollider");
        mScreenCollider.AddSignalRelease(HandleScreenColliderRelease);
        mScreenCollider.SetParent(this);

        mCollider = new FUICollider("DialogCollider");
        mCollider.AddSignalRelease(HandleColliderRelease);
        mCollider.SetParent(this);

        mDialog = new FNode("DialogRoot");
        mDialog.SetParent(this);

        mBackground = new FSlicedSprite("Background", "Dialog002.png");
        mBackground.SetParent(mDialog);

        mEntryText = new FLabel("EntryText", "DefaultStyle", "", cEntryTextPointSize);
        mEntryText.SetParent(mBackground);

        mInstructionText = new FLabel("InstructionText", "DefaultStyle", FLoc.GetString("FinishKeyboardInput"), cInstructionTextPointSize);
        mInstructionText.SetParent(mBackground);
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        mScreenCollider.DockInside(this, InnerDock.BottomLeft, Futile.Screen.Size);

        mCollider.DockInside(this, InnerDock.Bottom, cDialogSize, cDialogOffset);

        // The dialog root fills the screen and is anchored at the bottom, so the Bottom transition
        // style moves the panel and its children as one unit.
        mDialog.DockInside(this, InnerDock.Bottom, Futile.Screen.Size);

        mBackground.DockInside(mDialog, InnerDock.Bottom, cDialogSize, cDialogOffset);

        mEntryText.DockInside(mBackground, InnerDock.Top, cEntryTextSize, cEntryTextOffset);

        mInstructionText.DockInside(mBackground, InnerDock.Bottom, cInstructionTextSize, cInstructionTextOffset);

        MarkDirtyRecursive();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (mKeyboard != null)
        {
            // Cancellation is checked before done, so a keyboard that reports both is treated as
            // cancelled. FinishKeyboard nulls mKeyboard, which stops the polling on later frames.
            if (mKeyboard.wasCanceled)
            {
                FinishKeyboard(false);
            }
            else if (mKeyboard.done)
            {
                FinishKeyboard(true);
            }
            else
            {
                mEntryText.Text = FCoreUtil.StripEmoji(mKeyboard.text);
            }
        }
    }

    public void OpenKeyboard(Action<bool, string> onFinishCallback, FKeyboardOptions options, string text = "", string placeholderText = "")
    {
        OnKeyboardFinish = onFinishCallback;
        mDefaultText = text;
        mPlaceholderText = placeholderText;
        mKeyboardOptions = options;

        FApp.HUD.PushPage(FApp.HUD.PageKeyboard, true, false);
    }

    protected void FinishKeyboard(bool didFinish)
    {
        string keyboardText = "";
        // The text is read before the keyboard is deactivated and the reference dropped, so the
        // callback still receives what was typed.
        if (mKeyboard != null)
        {
            keyboardText = mKeyboard.text;
            mKeyboard.active = false;
            mKeyboard = null;
        }

        FinishKeyboard(didFinish, keyboardText);
    }

    protected void FinishKeyboard(bool didFinish, string kbText)
    {
        // OnKeyboardFinish is cleared on removal from stage, so a finish that arrives after
        // removal reaches no callback.
        if (OnKeyboardFinish != null)
        {
            OnKeyboardFinish(didFinish, FCoreUtil.StripEmoji(kbText));
        }

        TransitionOut();
    }

    public void DisableCollider()
    {

    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // The arguments are the default text, keyboard type, autocorrect, multiline, secure, alert
        // set to false, and the placeholder, all taken from values stored by OpenKeyboard.
        mKeyboard = TouchScreenKeyboard.Open(mDefaultText, mKeyboardOptions.KeyboardType, mKeyboardOptions.Autocorrect, mKeyboardOptions.Multiline, mKeyboardOptions.Secure, false, mPlaceholderText);

        FApp.SoundManager.PlaySoundSet("UI_CardMenu_Open");
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        // Deactivating here closes the native keyboard even when the page leaves without going
        // through FinishKeyboard, for example after the back key.
        if (mKeyboard != null)
        {
            mKeyboard.active = false;
        }
        mKeyboard = null;

        OnKeyboardFinish = null;
        mDefaultText = "";
        mPlaceholderText = "";

        FApp.SoundManager.PlaySoundSet("UI_CardMenu_Close");
    }

    public override void TransitionOut()
    {
        TransitionOut(mDialog);
    }

    public void VoidCloseKeyboard()
    {
        FinishKeyboard(false);
    }

    /// <summary>
    /// The back key closes the page without calling OnKeyboardFinish and returns true.
    /// </summary>
    public override bool HandleBackKey()
    {
        TransitionOut();
        return true;
    }

    protected void HandleScreenColliderRelease(FUICollider collider, FTouch touch)
    {
        DoClose();
    }

    protected void HandleColliderRelease(FUICollider collider, FTouch touch)
    {
    }

    /// <summary>
    /// The close is queued as an action sequence on the dialog instead of running directly inside
    /// the touch release handler; the sequence then calls VoidCloseKeyboard, which reports the
    /// input as not finished.
    /// </summary>
    public void DoClose()
    {
        FEntityActionSequence actionSeq = new FEntityActionSequence(new FEntityAction[] { new FEntityActionCallMethod(VoidCloseKeyboard, true) });
        mDialog.AddAction(actionSeq);
    }
}
