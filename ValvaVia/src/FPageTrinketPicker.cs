/*
 * Shows a modal dialog that lists every trinket in one unit's inventory as a grid of tiles, one
 * tile per copy, and writes the chosen trinket's name into a socket on the player meta. SetData
 * has to run before the page is added to the stage, because HandleAddedToStage resolves the stored
 * unit ID through FApp.World when it builds the tiles. FillEntries rebuilds the tile list, the
 * grid and the selection grid in step and selects the first tile. Grid navigation and tile
 * callbacks both pass through UpdateForSelectionChange, which keeps the highlight and the detail
 * text in sync. The on-screen button, the gamepad action and pressing the selected tile all
 * confirm through HandleTrinketButton, which saves the choice and closes the dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPageTrinketPicker : FUIPage
{
    /// <summary>
    /// Stays -1 until SetData runs. FillEntries looks this ID up in FApp.World and leaves the page
    /// unchanged if the unit is not found.
    /// </summary>
    protected int mControlUnitID = -1;
    /// <summary>
    /// A negative value means there is no socket, so HandleTrinketButton only closes the dialog and
    /// writes nothing.
    /// </summary>
    protected int mSocketID = -1;
    /// <summary>
    /// HandleUpdate checks this every frame. When set, it rebuilds and re-lays out the page and
    /// then clears both flags.
    /// </summary>
    protected bool mNeedsFullUpdate = false;
    /// <summary>
    /// A lighter path than a full update: existing tiles reread their data and the detail panel is
    /// redrawn, with no rebuild.
    /// </summary>
    protected bool mNeedsContentRefresh = false;

    protected FUICollider mCollider;
    protected FNode mDialog = null;
    protected FSlicedSprite mBackground = null;
    protected FLabel mTitleLabel = null;
    protected FUIButton mCloseButton = null;
    protected FSprite mCloseGlyph = null;
    protected FLabel mCloseLabel = null;

    protected FNode mTrinketNode = null;
    protected FUIScrollListGrid mTrinketItemGrid = null;
    protected FLabel mNoTrinkets = null;
    /// <summary>
    /// Only UpdateForSelectionChange switches the highlight on or off for this tile. It can keep a
    /// tile that has no ProtoUnit without highlighting it.
    /// </summary>
    protected FNodePartyCharacterItem mSelectedTrinket = null; 
    protected FNode mSelectedTrinketDetailNode = null;
    protected FLabel mSelectedTrinketTitle = null;
    protected FLabel mSelectedTrinketDetails = null;
    protected FPanelInventoryInteractNode mTrinketButton = null;
    protected FUIButtonSelectionGrid mSelectionNode = null;

    protected Vector2 mDialogSize = Vector2.zero;
    protected Vector2 mTrinketItemSize = Vector2.zero;

    /// <summary>
    /// Holds one node per trinket copy, added in the same order as the grid and the selection grid.
    /// Because of this, a selection index can be used directly as an index into this list.
    /// </summary>
    protected List<FNodePartyCharacterItem> mTrinketItems = new List<FNodePartyCharacterItem>();
    protected int mSelectedNodeIndex = -1;


    public FPageTrinketPicker(string name) : base(name)
    {
        TransitionStyle = TransitionStyles.Fade;
        TransitionDialogInTime = 0.01f;
        TransitionDialogOutTime = 0.01f;
        TransitionFadeInTime = 0.01f;
        TransitionFadeOutTime = 0.01f;

        Modal = true;
        DarkenLower = true;
        
        // Every inner size in LayoutPage is derived from this fixed 1536x768 dialog.
        mDialogSize = new Vector2(1536.0f, 768.0f);

        mCollider = new FUICollider(Name + ".Collider", false);
        mCollider.SetParent(this);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mBackground = new FSlicedSprite("Dialog002.png");
        mBackground.SetParent(mDialog);
        mBackground.ExpandToFill(mDialog, 0.0f, 0.0f);

        mTitleLabel = new FLabel("DefaultStyle", FLoc.GetString("PageTrinketPicker.Title"), 64.0f, false, true, false);
        mTitleLabel.Color = FColorNames.Get("UI.Title");
        mTitleLabel.SetParent(mDialog);

        mCloseButton = new FUIButton(Name + "CloseButton");
        mCloseButton.SetParent(mDialog);
        mCloseButton.SetBackground("ButtonClose.png");
        mCloseButton.AddHandleRelease(HandleCloseButton);

        // The glyph and its label appear only in gamepad mode. OnInputModeChanged swaps them with
        // the mouse close button.
        mCloseGlyph = new FSprite(Name + ".CloseGlyph", FInputManager.Instance.GetSmallGlyph((int)(eGamepadPromptSmall.BUTTON_B), FInputManager.RewiredPlayerForHumanPlayerA));
        mCloseGlyph.SetParent(mDialog);

        mCloseLabel = new FLabel(Name + ".CloseLabel", "DefaultStyle", FLoc.GetString("CloseButton"), 36.0f, true, true, false);
        mCloseLabel.Justify(FNode.Sides.Left, FNode.Sides.Bottom);
        mCloseLabel.SetParent(mDialog);

        mTrinketNode = new FNode(Name + ".TrinketNode");
        mTrinketNode.SetParent(mDialog);

        mTrinketItemGrid = new FUIScrollListGrid(Name + ".TrinketGrid", FUIScrollListGrid.Orientations.Vertical, false);
        mTrinketItemGrid.ItemMargin = new Vector2(8.0f, 8.0f);
        mTrinketItemGrid.ItemInitPositionOffset = new Vector2(0.0f, 0.0f);
        mTrinketItemGrid.ClipToExtents = true;
        mTrinketItemGrid.SetParent(mTrinketNode);

        mNoTrinkets = new FLabel(Name + ".NoTrinkets", "DefaultStyle",  FLoc.GetString("PageTrinketPicker.NoTrinkets"), 36.0f, true, true, false);
        mNoTrinkets.Color = FColorNames.Get("UI.Detail");
        mNoTrinkets.Wrap = true;
        mNoTrinkets.SetParent(mTrinketNode);

        mSelectedTrinketDetailNode = new FNode(Name + ".SelectedTrinketDetailNode");
        mSelectedTrinketDetailNode.SetParent(mTrinketNode);

        mSelectedTrinketTitle = new FLabel(Name + ".SelectedTrinketTitle", "DefaultStyle", "", 48.0f, true, true, false);
        mSelectedTrinketTitle.Color = FColorNames.Get("UI.Title");
        mSelectedTrinketTitle.SetParent(mSelectedTrinketDetailNode);

        mSelectedTrinketDetails = new FLabel(Name + ".SelectedTrinketDetails", "DefaultStyle", "", 36.0f, true, true, false);
        mSelectedTrinketDetails.Color = FColorNames.Get("UI.Detail");
        mSelectedTrinketDetails.Justify(FNode.Sides.Right, FNode.Sides.Top);
        mSelectedTrinketDetails.Wrap = true;
        mSelectedTrinketDetails.SetParent(mSelectedTrinketDetailNode);


        // The same action ID is also handled in HandleGamepadEvent, so the gamepad button works
        // even when this panel is not focused.
        mTrinketButton = new FPanelInventoryInteractNode("SelectTrinketButton", (int)(eFantagridsActions.UI_PANEL_BUTTON_3), HandleTrinketButton);
        mTrinketButton.SetParent(mSelectedTrinketDetailNode);
        mTrinketButton.Enable(true);

        // Index changes go to UpdateSelectedButton, and pressing the selected tile confirms it
        // just like the trinket button does.
        mSelectionNode = new FUIButtonSelectionGrid(Name + ".SelectionNode", mTrinketItemGrid);
        mSelectionNode.AddOnSelectedButtonIndexChanged(UpdateSelectedButton);
        mSelectionNode.AddOnSelectedButtonPressed(HandleTrinketButton);
        mSelectionNode.SetParent(mDialog);
        mSelectionNode.SelectedButtonScale = 1.0f;
        mSelectionNode.AllowClearDuringUpdate = false;
        mSelectionNode.SelectionChangeInterval = 0.1f;
        mSelectionNode.SelectionChangeRepeatDelay = 0.2f;

    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        mCollider.DockInside(this, FNode.InnerDock.Middle, Futile.Screen.Size, 0.0f, 0.0f);
        mDialog.DockInside(this, FNode.InnerDock.Middle, mDialogSize, 0.0f, 0.0f);

        // Layout sizes.

        float padding = 24.0f;
        float spacing = 8.0f;

        Vector2 titleSize = new Vector2(1024.0f, 80.0f);
        // Example: the panel is 1536 - 48 = 1488 wide and 192 tall.
        Vector2 detailPanelSize = new Vector2(mDialogSize.x - padding*2.0f, 192.0f);

        Vector2 buttonSize = new Vector2(400.0f, 96.0f);
        // The title takes the panel width minus the button and one gap: 1488 - 8 - 400 = 1080. The
        // text below it gets 192 - 54 - 8 = 130 of height.
        Vector2 detailTitleSize = new Vector2(detailPanelSize.x - spacing - buttonSize.x, 54.0f);
        Vector2 detailPanelTextSize = new Vector2(detailTitleSize.x, detailPanelSize.y - detailTitleSize.y - spacing);

        // The grid gets the height left after padding, two gaps, the title and the detail panel:
        // 768 - 48 - 16 - 80 - 192 = 432.
        Vector2 trinketGridSize = new Vector2(mDialogSize.x - padding*2.0f, mDialogSize.y - padding*2.0f - spacing*2.0f - titleSize.y - detailPanelSize.y);
        mTrinketItemSize = new Vector2(160.0f, 160.0f);
        Vector2 trinketGridInternalSize = new Vector2(trinketGridSize.x, trinketGridSize.y);


        // Place parts.
        mTitleLabel.DockInside(mDialog, FNode.InnerDock.Top, titleSize, 0.0f, -padding);

        mCloseButton.DockInside(mDialog, FNode.InnerDock.Left, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
        mCloseGlyph.DockInside(mDialog, FNode.InnerDock.Left, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
        mCloseLabel.DockOutside(mCloseGlyph, FNode.OuterDock.Right, new Vector2(128.0f, FUI.Buttons.BackButtonSize.y), -8.0f, 0.0f);

        mTrinketNode.DockOutside(mTitleLabel, FNode.OuterDock.Bottom, trinketGridSize, 0.0f, -spacing);

        mTrinketItemGrid.DockInside(mTrinketNode, FNode.InnerDock.Middle, trinketGridInternalSize, 0.0f, 0.0f);
        // The grid has to know its own size and the tile size before the tiles are laid out and
        // placed.
        mTrinketItemGrid.UpdateSizes(trinketGridInternalSize, mTrinketItemSize, Vector2.zero);

        foreach(FNodePartyCharacterItem node in mTrinketItems)
        {
            node.Layout();
        }

        // Places the tiles again at the new sizes and resets the scroll, so a layout pass always
        // starts at the top of the list.
        mTrinketItemGrid.LayoutListContents();
        mTrinketItemGrid.ScrollToTop();

        mNoTrinkets.DockInside(mTrinketNode, FNode.InnerDock.Middle, trinketGridInternalSize, 0.0f, 0.0f);

        // The detail panel hangs below the grid, so moving the grid also moves the panel.
        mSelectedTrinketDetailNode.DockOutside(mTrinketNode, FNode.OuterDock.Bottom, detailPanelSize, 0.0f, -spacing);
        mSelectedTrinketTitle.DockInside(mSelectedTrinketDetailNode, FNode.InnerDock.TopLeft, detailTitleSize);
        mSelectedTrinketDetails.DockInside(mSelectedTrinketDetailNode, FNode.InnerDock.Bottom, detailPanelTextSize);
        // Docks the button outside the left edge of the detail text.
        mTrinketButton.DockOutside(mSelectedTrinketDetails, OuterDock.Left, buttonSize, spacing, 0f);

        MarkDirtyRecursive();
    }
    

	/// <summary>
	/// Stores only the unit's ID. The unit itself is looked up again in FillEntries each time the
	/// list is built.
	/// </summary>
	public void SetData(FUnit unit, int socketID)
	{
		mControlUnitID = unit.ID;
		mSocketID = socketID;
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

        // FillEntries preselects the first tile, and this call then highlights it and fills in the
        // details. If FillEntries returns early, whatever selection was there before is shown
        // again.
        FillEntries();
        UpdateForSelectionChange(mSelectedTrinket);

        LayoutPage();

        TransitionIn(mDialog);

        // These subscriptions are undone in HandleRemovedFromStage, so reopening the page does not
        // add duplicate handlers.
        Futile.Instance.AddSignalUpdate(HandleUpdate);

        FInputManager.AddOnInputModeChanged(OnInputModeChanged);
        FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);

        // The mode event fires only when the mode changes, so the current mode is applied here
        // directly.
        OnInputModeChanged(FInputManager.GamepadMode);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        Futile.Instance.RemoveSignalUpdate(HandleUpdate);

        FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
        FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
    }

	protected override void HandleUpdate()
	{
        base.HandleUpdate();

        // A full update rebuilds the tiles, which replaces the selection with the first tile, so
        // it also covers what a content refresh would do.
        if(mNeedsFullUpdate)
        {
            FillEntries();

            UpdateForSelectionChange(mSelectedTrinket);

            LayoutPage();
            mNeedsFullUpdate = false;
            mNeedsContentRefresh = false;

        }
        else if(mNeedsContentRefresh)
        {
            // Keeps the current tiles and selection and only rereads each tile's data.
            for(int i = 0;  i < mTrinketItems.Count; ++i)
            {
                mTrinketItems[i].UpdateData();
            }

            UpdateForSelectionChange(mSelectedTrinket);
            mNeedsContentRefresh = false;
        }
    }

    /// <summary>
    /// Each tile is given this as its callback. A null item is ignored, so the current selection
    /// stays as it is.
    /// </summary>
    public void SelectItem(FNodePartyCharacterItem item)
    {
        if(item == null)
        {
            return;
        }

        UpdateForSelectionChange(item);
    }

    protected void UpdateSelectedButton()
    {
        // An index outside the list, including -1 for no selection, clears the detail panel.
        if(mSelectionNode.SelectedButtonIndex < 0 || mSelectionNode.SelectedButtonIndex >= mTrinketItems.Count)
        {
            UpdateForSelectionChange(null);
            return;
        } 

        UpdateForSelectionChange(mTrinketItems[mSelectionNode.SelectedButtonIndex]);
    }

    /// <summary>
    /// Turns off the old highlight before the new item is stored. A null item, or one with no
    /// ProtoUnit, blanks the title and details and stays stored but unhighlighted.
    /// </summary>
    protected void UpdateForSelectionChange(FNodePartyCharacterItem item)
    {
        if(mSelectedTrinket != null)
        {
            mSelectedTrinket.SetSelected(false);
        }

        mSelectedTrinket = item;

        if(mSelectedTrinket == null || mSelectedTrinket.ProtoUnit == null)
        {
            mSelectedTrinketTitle.Text = "";
            mSelectedTrinketDetails.Text = "";
            return;
        }

        // Scrolls to the index the tile was given when it was created, which matches its position
        // in the grid.
        mTrinketItemGrid.ScrollToIndex(item.Index, true);

        mSelectedTrinket.SetSelected(true);

        // A copy already in use gets the "used" title format. HandleTrinketButton refuses to
        // confirm such a copy.
        if(mSelectedTrinket.Used)
        {
            mSelectedTrinketTitle.Text = FLoc.Format("PageTrinketPicker.UsedTrinket", mSelectedTrinket.ProtoUnit.VisibleName);
        }
        else
        {
            mSelectedTrinketTitle.Text = mSelectedTrinket.ProtoUnit.VisibleName;
        }

        mSelectedTrinketDetails.Text = FLocUtil.Details(mSelectedTrinket.ProtoUnit);

        MarkDirtyRecursive();
    }


    // Input.

    protected void OnInputModeChanged(bool gamepad)
    {
        // In gamepad mode the mouse close button is hidden and the glyph and label are shown. Any
        // other mode does the reverse.
        if(gamepad)
        {
            mCloseButton.Unparent();
            mCloseGlyph.SetParent(mDialog);
            mCloseLabel.SetParent(mDialog);
        }
        else
        {
            mCloseButton.SetParent(mDialog);
            mCloseGlyph.Unparent();
            mCloseLabel.Unparent();
        }
    }

    protected void OnPromptArtChanged()
    {
    }

    protected void HandleCloseButton(FUIButton button)
    {
        CloseDialog();
    }

    protected void CloseDialog()
    {
        // Closing only starts the transition out. No trinket data changes here.
        TransitionOut(mDialog);
    }

    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if(e == null)
        {
            return;
        }

        if(e.ConsumeMatchingKeyEvent(this, KeyCode.Escape))
        {
            CloseDialog();
            return;
        }
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        if(e == null)
        {
            return;
        }

        // Cancel plays its own close sound before closing. The mouse close button goes straight to
        // CloseDialog.
        if(e.ConsumeMatchingGamepadEvent(this, (int)(eFantagridsActions.UI_CANCEL_CURRENT_ACTION)))
        {
            FApp.SoundManager.PlaySoundSet("UIButtonClose");
            CloseDialog();
            return;
        }
        else if(e.ConsumeMatchingGamepadEvent(this, (int)(eFantagridsActions.UI_PANEL_BUTTON_3)))
        {
            HandleTrinketButton();
            return;
        }
    }

    /// <summary>
    /// The checks run in order. With no socket or no player meta, the dialog closes with no change.
    /// A used copy plays a fail sound and the dialog stays open. No selection, or one without a
    /// ProtoUnit, writes an empty name to the socket. Otherwise the trinket's name is written.
    /// </summary>
    protected void HandleTrinketButton()
    {
        if(mSocketID < 0 || FApp.PlayerMeta == null)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            CloseDialog();
            return;
        }

        if(mSelectedTrinket != null && mSelectedTrinket.Used)
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            return;
        }

        if(mSelectedTrinket == null || mSelectedTrinket.ProtoUnit == null)
        {
            FApp.PlayerMeta.SetActiveTrinket(mSocketID, "");
        }
        else
        {
            FApp.PlayerMeta.SetActiveTrinket(mSocketID, mSelectedTrinket.ProtoUnit.Name);
        }

        // The world page is refreshed only if it exists, so it shows the new socket contents.
        if(FApp.PageWorld != null)
        {
            FApp.PageWorld.RefreshTrinkets();
        }

        FApp.SoundManager.PlaySoundSet("UIButton");
        CloseDialog();
    }

    /// <summary>
    /// Returns false without touching the UI when there is no world or no matching unit. Returns
    /// true once the lists have been rebuilt.
    /// </summary>
    protected bool FillEntries()
    {
        FWorld world = FApp.World;
        if(world == null)
        {
            return false;
        }

        FUnit unit = world.GetUnit(mControlUnitID);
        if(unit == null || unit.ProtoUnit == null)
        {
            return false;
        }

        // Resets the selection before the rebuild so it never points at a tile that is about to be
        // removed.
        mSelectedTrinket = null;
        mSelectedNodeIndex = -1;
        int counter = 0;

        // All three collections are cleared together so their indices stay aligned when refilled.
        mTrinketItems.Clear();
        mTrinketItemGrid.RemoveItems(true);
        mSelectionNode.ClearSelectableNodes(clearSelectedButton: false);;

        List<FInventoryItem> inventoryItems = unit.Inventory.GetInventoryItems();
        for(int i = 0; i < inventoryItems.Count; ++i)
        {
            FProtoUnit protoUnit = inventoryItems[i].ProtoUnit;
            // Skips any inventory item that lacks the base trinket tag.
            if(!protoUnit.IsTag(FSimTagManager.BaseTrinketTagID))
            {
                continue;
            }


            // Example: with quantity 3 and 2 copies already active, copies 0 and 1 are marked Used
            // and copy 2 is free.
            int activeTrinketCount = 0;
            if(FApp.PlayerMeta != null)
            {
                activeTrinketCount = FApp.PlayerMeta.GetActiveTrinketCount(protoUnit.Name);
            }

            for(int count = 0; count < inventoryItems[i].Quantity; ++count)
			{
                // The counter runs across all items, not per item. It gives each tile its grid
                // index and a unique name suffix.
                FNodePartyCharacterItem node = new FNodePartyCharacterItem(FNodePartyCharacterItem.Modes.Trinket, Name + ".TR" + counter, protoUnit, counter, -1, SelectItem);
                mTrinketItems.Add(node);
                mTrinketItemGrid.AddItem(node);

                if(count < activeTrinketCount)
                {
                    node.Used = true;
                }
                else
                {
                    node.Used = false;
                }

                node.UpdateData();
                node.Layout();

                mSelectionNode.AddSelectableNode(node);
                counter++;
			}
        }

        // Defaults to the first tile whenever any tile exists.
        if(mSelectedTrinket == null && mTrinketItems.Count > 0)
        {
            mSelectedTrinket = mTrinketItems[0];
            mSelectedNodeIndex = 0;
        }

        // Forces the selection grid onto index 0, or onto -1 when the list is empty.
        mSelectionNode.SetSelectedButton(mSelectedNodeIndex, force: true);
        mTrinketItemGrid.ScrollToTop();

        // With no tiles, the empty-list message is shown and the trinket button is disabled.
        // Gamepad action 3 still reaches HandleTrinketButton.
        if(mTrinketItemGrid.NumberItems <= 0)
        {
            mNoTrinkets.SetParent(mTrinketNode);
            mTrinketButton.Enable(false);
        }
        else
        {
            mNoTrinkets.Unparent();
            mTrinketButton.Enable(true);
        }

        return true;
	}
}
