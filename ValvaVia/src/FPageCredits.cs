/*
 * Shows a modal credits dialog whose scrolling list is filled from the "Data/TextNuggets" XML
 * asset plus one logo image at the end. When the page joins the stage, it fills the list once,
 * subscribes to input-mode and prompt-art changes, chooses which close controls to show, lays out
 * and fades the dialog in; removal unsubscribes both handlers. Layout re-measures each text entry
 * before the list arranges them. The close button, Escape and the gamepad OptionsMenu action all
 * close the page, which plays a sound and transitions the dialog out.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;
using Rewired;

public class FPageCredits : FUIPage {
    protected static readonly Vector2 cDialogSize = new Vector2(1280.0f, 900.0f);
    protected static readonly Vector2 cScrollListSize = new Vector2(1200.0f, 740.0f);
    protected static readonly Vector2 cScrollListOffset = new Vector2(0.0f, 32.0f);
    /// <summary>
    /// The item width 1200 − 32 = 1168 matches the 32-unit width given as the third size to
    /// UpdateSizes. The 200 height is not used by text entries, which compute their own height.
    /// </summary>
    protected static readonly Vector2 cScrollListItemSize = new Vector2(cScrollListSize.x - 32.0f, 200.0f);
    protected static readonly Vector2 cTitleLabelSize = new Vector2(740.0f, 72.0f);
    protected static readonly Vector2 cTitleLabelOffset = new Vector2(0.0f, -32.0f);

    /// <summary>
    /// Multiplied by the ScrollVert value and the frame time in HandleGamepadEvent, so scrolling is
    /// per second rather than per frame.
    /// </summary>
    protected const float cScrollSpeed = 1500f;

    protected FUICollider mCollider;

    protected FNode mDialog;

    protected FSlicedSprite mBackground;

    protected FLabel mTitleLabel;
    protected FUIButton mCloseButton;
    protected FSprite mCloseGlyph;
    protected FLabel mCloseLabel;

    protected FUIScrollListGrid mScrollList;

    public FPageCredits(string name) : base(name) {
        Modal = true;
        SepiaUnder = true;

        // Docked to the full screen size in LayoutPage, so it spans everything behind the centered
        // dialog.
        mCollider = new FUICollider("CreditsCollider");
        mCollider.SetParent(this);

        mDialog = new FNode("CreditsDialog");
        mDialog.SetParent(this);

        mBackground = new FSlicedSprite("Dialog002.png");
        mBackground.SetParent(mDialog);
        mBackground.ExpandToFill(mDialog);

        mTitleLabel = new FLabel("DefaultStyle", FLoc.GetString("Credits.Title"), 72.0f, false);
        mTitleLabel.Color = FColorNames.Get("UI.Title");
        mTitleLabel.Justify(FNode.Sides.Center, FNode.Sides.Middle);
        mTitleLabel.Text = FLoc.GetString("Credits.Title");
        mTitleLabel.SetParent(mDialog);

        mCloseButton = new FUIButton(Name + "CloseButton");
        mCloseButton.SetParent(mDialog);
        mCloseButton.SetBackground("ButtonClose.png");
        mCloseButton.AddHandleRelease(HandleCloseButton);

        // The glyph shows the prompt for the OptionsMenu action of human player A, which is the
        // same action that closes the page.
        mCloseGlyph = new FSprite(Name + ".CloseGlyph", FInputManager.Instance.GetSmallGlyph(RewiredConsts.Action.OptionsMenu, FInputManager.RewiredPlayerForHumanPlayerA));
        mCloseGlyph.SetParent(mDialog);

        mCloseLabel = new FLabel(Name + ".CloseLabel", "DefaultStyle", FLoc.GetString("CloseButton"), 36f, true);
        mCloseLabel.Justify(FNode.Sides.Right, FNode.Sides.Middle);
        mCloseLabel.SetParent(mDialog);

        mScrollList = new FUIScrollListGrid("CreditsScrollList", FUIScrollListGrid.Orientations.Vertical, true);
        mScrollList.UpdateSizes(cScrollListSize, cScrollListItemSize, new Vector2(32.0f, cScrollListSize.y));
        mScrollList.SetParent(mDialog);

        TransitionStyle = TransitionStyles.Fade;
    }

    public override void LayoutPage() {
        base.LayoutPage();

        mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);

        mDialog.DockInside(this, InnerDock.Center, cDialogSize, 0.0f, 0.0f);
        mTitleLabel.DockInside(mDialog, InnerDock.TopLeft, cTitleLabelSize, cTitleLabelOffset);

        // The button and the glyph share one spot; OnInputModeChanged keeps at most one of them
        // attached.
        mCloseButton.DockInside(mDialog, InnerDock.TopRight, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
        mCloseGlyph.DockInside(mDialog, InnerDock.TopRight, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
        mCloseLabel.DockOutside(mCloseGlyph, OuterDock.Left, new Vector2(128.0f, FUI.Buttons.BackButtonSize.y), -8.0f, 0.0f);

        mScrollList.DockInside(mDialog, InnerDock.CenterLeft, cScrollListSize, cScrollListOffset);

        // Text entries are re-measured before the list arranges them; the image entry fails the
        // cast and keeps its fixed size.
        for (int i = 0; i < mScrollList.NumberItems; ++i) {
            FCreditsListItem item = mScrollList.GetItem(i) as FCreditsListItem;
            if (item != null) {
                item.RefreshItemSize();
            }
        }
        mScrollList.LayoutListContents(true, false);
        MarkDirtyRecursive();

        // Each layout returns the list to its first entry.
        mScrollList.ScrollToTop();
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();

        // The list survives removal from the stage, so the XML is read only on the first showing.
        if (mScrollList.NumberItems <= 0) {
            AddCreditsItemsToList();
        }

        FInputManager.AddOnInputModeChanged(OnInputModeChanged);
        FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);

        // Applies the current input mode before layout, so the right close controls are attached
        // when the dialog is positioned.
        OnInputModeChanged(FInputManager.GamepadMode);

        LayoutPage();

        TransitionIn(mDialog);
    }

    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();

        FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
        FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
    }

    protected void HandleCloseButton(FUIButton button) {
        CloseDialog();
    }

    protected void CloseDialog() {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        TransitionOut(mDialog);
    }

    /// <summary>
    /// Every element child whose Category equals "Credit", ignoring case, becomes an entry in
    /// document order, unless its IgnorePlatform matches the current platform string. A literal
    /// Title or Text attribute wins, and the Loc attribute is looked up only when the literal is
    /// not valid. If the asset fails to load, only the logo is added.
    /// </summary>
    private void AddCreditsItemsToList() {
        mScrollList.RemoveItems(true);

        XmlElement root = FUtil.LoadXmlAsset("Data/TextNuggets");
        if (root != null)
        {
            foreach (XmlNode childNode in root.ChildNodes)
            {
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    XmlElement childEl = childNode as XmlElement;
                    string category = childEl.GetAttrib("Category");
                    if (!string.IsNullOrEmpty(category) && string.Compare(category, "Credit", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        string ignorePlatform = childEl.GetAttrib("IgnorePlatform", "");
                        if (!string.IsNullOrEmpty(ignorePlatform) && FAssetBundleManager.GetPlatformString() == ignorePlatform)
                        {
                            continue;
                        }

                        string title = childEl.GetAttrib("Title");
                        string titleLocString = childEl.GetAttrib("LocTitle");
                        if (!FCoreUtil.Valid(title) && FCoreUtil.Valid(titleLocString))
                        {
                            title = FLoc.GetString(titleLocString);
                        }

                        string credit = childEl.GetAttrib("Text");
                        string creditLocString = childEl.GetAttrib("LocText");
                        if (!FCoreUtil.Valid(credit) && FCoreUtil.Valid(creditLocString))
                        {
                            credit = FLoc.GetString(creditLocString);
                        }

                        if (!string.IsNullOrEmpty(credit))
                        {
                            //Unescape any escape characters like "\n" so that they show up
                            credit = Regex.Unescape(credit);
                        }

                        FCreditsListItem listItem = new FCreditsListItem(cScrollListItemSize, title, credit);
                        mScrollList.AddItem(listItem);
                    }
                }
            }
        }

        // The height is width × 452/1024, so with the 1168 width it is 515.5625.
        FCreditsListImageItem imageListItem = new FCreditsListImageItem(new Vector2(cScrollListItemSize.x, cScrollListItemSize.x * 452.0f / 1024.0f), "TFC_Logo_Support_VG_FINAL.png");
        mScrollList.AddItem(imageListItem);

        mScrollList.LayoutListContents(true, false);
        mScrollList.MarkDirtyRecursive();
        mScrollList.ScrollToTop();
    }

    public override void HandleKeyEvent(float deltaTime, FKeyEvent e) {
        if (e == null) {
            return;
        }

        // Escape closes the page when pressed with no modifiers.
        if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape, EventModifiers.None, true, true)) {
            CloseDialog();
            return;
        }
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e) {
        if (e == null) {
            return;
        }

        if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.OptionsMenu, true, true)) {
            CloseDialog();
            return;
        }

        if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.ScrollVert, true, false)) {
            // The value is negated before scaling: a ScrollVert value of 0.5 over a 0.016 s frame
            // passes 0.5 × −1 × 1500 × 0.016 = −12 to ScrollDown.
            mScrollList.ScrollDown(e.Val * -1.0f * cScrollSpeed * deltaTime, false);
            return;
        }
    }

    /// <summary>
    /// In gamepad mode only the glyph and its label are attached. Otherwise they are detached and
    /// the button is shown, except on mobile, where none of the three is attached.
    /// </summary>
    protected void OnInputModeChanged(bool gamepad) {
        if (gamepad) {
            mCloseGlyph.SetParent(mDialog);
            mCloseLabel.SetParent(mDialog);
        } else {
            mCloseGlyph.Unparent();
            mCloseLabel.Unparent();
        }

        if (gamepad || FApp.OnMobile()) {
            mCloseButton.Unparent();
        } else {
            mCloseButton.SetParent(mDialog);
        }
    }

    /// <summary>
    /// Reloads the glyph when prompt art changes, using the same lookup as the constructor.
    /// </summary>
    protected void OnPromptArtChanged() {
        string glyphPath = FInputManager.Instance.GetSmallGlyph(RewiredConsts.Action.OptionsMenu, FInputManager.RewiredPlayerForHumanPlayerA);
        mCloseGlyph.SetSprite(glyphPath);
    }
}
