/*
 * Shows a modal dialog listing every display resolution from Unity's Screen.resolutions as a
 * scrollable column of buttons, from the array's last entry to its first. Choosing an item calls
 * SelectResolution, which raises mResolutionChangedEvent with that resolution and the stored
 * full-screen flag. While the page is on stage it subscribes its own ChangeResolution, which
 * stores the choice, rebuilds the list and applies the video mode. The selection node holds the
 * same items in the same order, so gamepad navigation scrolls the list to the selected index. The
 * close control switches between a button and a glyph-plus-label with the input mode.
 */
using System;
using UnityEngine;

#region FPageResolutionPicker

public class FPageResolutionPicker : FUIPage
{
    /// <summary>
    /// Static and rewritten by LayoutPage (its height becomes dialog height minus 200), so every
    /// picker instance shares the value.
    /// </summary>
    protected static Vector2 mScrollSize = new Vector2(600f, 640f);
    /// <summary>
    /// Computed once from the initial scroll width: 600 - 50 = 550 wide and 100 tall. It does not
    /// follow later changes to mScrollSize.
    /// </summary>
    protected static Vector2 mItemSize = new Vector2(mScrollSize.x - 50f, 100f);
    protected Vector2 mDialogSize = Vector2.zero;
    /// <summary>
    /// 600 - 16 = 584 by 100 - 8 = 92.
    /// </summary>
    protected Vector2 mBackgroundSize = new Vector2(mScrollSize.x - 16f, mItemSize.y - 8f);
    protected float mItemBorderSize = 8f;
    protected FUICollider mBackground;
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FUIScrollListGrid mItemList;
    protected FLabel mTitle;
    protected FUIButton mCloseButton;
    protected FSprite mCloseGlyph;
    protected FLabel mCloseLabel;
    protected FUIButtonSelectionNode mSelectables;
    protected int mTeamIndex = -1;
    protected event Action<Resolution, bool> mResolutionChangedEvent;

    public Vector2 ItemSize
    {
        get
        {
            return mItemSize;
        }
    }

    public Vector2 BackgroundSize
    {
        get
        {
            return this.mBackgroundSize;
        }
    }

    public float ItemBorderSize
    {
        get
        {
            return this.mItemBorderSize;
        }
    }

    public FPageResolutionPicker(string name)
        : base(name)
    {
        this.TransitionDialogInEaseType = GoEaseType.BackIn;
        this.TransitionDialogOutEaseType = GoEaseType.QuadIn;
        this.TransitionDialogInTime = 0.25f;
        this.TransitionDialogOutTime = 0.15f;
        this.TransitionFadeInTime = 0.1f;
        this.TransitionFadeOutTime = 0.1f;
        this.TransitionStyle = FUIPage.TransitionStyles.Fade;
        this.Modal = true;
        // A full-screen collider behind the dialog; LayoutPage sizes it to the screen.
        this.mBackground = new FUICollider("Background", false);
        this.mBackground.SetParent((FNode) this);
        this.mDialog = new FNode("Dialog");
        this.mDialog.SetParent((FNode) this);
        this.mDialogBackground = new FSlicedSprite("Dialog002.png");
        this.mDialogBackground.SetParent(this.mDialog);
        this.mTitle = new FLabel("DefaultStyle", FLoc.GetString("ResolutionPicker.Title"), 48f);
        this.mTitle.SetParent(this.mDialog);
        this.mItemList = new FUIScrollListGrid("ResolutionList", FUIScrollListGrid.Orientations.Vertical);
        this.mItemList.UpdateSizes(mScrollSize, FPageResolutionPicker.mItemSize, new Vector2(32f, FPageResolutionPicker.mScrollSize.y));
        this.mItemList.SetParent(this.mDialog);
        // HandleDeselect is empty. It is registered with half the item width, 275.
        this.mItemList.AddSignalDeselect(new Action(this.HandleDeselect), mItemSize.x * 0.5f);
        this.mItemList.ClipToExtents = true;

        mCloseButton = new FUIButton("BackButton");
        mCloseButton.SetParent((FNode) mDialog);
        mCloseButton.SetBackground("ButtonClose.png");
        mCloseButton.AddHandleRelease(new Action<FUIButton>(HandleBackButton));

        // closeGlyph
        
        mCloseGlyph = new FSprite(Name + ".CloseGlyph", FInputManager.Instance.GetSmallGlyph((int) eInput.Cancel, FInputManager.RewiredPlayerForHumanPlayerA));
        
        // closeLabel
        
        mCloseLabel = new FLabel(Name + ".CloseLabel", "DefaultStyle", FLoc.GetString("CloseButton"), 36f, true);
        mCloseLabel.Justify(FNode.Sides.Left, FNode.Sides.Center);

        
        this.mSelectables = new FUIButtonSelectionNode(this.Name + ".Selectables");
        this.mSelectables.SetParent((FNode) this);
        this.mSelectables.ClearSelectableNodes(true, false);
        // Scrolling by the selected index relies on UpdateResolutionItemList adding list items and
        // selectables in the same order.
        this.mSelectables.AddOnSelectedButtonIndexChanged(new Action(UpdateScrollView));
        this.mSelectables.AllowSelectionEffects = false;
        this.UpdateResolutionItemList();
    }
    protected void UpdateScrollView()
    {
        this.mItemList.ScrollToIndex(this.mSelectables.SelectedButtonIndex);
    }

