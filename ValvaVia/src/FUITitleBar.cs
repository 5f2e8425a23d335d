/*
 * A title bar built from a background sprite, a title label, a close (or back) button and a
 * question button. Each part is shown by parenting it to the bar and hidden by unparenting it.
 * Callers register close and question actions, which the buttons' release handlers invoke. Layout
 * must be called with the bar size to place the parts. It also re-applies the stored close and
 * question flags, so direct Show*Button calls last only until the next Layout.
 */
using System;
using UnityEngine;

public class FUITitleBar : FNode
{
    public static float cDefaultHeight = 96f;
    public static float cDefaultExteriorMargin = 24f;
    public static float cDefaultInteriorMargin = 0f;
    public static float cDefaultTitlePointSize = 64f;
    public static float cDefaultBackButtonWidth = 135f;

    public Vector2 Size { get { return mSize; } }
    public float ExteriorMargin { get { return mExteriorMargin; } set { mExteriorMargin = value; } }
    public float InteriorMargin { get { return mInteriorMargin; } set { mInteriorMargin = value; } }
    
    public FUITitleBar(string name) : base(name)
    {
        mBackground = new FSlicedSprite(Name + ".Background", "BlackSquare.png");
        mBackground.SetParent(this);
        
        mCloseButton = new FUIButton(Name + ".CloseButton");
        mCloseButton.SetBackground("ButtonClose.png");
        mCloseButton.WantsFocus = true;
        mCloseButton.AddHandleRelease(HandleCloseButton);
        mCloseButton.SetParent(this);
        
        mQuestionButton = new FUIButton(Name + ".QuestionButton");
        mQuestionButton.SetBackground("ButtonMenu.png");
        mQuestionButton.WantsFocus = true;
        mQuestionButton.AddHandleRelease(HandleQuestionButton);
        mQuestionButton.SetParent(this);
        
        mTitleLabel = new FLabel(Name + ".TitleLabel", "DefaultStyle", "", cDefaultTitlePointSize, true, true, false);
        mTitleLabel.Color = FColorNames.Get("UI.Title");
        mTitleLabel.SetParent(this);
    }

    public void SetTextAlignment(FNode.Sides justificationX, FNode.Sides justificationY)
    {
        mTitleLabel.JustificationX = justificationX;
        mTitleLabel.JustificationY = justificationY;
    }

    public void SetBackground(string spriteName, float alpha)
    {
        mBackground.SetSprite(spriteName);
        mBackground.Alpha = alpha;
    }

    public void ShowBackground(bool v)
    {
        if (v) mBackground.SetParent(this);
        else mBackground.Unparent();
    }
    
    public void SetTitle(string titleString)
    {
        mTitleLabel.Text = titleString;
    }

    /// <summary>
    /// Shows or hides the title label. Shows or hides the title label's background
    /// </summary>
    public void ShowTitle(bool showTitleLabel, bool showTitleBackground)
    {
        ShowBackground(showTitleBackground);

        if (showTitleLabel) mTitleLabel.SetParent(this);
        else mTitleLabel.Unparent();
    }

    public void SetTitleTextWrap(bool wrap)
    {
        mTitleLabel.Wrap = wrap;
    }

    public void SetCloseButton(Action closeAction, bool closeButtonOn)
    {
        if (closeAction != null)
        {
            // Removing before adding stops the same action from being registered twice; a null
            // action only changes visibility.
            mCloseAction -= closeAction;
            mCloseAction += closeAction;
        }

        mCloseButtonOn = closeButtonOn;
        ShowCloseButton(mCloseButtonOn);
    }

    public void SetCloseButtonAsBack()
    {
        mCloseButton.SetBackground("ButtonBack2.png");
        // In back mode Layout gives the close button cDefaultBackButtonWidth as its width and no
        // vertical offset.
        mCloseButtonAsBack = true;
    }

    public void ShowCloseButton(bool v)
    {
        if (v) mCloseButton.SetParent(this);
        else mCloseButton.Unparent();
    }

    protected event Action mCloseAction;

    public void SetQuestionButton(Action questionAction, bool questionButtonOn)
    {
        if (questionAction != null)
        {
            mQuestionAction -= questionAction;
            mQuestionAction += questionAction;
        }

        mQuestionButtonOn = questionButtonOn;
        ShowQuestionButton(mQuestionButtonOn);
    }

    public void SetQuestionButtonImage(string image)
    {
        mQuestionButton.SetBackground(image);
    }

