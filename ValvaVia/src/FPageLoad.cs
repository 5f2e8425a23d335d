/*
 * Modal loading screen with a background, logo, title, body text, spinner, rotating tips and an
 * optional cancel button. Each time the page is added to the stage, it lays itself out, clears any
 * queued actions, starts a tip rotation that repeats every ten seconds, and transitions the dialog
 * in. When that transition completes, OnFullyVisible fires first. Then, if CoroutineToWaitFor is
 * set, the coroutine starts and a watcher removes the page once it ends. A pause requested through
 * EnqueuePause is applied only after that removal.
 */
using System;
using System.Collections;
using UnityEngine;
using Rewired;

public class FPageLoad : FUIPage
{
    protected FPageOkDialog mWaitDialog;
    protected FUICollider mBackgroundCollider;
    protected FNode mDialog;
    protected FSprite mBackground;
    protected FSprite mLogo;
    protected FLabel mTitleLabel;
    protected FLabel mBodyLabel;
    protected FLabel mTipLabel;
    protected FUIButton mTipButton;
    protected FUISpinner mSpinner;
    protected FSlicedSprite mInnerBackground;
    protected FUIButton mCancelButton;
    /// <summary>
    /// Set by TurnOnCancelButton and cleared by TurnOffCancelButton. The cancel button is attached
    /// to the page only while this is non-null.
    /// </summary>
    protected Action mCancelButtonAction;

    protected string mTitle = string.Empty;
    protected string mBody = string.Empty;
    public Action OnFullyVisible { get; set; }

    /// <summary>
    /// Read when the transition in completes, and set back to null by the watcher once the
    /// coroutine finishes, so a later showing does not run it again.
    /// </summary>
    public IEnumerator CoroutineToWaitFor;
    /// <summary>
    /// Consumed and cleared by DoWaitForCoroutine only after the awaited coroutine ends; it has no
    /// effect if nothing is being waited for.
    /// </summary>
    protected bool mPauseEnqueued;

    public override int RequiredInputMapCategoryID
    {
        get
        {
            return -1;
        }
    }

    public string Title
    {
        get { return mTitle; }
        // The value is stored even before the label exists, and the label is updated immediately
        // when it does exist.
        set
        {
            mTitle = value;
            if (mTitleLabel != null)
            {
                mTitleLabel.Text = mTitle;
            }
        }
    }

    public string Body
    {
        get { return mBody; }
        set
        {
            mBody = value;
            if (mBodyLabel != null)
            {
                mBodyLabel.Text = mBody;
            }
        }
    }
    public FPageLoad(string name) : base(name)
    {
        SetDefaultTransitionInRight();

        Modal = true;

        mBackgroundCollider = new FUICollider("PageLoadCollider");
        mBackgroundCollider.SetParent(this);

        mDialog = new FNode("PageLoadDialog");
        mDialog.SetParent(this);

        mBackground = new FSprite("BlackSquare.png");
        mBackground.SetParent(mDialog);

        mLogo = new FSprite("MainBackground.png");
        mLogo.SetParent(mDialog);

        mTitleLabel = new FLabel("DefaultStyle", mTitle, 72);
        mTitleLabel.Color = FColorNames.Get("UI.Title");
        mTitleLabel.Justify(FNode.Sides.Center, FNode.Sides.Middle);
        mTitleLabel.SetParent(mDialog);

        mSpinner = new FUISpinner();
        mSpinner.InitializeSpinner();
        mSpinner.SetParent(mDialog);

        mTipButton = new FUIButton("Tip");
        mTipButton.SetText(string.Empty);
        mTipButton.SetBackground("BlackSquare.png");
        mTipButton.SetBackgroundAlpha(0.9f);
        mTipButton.SetForegroundColor(FColorNames.Get("White"));
        mTipButton.SetLabelColor(FColorNames.Get("White"));
        mTipButton.SetParent(mDialog);

        mBodyLabel = new FLabel("DefaultStyle", mBody, 48);
        mBodyLabel.Color = FColorNames.Get("UI.Title");
        mBodyLabel.Justify(FNode.Sides.Center, FNode.Sides.Middle);
        mBodyLabel.Wrap = true;
        mBodyLabel.SetParent(mDialog);

        mCancelButton = new FUIButton("Cancel");
        mCancelButton.SetBackground("Button001.png");
        mCancelButton.SetForegroundColor(FColorNames.Get("UI.Title"));
        mCancelButton.SetLabelColor(FColorNames.Get("UI.Title"));
        mCancelButton.SetText(FLoc.GetString("CancelButton"), "DefaultStyle", 36, 8);
        mCancelButton.SetParent(mDialog);
        mCancelButton.AddHandleRelease(HandleCancelButtonRelease);
    }

