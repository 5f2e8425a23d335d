/*
 * Bottom-of-screen subtitle that shows one localized line, optionally with the speaker's icon
 * beside it, and removes itself after 2 seconds or on Escape. SetDataAndLayout fills and sizes the
 * text, places it inside or above the letterbox band, and reports whether there was anything to
 * show. The timer runs from the moment the panel is added to the stage.
 */
using System;
using UnityEngine;

public class FPanelSubtitle : FNode
{
    #region Display

    protected FLabel mTextLabel;
    protected FSprite mIcon;
    protected float mIconOffsetX;
    #endregion

    // After this many seconds have elapsed, close the panel
    protected const float cSecondsAutoClose = 2.0f;
    /// <summary>
    /// Reset to 0 each time the panel is added to the stage, so every showing lasts the full 2
    /// seconds.
    /// </summary>
    protected float mSecondsDisplayed;

    protected FUnit mSourceUnit;

    protected bool mShowInLetterBox = true;

    // Standard sizes
    protected Vector2 mSize = Vector2.zero;
    protected Vector2 mTextSize = new Vector2();
    protected Vector2 mIconSize = new Vector2(192, 192);
    protected float mIconMargin = 32;

    public FPanelSubtitle() : base("PanelSubtitle")
    {
        mIcon = new FSprite();
        mTextLabel = new FLabel("DefaultStyle", "", 48);
        mTextLabel.Color = Color.white;
        mTextLabel.ClipAndWrap(true);
        mTextLabel.Justify(FNode.Sides.Up, FNode.Sides.Down);
        mTextLabel.SetParent(this);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        FApp.SoundManager.PlaySoundSet("UIButton");

        mSecondsDisplayed = 0.0f;
        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }

    public override void HandleRemovedFromStage()
    {
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        base.HandleRemovedFromStage();
    }

    protected override void HandleUpdate()
    {
        // Once the limit is reached the panel closes and skips the base update.
        mSecondsDisplayed += Time.deltaTime;

        if(mSecondsDisplayed >= cSecondsAutoClose)
        {
            Close();
            return;
        }

        base.HandleUpdate();
    }

    public bool SetDataAndLayout(FUnit sourceUnit, string stringEntryName, bool showIcon = false, bool showInLetterBox = false)
    {
        // Cleared first so a rejected call leaves no source unit behind.
        Reset();

        if (sourceUnit == null)
            return false;

        if (sourceUnit.ProtoUnit == null)
            return false;

        string text = FLoc.GetString(stringEntryName);
        // A missing unit, proto unit or text returns false and lays nothing out.
        if (String.IsNullOrEmpty(text))
            return false;

        FConversationSpeaker speaker = FApp.ConversationManager.GetSpeaker(sourceUnit.ProtoUnitName);

        // The icon is shown only when asked for and a speaker exists for the unit's proto name.
        if (showIcon && speaker != null)
        {
            mIcon.SetSprite(speaker.Icon);
            mIcon.SetParent(this);
        }
        else
        {
            mIcon.Unparent();
        }

        // Overrides the field's default of true; the parameter itself defaults to false.
        mShowInLetterBox = showInLetterBox;
        mSourceUnit = sourceUnit;

        // Must precede Layout, which uses the text size and icon offset computed here.
        UpdateSize(text);
        Layout(mTextSize);
        return true;
    }

    protected void UpdateSize(string text)
    {
        float iconHeight = 192;
        float textWidthPercentage = 0.7f;

        // The text area is 70% of screen width and at least the 192 icon height, e.g. 1344 wide on
        // a 1920-wide screen.
        mTextSize = new Vector2(Futile.Screen.Size.x * textWidthPercentage, iconHeight);
        mTextLabel.Text = text;
        mTextLabel.ClipWidth = mTextSize.x;
        mTextSize.y = Math.Max(iconHeight, mTextLabel.TextHeight);

        // Places the icon left of the text: 800-wide text gives (800 + 192) * -0.5 - 32 = -528
        // from the label's center.
        mIconOffsetX = (mTextLabel.TextWidth + mIconSize.x) * -0.5f - mIconMargin;
    }

    public void Layout(Vector2 size)
    {
        mSize = size;

        // With a 1080-high screen and a letterbox ratio of 0.1, the letterbox case gives 16 + 108
        // = 124; otherwise it is 108 - size.y - 16, e.g. -100 for a 192-high text area.
        float yOffset = 16;

        // Move to accommodate the letterboxes if needed.
        if (mShowInLetterBox)
            yOffset += Futile.Screen.Size.y * FApp.CinematicManager.LetterBoxHeightScreenRatio;
        else
            yOffset = Futile.Screen.Size.y * FApp.CinematicManager.LetterBoxHeightScreenRatio - mSize.y - yOffset;

        mTextLabel.DockInside(this, InnerDock.Bottom, size, 0.0f, yOffset);
        mIcon.DockInside(mTextLabel, InnerDock.Center, mIconSize, mIconOffsetX, 0.0f);
    }

    protected virtual void HandleWholeScreenCollider(FUICollider collider, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");

        // Close the panel
        Close();
    }

    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null)
            return;

        // Close with Escape
        if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape, EventModifiers.None, true))
        {
            Close();
            return;
        }
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
    }

    protected void Reset()
    {
        mSourceUnit = null;
    }

    public void Close()
    {
        // Unparenting is the whole close; the update hook is dropped in HandleRemovedFromStage.
        Unparent();
    }
}