    public void ShowQuestionButton(bool v)
    {
        if (v) mQuestionButton.SetParent(this);
        else mQuestionButton.Unparent();
    }

    protected event Action mQuestionAction;


    public bool AllowBugButton {
        get { return mAllowBugButton; }
        set
        {
            mAllowBugButton = value;
            SyncBugButton();
        }
    }

    public bool AllowOptionButton {
        get { return mAllowOptionButton; }
        set
        {
            mAllowOptionButton = value;
            SyncOptionButton();
        }
    }
    
    public string Title
    {
        get { return mTitleLabel != null ? mTitleLabel.Text : null; }
        set { SetTitle(value); }
    }

    public FUIButton CloseButton { get { return mCloseButton; } }


    public void Layout(Vector2 size)
    {
        mSize = size;
        
        // The background spans the width minus both exterior margins: an 800x96 bar with a margin
        // of 24 gives a 752x96 background.
        Vector2 barSize = new Vector2(Size.x - mExteriorMargin * 2, Size.y);
        mBackground.DockInside(this, FNode.InnerDock.Left, barSize, 0, 0);
        
        // Set button size.
        Vector2 buttonSize = new Vector2(Size.y - 16, Size.y - 16);
        // Buttons are square and 16 smaller than the bar height, so 80x80 in a 96-high bar, which
        // leaves 8 of padding above and below; they are lowered by 2.
        Vector2 buttonOffset = new Vector2(0, -2);
        if (mCloseButtonAsBack)
        {
            buttonSize.x = cDefaultBackButtonWidth;
            buttonOffset.y = 0;
        }

        // Calculate title size.
        Vector2 labelSize = new Vector2(Size.x - mExteriorMargin * 2 - mInteriorMargin, Size.y);
        // With either button on, the label loses two button widths, the interior margin and the
        // button padding, and docks right. In the example that is 752 - (160 + 0 + 16) = 576 wide,
        // with an x offset of -(24 + 80 + 8) = -112.
        if (mCloseButtonOn || mQuestionButtonOn)
        {
            labelSize.x -= buttonSize.x * 2 + mInteriorMargin + (Size.y - buttonSize.y);
            mTitleLabel.DockInside(this, FNode.InnerDock.Right, labelSize, -mExteriorMargin - buttonSize.x - (Size.y - buttonSize.y) / 2, 0);
        }
        else
        {
            // With no buttons shown, the label is centered at the full inner width.
            mTitleLabel.DockInside(this, FNode.InnerDock.Center, labelSize, 0, 0);
        }

        // Layout buttons.
        if (mCloseButton != null) mCloseButton.DockInside(this, FNode.InnerDock.TopRight, buttonSize, mExteriorMargin + (Size.y - buttonSize.y) / 2, buttonOffset.y);
        // Visibility here comes from the stored flag, which overrides any earlier direct
        // ShowCloseButton call.
        if (mCloseButtonOn)
            mCloseButton.SetParent(this);
        else
            mCloseButton.Unparent();

        if (mQuestionButtonOn)
        {
            mQuestionButton.SetParent(this);
            // The question button's x offset is the negated sum of exterior margin and padding,
            // -32 in the example.
            mQuestionButton.DockInside(this, FNode.InnerDock.Right, buttonSize, -(mExteriorMargin + (Size.y - buttonSize.y) / 2), -2);
        }
        else
        {
            mQuestionButton.Unparent();
        }
    }

    protected void HandleCloseButton(FUIButton button)
    {
        // The handler takes no button argument, so registered actions can't tell which button was
        // released.
        if (mCloseAction != null) mCloseAction.Invoke();
    }

    protected void HandleQuestionButton(FUIButton button)
    {
        if (mQuestionAction != null) mQuestionAction.Invoke();
    }

    protected void HandleBugButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FPluginRelay.ReportBug();
    }

    protected void SyncBugButton()
    {
    }

    protected void HandleOptionButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageOptions);
    }

    protected void SyncOptionButton()
    {
    }

    protected Vector2 mSize;
    protected FSlicedSprite mBackground;
    protected FUIButton mCloseButton;
    protected bool mCloseButtonOn;
    protected bool mCloseButtonAsBack;
    protected FUIButton mQuestionButton;
    protected bool mQuestionButtonOn;
    protected FLabel mTitleLabel;

    protected float mExteriorMargin = cDefaultExteriorMargin;
    protected float mInteriorMargin = cDefaultInteriorMargin;

    protected bool mAllowBugButton = true;
    protected bool mAllowOptionButton = true;
}
