/*
 * Shows the party panel: a grid of player character tiles with a details pane beside it, and below
 * them a row of active trinket slots with a details pane and a button that opens the trinket
 * picker. Most work is deferred. Being added to the stage, an input mode change or NeedsFullLayout
 * sets mNeedsFullUpdate, and the per-frame HandleUpdate then rebuilds the tiles with FillEntries,
 * restores the selection and recomputes sizes in Layout. The selection is held twice, as
 * mSelectedButtonIndex into the base class's selectable list and as mSelectedCharacterItem. The
 * UpdateForSelectionChange overloads keep those two and the detail texts in step.
 */
using System.Collections.Generic;
using UnityEngine;
using TorneVik;
using ValvaVia;

public class FNodeParty : FUIButtonSelectionNode {
    /// <summary>
    /// Requests a rebuild of every tile plus a relayout on the next HandleUpdate, which clears it
    /// afterwards.
    /// </summary>
    protected bool mNeedsFullUpdate = false;
    /// <summary>
    /// Requests a lighter refresh on the next HandleUpdate that re-reads each tile's data without
    /// rebuilding the tiles or laying out again.
    /// </summary>
    protected bool mNeedsContentRefresh = false;
    
    public Vector2 Size { get { return mSize; } }
    /// <summary>
    /// Cached panel size, refreshed from FPageWorld.PanelSize at the start of each Layout; every
    /// other size is derived from it.
    /// </summary>
    protected Vector2 mSize = Vector2.zero;

    /// <summary>
    /// ID of the unit whose trinkets the picker edits; stays -1 until SetDataAndLayout supplies a
    /// unit.
    /// </summary>
    protected int mControlUnitID = -1;
    
    protected FNode mDialog = null;
    protected FSlicedSprite mDialogBackground = null;
    protected FSlicedSprite mCharacterItemGridBackground = null;
    protected FUIScrollListGrid mCharacterItemGrid = null;
    protected Vector2 mCharacterItemSize = Vector2.zero;
    protected List<FNodePartyCharacterItem> mCharacterItems = new List<FNodePartyCharacterItem>();
    
    /// <summary>
    /// The tile whose details are shown, either a character or a trinket tile; it is the tile that
    /// last had SetSelected(true) called on it.
    /// </summary>
    protected FNodePartyCharacterItem mSelectedCharacterItem = null;
    protected FNode mSelectedCharacterItemArea = null;
    
    protected FLabel mSelectedCharacterItemDetails1 = null;
    protected Vector2 mSelectedCharacterItemDetailSize = Vector2.one;
    
    protected FNode mTrinketNode = null;
    protected FLabel mTrinketNodeTitle = null;
    protected FUIScrollListGrid mTrinketItemGrid = null;
    protected Vector2 mTrinketItemSize = Vector2.zero;
    /// <summary>
    /// Trinket slot tiles in the order of the player's active trinkets; they reuse the character
    /// tile class in Trinket mode.
    /// </summary>
    protected List<FNodePartyCharacterItem> mTrinketItems = new List<FNodePartyCharacterItem>();
    protected FNode mTrinketDetailNode = null;
    protected FLabel mTrinketDetails = null;
    /// <summary>
    /// Opens the trinket picker; it is enabled only while a trinket tile is selected.
    /// </summary>
    protected FPanelInventoryInteractNode mTrinketButton = null;
    