    public override void LayoutPage()
    {
        // Normally the background is treated as 1920 by 1080 and scaled to the screen height, so a
        // 720-high screen gives a scalar of 720 / 1080 ≈ 0.667 and a 1280 by 720 background. On
        // very wide screens the texture's own size is used and scaled to the screen width instead.
        Vector2 backgroundSize = new Vector2(1920.0f, 1080.0f);
        if (FApp.OnVeryWideScreen())
        {
            backgroundSize = new Vector2(mBackground.TextureRect.width, mBackground.TextureRect.height);
        }

        float scalar = Futile.Screen.Height / backgroundSize.y;
        if (FApp.OnVeryWideScreen())
        {
            scalar = Futile.Screen.Width / backgroundSize.x;
        }

        var edgePadding = 16.0f;
        if (FApp.OnIPhoneX())
        {
            edgePadding = 32.0f;
        }
        // The spinner is 64 by 64 in the bottom-right corner, inset by the edge padding, which is
        // 16 normally and 32 on iPhone X.
        var spinnerHorizontalPadding = edgePadding;
        var spinnerVerticalPadding = edgePadding;

        base.LayoutPage();

        mBackgroundCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        mBackground.DockInside(mDialog, InnerDock.Center, backgroundSize * scalar);

        mLogo.DockInside(mDialog, InnerDock.Center, new Vector2(1024.0f, 1024.0f));

        mTitleLabel.DockInside(mDialog, InnerDock.Top, FUI.Screens.LetterboxSize);

        mSpinner.DockInside(mDialog, InnerDock.BottomRight, 64.0f, 64.0f, -spinnerHorizontalPadding, spinnerVerticalPadding);

        mTipButton.DockInside(mDialog, InnerDock.Bottom, Futile.Screen.Width, 150.0f, 0.0f, 0.0f);

        mBodyLabel.DockInside(mBackground, InnerDock.Center, Futile.Screen.Width * 0.75f, FUI.Screens.ScreenHeightMinusLetterboxes, 0.0f, -32.0f);

        // The cancel button is docked 200 below the background's centre even when it is
        // unparented, so its position is already correct when UpdateCancelButton reattaches it.
        mCancelButton.DockInside(mBackground, InnerDock.Center, 200.0f, 96.0f, 0.0f, -200.0f);

        UpdateCancelButton();
    }

    /// <summary>
    /// The cancel button is shown or hidden by reparenting rather than by toggling visibility: it
    /// is attached to the background when an action exists and unparented otherwise.
    /// </summary>
    protected void UpdateCancelButton()
    {
        if (mCancelButtonAction == null)
        {
            mCancelButton.Unparent();
        }
        else
        {
            mCancelButton.SetParent(mBackground);
        }
        mCancelButton.MarkDirtyRecursive();
    }

    public void TurnOffCancelButton()
    {
        mCancelButtonAction = null;
        UpdateCancelButton();
    }

    public void TurnOnCancelButton(Action cancelAction)
    {
        mCancelButtonAction = cancelAction;
        UpdateCancelButton();
    }

    /// <summary>
    /// The null check matters because the button can still receive a release after
    /// TurnOffCancelButton has cleared the action.
    /// </summary>
    protected void HandleCancelButtonRelease(FUIButton button)
    {
        if (mCancelButtonAction != null)
        {
            mCancelButtonAction();
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        LayoutPage();

        // Clearing actions first stops a tip chain left over from an earlier showing, which would
        // otherwise run alongside the new one and change tips twice as often.
        RemoveAllActions();

        SetupWaitForNextTip();

        TransitionIn(mDialog);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        if (mWaitDialog != null)
        {
            mWaitDialog = null;
        }
    }

    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        base.OnCompleteTransitionIn(tween);

        if (OnFullyVisible != null)
        {
            OnFullyVisible();
        }

        if (CoroutineToWaitFor != null)
        {
            WaitForCoroutine(CoroutineToWaitFor);
        }
    }

    protected void SetupWaitForNextTip()
    {
        // If no tip is returned, the button keeps its previous text. Either way, the method
        // schedules itself again after ten seconds, forming a chain that runs until the actions
        // are removed.
        FTip nextTip = FTipManager.GetRandomTip();
        if (nextTip != null)
        {
            mTipButton.SetText(nextTip.Details, "DefaultStyle", 36, 8);
        }

        FEntityActionSequence seq = new FEntityActionSequence(new FEntityAction[]
        {
            new FEntityActionDelay(10.0f, false),
            new FEntityActionCallMethod(SetupWaitForNextTip, false)
        });
        AddAction(seq);
    }

    /// <summary>
    /// The coroutine runs on this page, while the watcher runs through FGameUtil and yields on the
    /// returned Coroutine handle, resuming only after the work has finished.
    /// </summary>
    public void WaitForCoroutine(IEnumerator coroutineToStart)
    {
        Coroutine myCoroutine = (Coroutine)StartCoroutine(coroutineToStart);
        FGameUtil.StartCoroutine(DoWaitForCoroutine(myCoroutine));
    }

    protected IEnumerator DoWaitForCoroutine(Coroutine coroutine)
    {
        yield return coroutine;

        CoroutineToWaitFor = null;

        // The page removes itself from the HUD before the pause is applied. If FApp.World is null,
        // no pause is requested, but the flag is still cleared.
        FApp.HUD.RemovePage(this);

        if (mPauseEnqueued)
        {
            FApp.World?.RequestPauseGame(true);
            mPauseEnqueued = false;
        }
    }

    public void EnqueuePause()
    {
        mPauseEnqueued = true;
    }

    public void CancelEnqueuedPause()
    {
        mPauseEnqueued = false;
    }
}