    public override void LayoutPage()
    {
        base.LayoutPage();
        this.mBackground.SetSize(Futile.Screen.Size);
        this.mBackground.DockInside((FNode) this, FNode.InnerDock.Middle, Futile.Screen.Size);
        // The dialog is 800 wide and 128 shorter than the screen, and the list is 200 shorter than
        // that. For example, a 1080-high screen gives a 952-high dialog and a 752-high list.
        this.mDialogSize = new Vector2(800f, (float) ((double) Futile.Screen.Height - 128.0));
        this.mDialog.DockInside((FNode) this, FNode.InnerDock.Middle, mDialogSize);
        mScrollSize.y = (float) ((double) this.mDialogSize.y - 200.0);
        this.mDialogBackground.Color = Color.white;
        this.mDialogBackground.DockInside(this.mDialog, FNode.InnerDock.Middle, mDialogSize);
        this.mTitle.Color = Color.white;
        this.mTitle.DockInside(this.mDialog, FNode.InnerDock.Top, 368f, 72f, 0.0f, -32f);
        this.mItemList.DockInside(this.mDialog, FNode.InnerDock.Middle, mScrollSize, 0.0f, -36f);

        mCloseButton.DockInside((FNode) mDialogBackground, FNode.InnerDock.TopRight, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
        
        if (FInputManager.GamepadMode)
            mCloseButton.Unparent();
        else
            mCloseButton.SetParent((FNode) mDialogBackground);
        
        mCloseGlyph.DockInside((FNode) mDialogBackground, FNode.InnerDock.TopRight, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
        
        mCloseLabel.DockOutside((FNode) mCloseGlyph, FNode.OuterDock.Left, new Vector2 (128f, FUI.Buttons.BackButtonSize.y), -8f);

        this.mItemList.LayoutListContents();
        this.MarkDirtyRecursive();
        this.mItemList.ScrollToTop();
        // Rebuilding the list at the end of layout also resets the selection to the first item.
        this.UpdateResolutionItemList();
    }

    protected void OnInputModeChanged(bool gamepad)
    {
        foreach (FUIScrollListItem mListItem in this.mItemList.ListItems)
        {
            // Items of other types in the list are skipped; only picker items forward the mode
            // change to their button.
            if (mListItem is FResolutionPickerItem)
                (mListItem as FResolutionPickerItem).OnInputModeChanged(gamepad);
        }
        
        
        if (gamepad)
        {
            mCloseGlyph.SetParent((FNode) mDialogBackground);
            mCloseLabel.SetParent((FNode) mDialogBackground);
            mCloseButton.Unparent();
            mSelectables.SetSelectedButton(0, false, true);
        }
        else
        {
            mCloseGlyph.Unparent();
            mCloseLabel.Unparent();
            mCloseButton.SetParent((FNode) mDialogBackground);
        }
    }
    
    protected void OnPromptArtChanged()
    {
        string glyph = FInputManager.Instance.GetSmallGlyph((int) eInput.Cancel, FInputManager.RewiredPlayerForHumanPlayerA);
        mCloseGlyph.SetSprite(glyph);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // Laid out before the input-mode callbacks run, so the close controls are already docked
        // when they are attached.
        this.LayoutPage();
        FInputManager.AddOnInputModeChanged(new System.Action<bool>(OnInputModeChanged));
        FInputManager.AddOnPromptArtChanged(new System.Action(OnPromptArtChanged));
        OnInputModeChanged(FInputManager.GamepadMode);
        // AddResolutionChangedEvent removes before adding, so entering the stage again does not
        // subscribe ChangeResolution twice.
        this.AddResolutionChangedEvent(new Action<Resolution, bool>(ChangeResolution));
        this.mItemList.ScrollToTop();
        this.TransitionIn(this.mDialog);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        this.RemoveResolutionChangedEvent(new Action<Resolution, bool>(ChangeResolution));
        FInputManager.RemoveOnInputModeChanged(new System.Action<bool>(OnInputModeChanged));
        FInputManager.RemoveOnPromptArtChanged(new System.Action(OnPromptArtChanged));
    }

    protected void UpdateResolutionItemList()
    {
        this.mItemList.RemoveItems();
        this.mSelectables.ClearSelectableNodes(true, false);

        // Iterates from the last array entry down; each item keeps its original array index i.
        for (int i = Screen.resolutions.Length-1; i >=0 ; i--)
        {
            var resolution = Screen.resolutions[i];
            // Only width and height are compared, not the refresh rate. With 1920×1080 stored,
            // entries for 1920×1080 at 60 Hz and at 144 Hz are both marked current.
            bool current = FApp.PlayerData.ResolutionWidth == resolution.width &&  FApp.PlayerData.ResolutionHeight == resolution.height;
            FResolutionPickerItem resolutionPickerItem = new FResolutionPickerItem (this, i, resolution, current);
            this.mItemList.AddItem((FUIScrollListItem) resolutionPickerItem);
            this.mSelectables.AddSelectableNode((IButtonSelectionInterface) resolutionPickerItem);
        }
        
        this.mItemList.LayoutListContents();
        this.mItemList.MarkDirtyRecursive();
        this.mItemList.ScrollToTop();
        // Index 0 is the first item added, which is the last entry of Screen.resolutions.
        this.mSelectables.SetSelectedButton(0, false, true);
    }

    protected void HandleBackButton(FUIButton button)
    {
        CloseDialog();
    }
    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        TransitionOut( mDialog );
    }
    protected void HandleDeselect()
    {
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        if (e == null)
            return;
        // Cancel closes the dialog, matching Escape and the close button.
        if (e.ConsumeMatchingGamepadEvent((FInputHandlerInterface) this, (int) eInput.Cancel))
        {
            FApp.SoundManager.PlaySoundSet("UIButtonClose");
            TransitionOut(mDialog);
            return;
        }
    }
    
    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null)
            return;
        if (e.ConsumeMatchingKeyEvent((FInputHandlerInterface) this, KeyCode.Escape, EventModifiers.None, true, true))
        {
            CloseDialog();
            return;
        }
    }
    
    public void SelectResolution(int slotIndex, Resolution resolution)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        if (this.mResolutionChangedEvent != null)
            this.mResolutionChangedEvent(resolution, FApp.PlayerData.FullScreen);
        TransitionOut(mDialog);
    }

    private void ChangeResolution(Resolution r, bool fullScreen)
    {
        // Stores the size and refresh rate, rebuilds the list so the highlight follows the new
        // value, then applies the video mode.
        FApp.PlayerData.SetResolution(r.width, r.height, r.refreshRate, fullScreen);
        UpdateResolutionItemList();
        FApp.UpdateVideoMode();
    }

    public void AddResolutionChangedEvent(Action<Resolution, bool> d)
    {
        this.mResolutionChangedEvent -= d;
        this.mResolutionChangedEvent += d;
    }

    public void RemoveResolutionChangedEvent(Action<Resolution, bool> d)
    {
        this.mResolutionChangedEvent -= d;
    }
}

#endregion