    public FPageWorld.PanelOrder PanelOrder { get; protected set; } = FPageWorld.PanelOrder.Party;
    public override int RequiredInputMapCategoryID { get { return RewiredConsts.Category.GenericUI; } }
    
    
    public FNodeParty(string name) : base(name) {
        
        // FillEntries restores the selection itself, so the base class is told not to reset it
        // when the panel is added to the stage.
        SelectedButtonScale = 1f;
        ResetSelectedButtonOnAddedToStage = false;
        AllowClearDuringUpdate = false;
        
        mDialog = new FNode(name + ".Dialog");
        mDialog.SetParent(this);

        mDialogBackground = new FSlicedSprite("DialogTabBody.png");
        mDialogBackground.SetParent(mDialog);
        mDialogBackground.ExpandToFill(mDialog);

        mCharacterItemGridBackground = new FSlicedSprite(name + ".CharacterItemGridBackground", "Dialog001.png");
        mCharacterItemGridBackground.SetParent(mDialog);
        
        mCharacterItemGrid = new FUIScrollListGrid(Name + ".CharacterGrid", FUIScrollListGrid.Orientations.Vertical, false);
        mCharacterItemGrid.ItemMargin = new Vector2(8, 8);
        mCharacterItemGrid.ItemInitPositionOffset = new Vector2(0, 0);
        mCharacterItemGrid.ClipToExtents = true;
        mCharacterItemGrid.SetParent(mDialog);
        
        mSelectedCharacterItemArea = new FNode(name + ".SelectedCharacterItemArea");
        mSelectedCharacterItemArea.SetParent(mDialog);
        
        mSelectedCharacterItemDetails1 = new FLabel(Name + ".SelectedCharacterItemDetails1", "DefaultStyle", "", 36, false, true, true);
        mSelectedCharacterItemDetails1.ClipAndWrap(true);
        mSelectedCharacterItemDetails1.Color = FColorNames.Get("UI.Detail");
        mSelectedCharacterItemDetails1.Justify(FNode.Sides.Left, FNode.Sides.Top);
        mSelectedCharacterItemDetails1.SetParent(mSelectedCharacterItemArea);

        mTrinketNode = new FNode(Name + ".TrinketNode");
        mTrinketNode.SetParent(mDialog);

        mTrinketNodeTitle = new FLabel(Name + ".TrinketNodeTitle", "DefaultStyle", FLoc.GetString("PageParty.Trinkets.Title"), 48, true, true, false);
        mTrinketNodeTitle.Color = FColorNames.Get("UI.Title");
        mTrinketNodeTitle.Justify(FNode.Sides.Left, FNode.Sides.Bottom);
        mTrinketNodeTitle.SetParent(mTrinketNode);
        
        mTrinketItemGrid = new FUIScrollListGrid(Name + ".TrinketGrid", FUIScrollListGrid.Orientations.Horizontal, false);
        mTrinketItemGrid.ItemMargin = new Vector2(8, 8);
        mTrinketItemGrid.ItemInitPositionOffset = new Vector2(0, 0);
        mTrinketItemGrid.ClipToExtents = true;
        mTrinketItemGrid.SetParent(mTrinketNode);

        mTrinketDetailNode = new FNode(Name + ".TrinketDetailNode");
        mTrinketDetailNode.SetParent(mTrinketNode);

        mTrinketDetails = new FLabel(Name + ".TrinketDetails", "DefaultStyle", FLoc.GetString("PageParty.NoTrinketSelected"), 36, true, true, false);
        mTrinketDetails.Color = FColorNames.Get("UI.Detail");
        mTrinketDetails.Justify(FNode.Sides.Center, FNode.Sides.Top);
        mTrinketDetails.Wrap = true;
        mTrinketDetails.SetParent(mTrinketDetailNode);

        // The button calls HandleTrinketButton, the same path the gamepad Interaction action takes
        // while a trinket is selected.
        mTrinketButton = new FPanelInventoryInteractNode("ChangeTrinketsButton", FInputGamepadActions.Interaction, HandleTrinketButton);
        mTrinketButton.SetParent(mTrinketDetailNode);
    }
    
    /// <summary>
    /// Derives every child size from the panel size and docks the children. For a 1600x1000 panel,
    /// maxGridSize is (1552, 560), the character grid (776, 512) and each character tile (128,
    /// 256). The trinket area is (1536, 368), the five-slot trinket list (840, 160) and the details
    /// column (672, 368). In that column the button takes 96 of the height and the text the
    /// remaining 264.
    /// </summary>
    public void Layout() {
        UpdateSizeAndOffset();
        
        //--[POSITIONING]--//
        mDialog.DockInside(this, InnerDock.Bottom, mSize, 0f, FPageWorld.cPanelMargin);
        
        int charGridMargin = 24;
        int innerGridMargin = 8;

        //--[SIZING]--//
        Vector2 maxGridSize = new Vector2(mSize.x - charGridMargin * 2, 512 + charGridMargin * 2);
        // The character grid takes half the width and the details pane takes the other half.
        Vector2 gridSizeMinusMargins = new Vector2(maxGridSize.x / 2, maxGridSize.y - charGridMargin * 2);

        Vector2 charListSize = new Vector2(32, gridSizeMinusMargins.y);

        // Tiles are a quarter as wide and half as tall as the grid, so a 512 high grid gives
        // 128x256 tiles.
        mCharacterItemSize = new Vector2(gridSizeMinusMargins.y / 4, gridSizeMinusMargins.y / 2);

        Vector2 charDetailSize = new Vector2(gridSizeMinusMargins.x, gridSizeMinusMargins.y);
        mSelectedCharacterItemDetailSize = new Vector2(charDetailSize.x, charDetailSize.y);

        // The trinket area gets the height left below the character block after three margins.
        Vector2 trinketMaxGridSizeMinusMargins = new Vector2(maxGridSize.x - innerGridMargin * 2,  mSize.y - maxGridSize.y - charGridMargin * 3);

        Vector2 trinketGridTitleSize = new Vector2(600, 54);
        mTrinketItemSize = new Vector2(160, 160);

        // Leaves room for exactly five trinket tiles, with a margin after each.
        Vector2 trinketListSize = new Vector2(mTrinketItemSize.x * 5 + innerGridMargin * 5, mTrinketItemSize.y);
        Vector2 trinketGridSize = new Vector2(trinketMaxGridSizeMinusMargins.x - trinketListSize.x - innerGridMargin * 3,  trinketMaxGridSizeMinusMargins.y);

        Vector2 trinketActionSize = new Vector2(trinketGridSize.x * 0.6f, 96);
        Vector2 trinketDetailsSize = new Vector2(trinketGridSize.x, trinketMaxGridSizeMinusMargins.y - innerGridMargin - trinketActionSize.y);

        mCharacterItemGridBackground.DockInside(mDialog, InnerDock.Top, maxGridSize, 0, -charGridMargin);
        mCharacterItemGrid.DockInside(mCharacterItemGridBackground, InnerDock.Left, gridSizeMinusMargins, charGridMargin, 0);
        
        mCharacterItemGrid.UpdateSizes(gridSizeMinusMargins, mCharacterItemSize, charListSize);
        int charMargin = 8;
        // Spreads the character tiles evenly across the grid width when they fit. For example,
        // four 128 wide tiles in a 776 wide grid leave 264, so each gap becomes floor(264 / 3) =
        // 88. With one tile, or when the tiles are wider than the grid, the default of 8 stays.
        // The count check also prevents a division by zero.
        if (gridSizeMinusMargins.x > mCharacterItems.Count * mCharacterItemSize.x && mCharacterItems.Count > 1) {
            charMargin = Mathf.FloorToInt((gridSizeMinusMargins.x - (mCharacterItems.Count * mCharacterItemSize.x)) / (mCharacterItems.Count - 1));    
        }
        mCharacterItemGrid.ItemMargin = new Vector2(charMargin, 0);
        
        // Reapplies the highlight and detail text for the current button index before the tiles
        // lay out.
        UpdateForSelectionChange();
        foreach (FNodePartyCharacterItem charItem in mCharacterItems) {
            charItem.Layout();
        }
        // Tiles are laid out before the grid positions them, and the grid is scrolled back to its
        // start after each layout.
        mCharacterItemGrid.LayoutListContents();
        mCharacterItemGrid.ScrollToLeft();
        
        mSelectedCharacterItemArea.DockInside(mCharacterItemGridBackground, InnerDock.Right, charDetailSize, -charGridMargin, 0);
        mSelectedCharacterItemDetails1.DockInside(mSelectedCharacterItemArea, InnerDock.Center, mSelectedCharacterItemDetailSize);

        mTrinketNode.DockInside(mDialog, InnerDock.Bottom, trinketMaxGridSizeMinusMargins, 0f, charGridMargin);

        mTrinketNodeTitle.DockInside(mTrinketNode, InnerDock.TopLeft, trinketGridTitleSize);
        mTrinketItemGrid.DockInside(mTrinketNode, InnerDock.BottomLeft, trinketListSize, charGridMargin, 0);

        mTrinketItemGrid.UpdateSizes(trinketListSize, mTrinketItemSize, Vector2.zero);
        foreach (FNodePartyCharacterItem charItem in mTrinketItems) {
            charItem.Layout();
        }
        mTrinketItemGrid.LayoutListContents();
        mTrinketItemGrid.ScrollToLeft();

        mTrinketDetailNode.DockInside(mTrinketNode, InnerDock.Right, trinketGridSize);
        mTrinketDetails.DockInside(mTrinketDetailNode, InnerDock.Top, trinketDetailsSize);
        mTrinketButton.DockInside(mTrinketDetailNode, InnerDock.Bottom, trinketActionSize);
    }

    /// <summary>
    /// Only schedules a full rebuild; the mode value itself is not used.
    /// </summary>
    protected void OnInputModeChanged(bool gamepad) {
        mNeedsFullUpdate = true;
    }

    protected void UpdateSizeAndOffset() {
        mSize = FPageWorld.PanelSize;
    }

    /// <summary>
    /// Hides the carousel, brings the panel to the top and subscribes to per-frame updates and
    /// input mode changes. Calling OnInputModeChanged at once also schedules the first full
    /// rebuild. HandleRemovedFromStage undoes both subscriptions and shows the HUD elements again.
    /// </summary>
    public override void HandleAddedToStage() {
        if (FApp.PageWorld != null) {
            FApp.PageWorld.ShowCarousel(false);
        }

        MoveToTop();
        
        base.HandleAddedToStage();
        
        Futile.Instance.AddSignalUpdate(HandleUpdate);

        mNeedsFullUpdate = true;
        
        FInputManager.AddOnInputModeChanged(OnInputModeChanged);
        OnInputModeChanged(FInputManager.GamepadMode);

        if (FApp.PageWorld != null) {
            FApp.PageWorld.HideHudElements(false);
        }
    }

    public override void HandleRemovedFromStage() {
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);

        if (FApp.PageWorld != null) {
            FApp.PageWorld.ShowHudElements();
        }
        
        FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
        
        base.HandleRemovedFromStage();
    }

    /// <summary>
    /// Runs each frame while the panel is on stage. A full update rebuilds the tiles, restores the
    /// selection and then lays out. It also covers any pending content refresh, which is why both
    /// flags are cleared. A content refresh only reloads each tile's data and redraws the current
    /// selection.
    /// </summary>
    protected override void HandleUpdate() {
        base.HandleUpdate();
        
        if (mNeedsFullUpdate) {
            FillEntries();
            
            // FillEntries has already picked the tile; this call reapplies its highlight and
            // detail text.
            UpdateForSelectionChange(mSelectedCharacterItem);
            
            Layout();

            mNeedsFullUpdate = false;
            mNeedsContentRefresh = false;
        } else if (mNeedsContentRefresh) {
            // refresh display with new content
            
            for (int i = 0; i < mCharacterItems.Count; i++) {
                mCharacterItems[i].UpdateData();
            }
            for (int i = 0; i < mTrinketItems.Count; i++) {
                mTrinketItems[i].UpdateData();
            }
            
            UpdateForSelectionChange(mSelectedCharacterItem);

            mNeedsContentRefresh = false;
        }
    }

    /// <summary>
    /// Closing goes through the world page's carousel rather than removing this node directly.
    /// </summary>
    public void Close() {
        FApp.SoundManager.PlaySoundSet("UIPage.Close");

        FApp.PageWorld.CloseCarousel();
    }

    /// <summary>
    /// Records the unit whose trinkets the picker will edit and lays out at once with the tiles
    /// that already exist; the full rebuild follows on the next HandleUpdate.
    /// </summary>
    public void SetDataAndLayout(FUnit unit) {
        mNeedsFullUpdate = true;
        mControlUnitID = unit.ID;
        
        Layout();
    }

    public void NeedsFullLayout() {
        mNeedsFullUpdate = true;
    }

    /// <summary>
    /// Escape closes the panel; other keys are ignored here and are not passed on to the base
    /// class.
    /// </summary>
    public override void HandleKeyEvent(float deltaTime, FKeyEvent e) {
        if (e == null) {
            return;
        }

        if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape, EventModifiers.None, true)) {
            Close();
            return;
        }
    }
    
    /// <summary>
    /// Actions are tested in order, and the first match is consumed. Interaction opens the trinket
    /// picker only when a trinket tile is selected. Otherwise it falls through to the base class
    /// along with every action not handled here. HUDTrinkets and HUDClass step to the next and
    /// previous panel.
    /// </summary>
    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e) {
        if (e == null) {
            return;
        }
        if (e.RewiredPlayer == null) {
            return;
        }
        if (FApp.World == null) {
            return;
        }
        
        if (mSelectedCharacterItem != null && mSelectedCharacterItem.Mode == FNodePartyCharacterItem.Modes.Trinket && e.ConsumeMatchingGamepadEvent(this, FInputGamepadActions.Interaction, true)) {
            HandleTrinketButton();
            return;
        }
        
        if (e.ConsumeMatchingGamepadEvent(this, FInputGamepadActions.MenuBack, true)) {
            Close();
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, FInputGamepadActions.MenuPause, true)) {
            Close();
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, FInputGamepadActions.HUDTrinkets, true)) {
            FApp.PageWorld.NextPanel();
            return;
        }
        if (e.ConsumeMatchingGamepadEvent(this, FInputGamepadActions.HUDClass, true)) {
            FApp.PageWorld.PreviousPanel();
            return;
        }
        
        base.HandleGamepadEvent(deltaTime, e);
    }

    /// <summary>
    /// Opens the picker for the selected trinket slot. ActiveIndex is the slot's position among the
    /// active trinkets. The unit is looked up by mControlUnitID, and the picker's data is set only
    /// when a world exists.
    /// </summary>
    protected void HandleTrinketButton() {
        if (mSelectedCharacterItem == null || mSelectedCharacterItem.Mode != FNodePartyCharacterItem.Modes.Trinket) {
            return;
        }

        int trinketIndex = mSelectedCharacterItem.ActiveIndex;
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (FApp.World != null) {
            FApp.HUD.PageTrinketPicker.SetData(FApp.World.GetUnit(mControlUnitID), trinketIndex);
        }
        FApp.HUD.PushPage(FApp.HUD.PageTrinketPicker, true);
    }
    
    /// <summary>
    /// Rebuilds every tile and restores the previous selection. A character is remembered by proto
    /// unit name, since its index can shift, and a trinket by its slot index. With nothing
    /// remembered, the first unlocked character is chosen. If nothing matches, the first character
    /// tile is used.
    /// </summary>
    protected void FillEntries() {
        string selectionName = "";
        int selectionTrinketIndex = -1;
        if (mSelectedCharacterItem != null) {
            if (mSelectedCharacterItem.Mode == FNodePartyCharacterItem.Modes.Character && mSelectedCharacterItem.ProtoUnit != null) {
                selectionName = mSelectedCharacterItem.ProtoUnit.Name;
            } else if (mSelectedCharacterItem.Mode == FNodePartyCharacterItem.Modes.Trinket) {
                selectionTrinketIndex = mSelectedCharacterItem.ActiveIndex;
            }
        }
        // Cleared before ClearSelectableNodes so neither keeps pointing at a tile about to be
        // discarded.
        mSelectedCharacterItem = null;
        mSelectedButtonIndex = -1;
        
        ClearSelectableNodes();
        
        mCharacterItems.Clear();
        mCharacterItemGrid.RemoveItems();

        mTrinketItems.Clear();
        mTrinketItemGrid.RemoveItems();

        // Counts every tile added, characters first and then trinkets, so it equals each tile's
        // index in the selectable list that mSelectedButtonIndex refers to.
        int itemCount = 0;

        for (int i = 0; i < FMeta.PlayerCharacterManager.ProtoPlayerCharacters.Count; i++) {
            FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(FMeta.PlayerCharacterManager.ProtoPlayerCharacters[i].ProtoUnitName);
            // Characters whose proto unit cannot be found get no tile, and itemCount is not
            // advanced for them.
            if (protoUnit == null) {
                continue;
            }
            FNodePartyCharacterItem charItem = new FNodePartyCharacterItem(FNodePartyCharacterItem.Modes.Character, Name + ".PC" + itemCount, protoUnit, itemCount, 0, SelectItem);
            mCharacterItems.Add(charItem);
            mCharacterItemGrid.AddItem(charItem);
            charItem.Layout();
            
            AddSelectableNode(charItem);

            if (mSelectedCharacterItem == null) {
                if (!string.IsNullOrEmpty(selectionName)) {
                    if (charItem.ProtoUnit.Name == selectionName) {
                        mSelectedCharacterItem = charItem;
                        mSelectedButtonIndex = itemCount;
                    }    
                } else if (selectionTrinketIndex < 0 && !charItem.Locked) {
                    mSelectedCharacterItem = charItem;
                    mSelectedButtonIndex = itemCount;
                }
            }
            
            itemCount++;
        }
        
        // Adds one tile per active trinket entry, stopping at MaximumActiveTrinkets. An entry
        // whose proto unit comes back null still gets a tile, which shows as an empty socket.
        if (FApp.PlayerMeta != null) {
            int activeTrinketCount = 0;
            foreach (string trinketName in (FApp.PlayerMeta.ActiveTrinkets.Values)) {
                FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(trinketName);
                FNodePartyCharacterItem charItem = new FNodePartyCharacterItem(FNodePartyCharacterItem.Modes.Trinket, Name + ".TR" + itemCount, protoUnit, itemCount, activeTrinketCount, SelectItem);
                mTrinketItems.Add(charItem);
                mTrinketItemGrid.AddItem(charItem);
                charItem.Layout();
                
                AddSelectableNode(charItem);

                if (mSelectedCharacterItem == null && selectionTrinketIndex == activeTrinketCount) {
                    mSelectedCharacterItem = charItem;
                    mSelectedButtonIndex = itemCount;
                }
                itemCount++;
                activeTrinketCount++;
                if (activeTrinketCount >= FPlayerMeta.MaximumActiveTrinkets) {
                    break;
                }
            }
        }
        
        // Falls back to the first character when the remembered selection was not found, even if
        // that character is locked.
        if (mSelectedCharacterItem == null && mCharacterItems.Count > 0) {
            mSelectedCharacterItem = mCharacterItems[0];
            mSelectedButtonIndex = 0;
        }
        
        // Applies the chosen index through the override below, which also refreshes the details;
        // the index stays -1 if no tile was chosen.
        SetSelectedButton(mSelectedButtonIndex, false);
        
        mCharacterItemGrid.ScrollToLeft();
        mTrinketItemGrid.ScrollToLeft();
    }

    /// <summary>
    /// After the base class moves the selection, refreshes the details, but only when the index is
    /// in range and names a party tile.
    /// </summary>
    public override void SetSelectedButton(int selection, bool force, bool showPrompt = true) {
        base.SetSelectedButton(selection, force, showPrompt);
        
        if (selection < 0 || selection >= mSelectableButtons.Count) {
            return;
        }

        if (!(mSelectableButtons[selection] is FNodePartyCharacterItem)) {
            return;
        }

        UpdateForSelectionChange();
    }

    /// <summary>
    /// Each tile fires this callback on release; it shows that tile's details without changing
    /// mSelectedButtonIndex.
    /// </summary>
    public void SelectItem(FNodePartyCharacterItem item) {
        if (item == null) {
            return;
        }

        UpdateForSelectionChange(item);
    }

    /// <summary>
    /// Resolves the current button index to a tile; an out-of-range index clears the selection.
    /// </summary>
    public void UpdateForSelectionChange() {
        if (mSelectedButtonIndex < 0 || mSelectedButtonIndex >= mSelectableButtons.Count) {
            UpdateForSelectionChange(null);
            return;
        }
        
        FNodePartyCharacterItem item = mSelectableButtons[mSelectedButtonIndex] as FNodePartyCharacterItem;
        UpdateForSelectionChange(item);
    }
    
    /// <summary>
    /// Moves the highlight from the old tile to the new one and fills the detail panes. A null tile
    /// clears both panes and disables the trinket button. A tile with no proto unit also clears
    /// them first, then continues. Only trinket tiles can lack one, because FillEntries skips
    /// characters without a proto unit, and such a tile shows the empty-slot text.
    /// </summary>
    protected void UpdateForSelectionChange(FNodePartyCharacterItem item) {
        if (mSelectedCharacterItem != null) {
            mSelectedCharacterItem.SetSelected(false);
        }
        
        mSelectedCharacterItem = item;

        if (mSelectedCharacterItem == null || mSelectedCharacterItem.ProtoUnit == null) {
            mSelectedCharacterItemDetails1.Text = "";
            mTrinketDetails.Text = FLoc.GetString("PageParty.NoTrinketSelected");
            
            if (mSelectedCharacterItem == null) {
                mTrinketButton.Enable(false);
                return;
            }
        }

        mSelectedCharacterItem.SetSelected(true);
        
        if (mSelectedCharacterItem.Mode == FNodePartyCharacterItem.Modes.Trinket) {
            mSelectedCharacterItemDetails1.Text = "";
            if (mSelectedCharacterItem.ProtoUnit != null) {
                mTrinketDetails.Text = FLoc.Format("PageParty.TrinketSelected", mSelectedCharacterItem.ProtoUnit.VisibleName, FLocUtil.Details(mSelectedCharacterItem.ProtoUnit, true));    
            } else {
                mTrinketDetails.Text = FLoc.GetString("PageParty.EmptyTrinketSelected");
            }
            mTrinketDetails.Color = FColorNames.Get("UI.Detail");
            
            mTrinketButton.Enable(true);
        } else {
            // A locked character in a new game plus is shown as having died; otherwise a generic
            // locked text appears.
            if (mSelectedCharacterItem.Locked) {
                if (FApp.PlayerMeta.IsNewGamePlus) {
                    mSelectedCharacterItemDetails1.Text = FLoc.Format("NewGamePlus.ControlUnitDied", mSelectedCharacterItem.ProtoUnit.VisibleName);
                } else {
                    mSelectedCharacterItemDetails1.Text = FLoc.GetString("PageParty.LockedCharacter.Details");
                }
            } else {
                if (mSelectedCharacterItem.ProtoUnit != null) {
                    mSelectedCharacterItemDetails1.Text = FLocUtil.Details(mSelectedCharacterItem.ProtoUnit, false);    
                } else {
                    mSelectedCharacterItemDetails1.Text = "";
                }
            }
            mTrinketDetails.Text = FLoc.GetString("PageParty.NoTrinketSelected");
            mTrinketButton.Enable(false);
        }
        
        MarkDirtyRecursive();
    }
    
    protected void HandleCloseButton(FUIButton button) {
        Close();
    }

    /// <summary>
    /// Closes the panel on a touch anywhere, but only on mobile.
    /// </summary>
    protected void HandleWholeScreenCollider(FUICollider collider, FTouch touch) {
        // Only apply this behavior for mobile
        if (FApp.OnMobile()) {
            Close();
        }
    }
}
