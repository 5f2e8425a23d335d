/*
 * Shows a dialog panel that lists the player's inventory, a store's stock, or the player's
 * sellable items for a fence, with a detail area and an action button for the selected entry.
 * SetDataAndLayout picks the mode from whether a store unit is given, and Layout places every
 * child from the panel size. Inventory events, input-mode switches, filter toggles and successful
 * actions mostly just set mNeedsFullUpdate or mNeedsContentRefresh. HandleUpdate runs each frame
 * while the panel is on stage and acts on those flags, either rebuilding the entries with
 * FillEntries and Layout or only refreshing item data. Selection flows from SetSelectedButton or
 * the SelectItem callback into UpdateForSelectionChange, which moves the highlight and fills in
 * name, details, price and the action button.
 */
using System.Collections.Generic;
using UnityEngine;

public class FNodeInventory : FUIButtonSelectionNode {
  public Vector2 Size { get { return mSize; } }

  public override int RequiredInputMapCategoryID { get { return 2; } }

  /// <summary>
  /// Container for all visible content. Layout docks it inside this node, so every other child is
  /// positioned relative to it.
  /// </summary>
  protected FNode mDialog;

  protected Vector2 mSize = Vector2.zero;

  protected FSlicedSprite mDialogBackground;
  protected FLabel mTitle;
  protected FLabel mMoney;

  protected FPanelInventoryInteractNode mFilterButton;

  protected FSlicedSprite mInventoryItemGridBackground;
  protected FUIScrollListGrid mInventoryItemGrid;
  /// <summary>
  /// Set to 128x160 in Layout and also used to size the selection highlight, so it is zero until
  /// the first Layout.
  /// </summary>
  protected Vector2 mInventoryItemSize = Vector2.zero;
  /// <summary>
  /// Kept parallel to the grid's items and the selectable buttons. FillEntries clears all three
  /// together, so a node's Index matches its position in each.
  /// </summary>
  protected List<FNodeInventoryItem> mInventoryItems = new List<FNodeInventoryItem>();

  /// <summary>
  /// Written only by UpdateForSelectionChange(item) and may be null. The gamepad confirm and all
  /// action handlers read it.
  /// </summary>
  protected FNodeInventoryItem mSelectedInventoryItem;
  /// <summary>
  /// Recreated on every selection change and parented to the selected item. The previous one is
  /// disposed first, so at most one exists.
  /// </summary>
  protected FSlicedSprite mInventoryItemSelectedHighlight;

  protected FUIButton mCloseButton;
  protected FSprite mCloseGlyph;
  protected FLabel mCloseLabel;

  protected FNode mSelectedItemArea;
  protected FSlicedSprite mSelectedItemAreaBackground;
  protected FLabel mSelectedItemName;
  protected FLabel mSelectedItemDetails;
  protected FLabel mSelectedItemPrice;

  /// <summary>
  /// Each mode branch in UpdateForSelectionChange clears this stack and adds at most one of the
  /// four action nodes below. The action nodes are never parented anywhere else.
  /// </summary>
  protected FNodeStack mInteractNodeStack;
  protected Vector2 mInteractNodeSize = Vector2.zero;
  protected FPanelInventoryInteractNode mBuyItemNode;
  protected FPanelInventoryInteractNode mSellItemNode;
  protected FPanelInventoryInteractNode mConsumeItemNode;
  protected FPanelInventoryInteractNode mEquipItemNode;

  /// <summary>
  /// Full update rebuilds the entries and the layout. Content refresh only re-reads data on the
  /// existing item nodes. HandleUpdate checks the full flag first and clears both.
  /// </summary>
  protected bool mNeedsFullUpdate = false;
  protected bool mNeedsContentRefresh = false;

  public enum Mode {
    Inventory,
    Store,
    Fence
  };

  protected Mode mMode = Mode.Inventory;
  public enum InventoryMode {
    Items,
    Gnomes
  };

  protected InventoryMode mInventoryMode = InventoryMode.Items;

  public FPageWorld.PanelOrder PanelOrder { get; protected set; } = FPageWorld.PanelOrder.Inventory;

  /// <summary>
  /// Units are looked up by ID through world.GetUnit each time they are needed. -1 means unset;
  /// mStoreUnitID stays -1 in Inventory mode.
  /// </summary>
  protected int mControlUnitID = -1;
  protected int mStoreUnitID = -1;

  /// <summary>
  /// Builds the node tree once. Header, grid and close controls go under mDialog, and selected-item
  /// widgets under mSelectedItemArea. Sizes and positions are assigned later by Layout.
  /// </summary>
  public FNodeInventory(string name) : base(name) {
    SelectedButtonScale = 1f; // this node uses inventory items to show selection

    mDialog = new FNode(name + ".Dialog");
    mDialog.SetParent(this);

    mDialogBackground = new FSlicedSprite(name + ".DialogBackground", "DialogTabBody.png");
    mDialogBackground.SetParent(mDialog);
    mDialogBackground.ExpandToFill(mDialog);

    mTitle = new FLabel(Name + ".Title", "DefaultStyle", FLoc.GetString("PageInventory.Inventory.Title"), 64f);
    mTitle.Color = FColorNames.Get("UI.Title");
    mTitle.SetParent(mDialog);

    mMoney = new FLabel(Name + ".Wallet", "DefaultStyle", "$0.00", 36f);
    mMoney.Justify(FNode.Sides.Left, FNode.Sides.Middle);
    mMoney.SetParent(mDialog);

    mFilterButton = new FPanelInventoryInteractNode("PageInventory.ChangeFilter", 28, HandleInventoryFilter);
    mFilterButton.SetParent(mDialog);
    mFilterButton.Enable(true);

    mInventoryItemGridBackground = new FSlicedSprite(name + ".InventoryItemGridBackground", "Dialog001.png");
    mInventoryItemGridBackground.SetParent(mDialog);

    // ClipToExtents keeps items that are scrolled outside the grid's bounds from being drawn.
    mInventoryItemGrid = new FUIScrollListGrid(Name + ".InventoryItemGrid", FUIScrollListGrid.Orientations.Vertical, true) {
      ItemMargin = new Vector2(8f, 8f),
      ItemInitPositionOffset = new Vector2(8f, -4f),
    };
    mInventoryItemGrid.ClipToExtents = true;
    mInventoryItemGrid.SetParent(mDialog);

    mSelectedItemArea = new FNode(name + ".SelectedItemArea");
    mSelectedItemArea.SetParent(mDialog);

    mSelectedItemAreaBackground = new FSlicedSprite(name + ".SelectedItemAreaBackground", "Dialog001.png");
    mSelectedItemAreaBackground.SetParent(mSelectedItemArea);

    mSelectedItemName = new FLabel(Name + ".SelectedItemPrice", "DefaultStyle", "", 48f, false, true, true);
    mSelectedItemName.Color = FColorNames.Get("UI.Title");
    mSelectedItemName.Justify(FNode.Sides.Left, FNode.Sides.Middle);
    mSelectedItemName.SetParent(mSelectedItemArea);

    mSelectedItemPrice = new FLabel(Name + ".SelectedItemPrice", "DefaultStyle", "", 48f, false, false, true);
    mSelectedItemPrice.Color = FColorNames.Get("UI.Detail");
    mSelectedItemPrice.Justify(FNode.Sides.Right, FNode.Sides.Middle);
    mSelectedItemPrice.SetParent(mSelectedItemArea);

    mSelectedItemDetails = new FLabel(Name + ".SelectedItemDetails", "DefaultStyle", "", 36f, false, true, true);
    mSelectedItemDetails.ClipAndWrap(true);
    mSelectedItemDetails.Color = FColorNames.Get("UI.Detail");
    mSelectedItemDetails.Justify(FNode.Sides.Left, FNode.Sides.Top);
    mSelectedItemDetails.SetParent(mSelectedItemArea);


    mInteractNodeStack = new FNodeStack(Name + ".InteractStack", FNodeStack.Modes.Vertical, 8f);
    mInteractNodeStack.SetParent(mSelectedItemArea);

    // These four action nodes are created unparented and appear only when UpdateForSelectionChange
    // stacks one into mInteractNodeStack.
    mBuyItemNode = new FPanelInventoryInteractNode("BuyButton", 12, HandleBuySelectedItem);
    mSellItemNode = new FPanelInventoryInteractNode("SellButton", 12, HandleSellSelectedItem);
    mConsumeItemNode = new FPanelInventoryInteractNode("UseButton", 12, HandleConsumeSelectedItem);
    mEquipItemNode = new FPanelInventoryInteractNode("EquipButton", 12, HandleEquipSelectedItem);

    mCloseButton = new FUIButton(Name + ".CloseButton");
    mCloseButton.SetBackground("ButtonClose.png");
    mCloseButton.AddHandleRelease(HandleCloseButton);
    mCloseButton.SetParent(mDialog);

    mCloseGlyph = new FSprite(Name + ".CloseGlyph", FInputManager.Instance.GetSmallGlyph(6, FInputManager.RewiredPlayerForHumanPlayerA));
    mCloseGlyph.SetParent(mDialog);
    mCloseLabel = new FLabel(Name + ".CloseLabel", "DefaultStyle", FLoc.GetString("CloseButton"), 36f);
    mCloseLabel.Justify(FNode.Sides.Right, FNode.Sides.Middle);
    mCloseLabel.SetParent(mDialog);
  }

  /// <summary>
  /// Turns a continuous direction into a discrete input direction and lets the grid compute the
  /// index step from the current selection, so movement follows grid rows and columns. It returns
  /// early when there are no buttons, the index is out of range, the entry is null, or the
  /// direction maps to None.
  /// </summary>
  protected override void HandleNavUI(Vector2 dir) {
    int numButtons = mSelectableButtons.Count;
    if (numButtons == 0) {
      return;
    }
    if (mSelectedButtonIndex < 0 || mSelectedButtonIndex >= numButtons) {
      return;
    }
    if (mSelectableButtons[mSelectedButtonIndex] == null) {
      return;
    }
    Vector2 screenPos = (mSelectableButtons[mSelectedButtonIndex].GetParent() == null ? mSelectableButtons[mSelectedButtonIndex].GetNode() : mSelectableButtons[mSelectedButtonIndex].GetParent()).LocalToScreen(mSelectableButtons[mSelectedButtonIndex].GetPosition());
    // Atan2 takes y first; for example, dir (0, 1) gives π/2 radians.
    float angle = Mathf.Atan2(dir.y, dir.x);
    FInputManager.InputDir inputDir = FInputManager.RadiansToInputDir(angle);
    if (inputDir == FInputManager.InputDir.None) {
      return;
    }
    int delta = mInventoryItemGrid.GetDeltaIndexForInputDir(inputDir, mSelectedButtonIndex);
    // The result is clamped to the grid's item range; for example, index 2 with delta -5 becomes
    // 0.
    int newIndex = Mathf.Clamp(mSelectedButtonIndex + delta, 0, mInventoryItemGrid.NumberItems - 1);
    SetSelectedButton(newIndex, false);
  }

  /// <summary>
  /// Derives every rectangle from the panel size: a header row at the top, the selected-item area
  /// docked at the bottom, and the item grid filling the space between them.
  /// </summary>
  public void Layout() {
    const int kMargin = 24;
    const int kMiddleMargin = 8;
    UpdateSizeAndOffset();

    mDialog.DockInside(this, InnerDock.BottomCenter, mSize, 0f, FPageWorld.cPanelMargin);

    Vector2 titleSize = new Vector2(600, 96);
    Vector2 moneySize = new Vector2(400, 96);
    Vector2 filterSize = new Vector2(300, 96);
    mTitle.DockInside(mDialog, InnerDock.TopCenter, titleSize, 0f, -kMargin);
    mMoney.DockInside(mDialog, InnerDock.TopLeft, moneySize, kMargin + 4, -kMargin);
    mFilterButton.DockInside(mDialog, InnerDock.TopRight, filterSize, -kMargin, -kMargin);

    mCloseButton.DockInside(mDialog, InnerDock.TopRight, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
    mCloseGlyph.DockInside(mDialog, InnerDock.TopRight, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
    mCloseLabel.DockOutside(mCloseGlyph, OuterDock.Left, new Vector2(128, FUI.Buttons.BackButtonSize.y), -8f);

    // With kMargin 24 and kMiddleMargin 8, the area is 216 tall (160 + 48 + 8) and 48 narrower
    // than the panel.
    Vector2 selectedItemBackgroundSize = new Vector2(mSize.x - kMargin * 2, 160 + kMargin * 2 + kMiddleMargin);
    // The right-hand column is 240 wide (192 + 48) and 168 tall (216 - 48); the action buttons use
    // its width.
    Vector2 selectedItemContentsSizeIconAble = new Vector2(192 + kMargin * 2, selectedItemBackgroundSize.y - kMargin * 2);
    mInteractNodeSize = new Vector2(selectedItemContentsSizeIconAble.x, 96f);
    // For a panel width W, this is (W - 48) - 240 - 48 - 8 = W - 344 wide.
    Vector2 selectedItemPriceSize = new Vector2(selectedItemBackgroundSize.x - selectedItemContentsSizeIconAble.x - kMargin * 2 - kMiddleMargin, 64f);
    // Height works out to 216 - 64 - 48 - 8 = 96 regardless of panel size.
    Vector2 selectedItemDetailsSize = new Vector2(selectedItemPriceSize.x, selectedItemBackgroundSize.y - selectedItemPriceSize.y - kMargin * 2 - kMiddleMargin);
    Vector2 selectedItemNameSize = new Vector2(selectedItemContentsSizeIconAble.x, selectedItemPriceSize.y);
    mSelectedItemArea.DockInside(mDialog, InnerDock.BottomCenter, selectedItemBackgroundSize, 0f, kMargin);
    mSelectedItemAreaBackground.DockInside(mSelectedItemArea, InnerDock.Center, selectedItemBackgroundSize);
    mSelectedItemName.DockInside(mSelectedItemArea, InnerDock.TopLeft, selectedItemPriceSize, kMargin, -kMargin);
    mSelectedItemDetails.DockInside(mSelectedItemArea, InnerDock.BottomLeft, selectedItemDetailsSize, kMargin, kMargin);
    mSelectedItemPrice.DockInside(mSelectedItemArea, InnerDock.TopRight, selectedItemNameSize, -kMargin, -kMargin);
    mInteractNodeStack.DockInside(mSelectedItemArea, InnerDock.RightCenter, selectedItemContentsSizeIconAble, -kMargin, 0f);

    // For panel size (W, H), the area is W - 48 wide and H - 216 - 96 - 48 - 16 = H - 376 tall.
    Vector2 inventoryItemAreaSize = new Vector2(mSize.x - kMargin * 2, mSize.y - selectedItemBackgroundSize.y - titleSize.y - kMargin * 2 - kMiddleMargin * 2);
    // Inset a further kMargin on every side, giving (W - 96, H - 424).
    Vector2 inventoryGridSize = new Vector2(inventoryItemAreaSize.x - kMargin * 2, inventoryItemAreaSize.y - kMargin * 2);
    Vector2 inventoryGridSpacing = new Vector2(32f, inventoryGridSize.y);
    mInventoryItemSize = new Vector2(128f, 160f);
    // Offset down by 24 + 96 + 8 = 128 so the area starts just below the title.
    mInventoryItemGridBackground.DockInside(mDialog, InnerDock.TopCenter, inventoryItemAreaSize, 0f, -kMargin - titleSize.y - kMiddleMargin);
    mInventoryItemGrid.DockInside(mInventoryItemGridBackground, InnerDock.Center, inventoryGridSize);
    mInventoryItemGrid.UpdateSizes(inventoryGridSize, mInventoryItemSize, inventoryGridSpacing);

    // Rebuilds the highlight now that mInventoryItemSize holds its final value, before the items
    // lay themselves out.
    UpdateForSelectionChange();
    foreach (FNodeInventoryItem item in mInventoryItems) {
      item.Layout();
    }
    mInventoryItemGrid.LayoutListContents();
    // This resets any scroll position set earlier by SetSelectedButton's ScrollToIndex.
    mInventoryItemGrid.ScrollToTop();
  }


  /// <summary>
  /// Runs on every input-mode change while on stage, and once directly when the panel is added.
  /// Store and Fence show the glyph and label for a gamepad, and show the close button only for
  /// mouse on non-mobile. Inventory mode hides all three close controls. It also requests a full
  /// update so Layout runs again.
  /// </summary>
  protected void OnInputModeChanged(bool gamepad) {
    mNeedsFullUpdate = true;
    if (mMode == Mode.Store || mMode == Mode.Fence) {
      {
        mDialogBackground.SetSprite("Dialog001.png");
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
    } else {
      mDialogBackground.SetSprite("DialogTabBody.png");
      mCloseGlyph.Unparent();
      mCloseLabel.Unparent();
      mCloseButton.Unparent();
    }
  }

  /// <summary>
  /// Read from FPageWorld.PanelSize on every Layout, so panel resizes are picked up on the next
  /// full update.
  /// </summary>
  protected void UpdateSizeAndOffset() {
    mSize = FPageWorld.PanelSize;
  }

  /// <summary>
  /// The update, input-mode and inventory-change registrations made here are each undone in
  /// HandleRemovedFromStage. The input-mode handler is also invoked once immediately so the close
  /// controls match the current device.
  /// </summary>
  public override void HandleAddedToStage() {
    if (FApp.PageWorld != null) {
      FApp.PageWorld.ShowCarousel(mMode == Mode.Store || mMode == Mode.Fence);
    }

    MoveToTop();
    base.HandleAddedToStage();

    Futile.Instance.AddSignalUpdate(HandleUpdate);

    // Clears the selection and details. An entry is selected again when the full update requested
    // just after this runs FillEntries on the next frame.
    UpdateForSelectionChange(null);

    mNeedsFullUpdate = true;
    FInputManager.AddOnInputModeChanged(OnInputModeChanged);
    OnInputModeChanged(FInputManager.GamepadMode);

    if (FApp.World != null) {
      FApp.World.AddInventoryChangedAction(HandleInventoryChanged);
    }
    if (FApp.PageWorld != null) {
      FApp.PageWorld.HideHudElements(false);
    }
  }

  public override void HandleRemovedFromStage() {
    Futile.Instance.RemoveSignalUpdate(HandleUpdate);
    if (FApp.World != null) {
      FApp.World.RemoveInventoryChangedAction(HandleInventoryChanged);
    }

    if (FApp.PageWorld != null) {
      FApp.PageWorld.ShowHudElements();
    }
    FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
    base.HandleRemovedFromStage();
  }

  /// <summary>
  /// Per-frame work. A pending full update takes precedence and also satisfies a pending content
  /// refresh. The wallet label is recomputed every frame in all modes.
  /// </summary>
  protected override void HandleUpdate() {
    base.HandleUpdate();
    if (mNeedsFullUpdate) {
      UpdateForSelectionChange(mSelectedInventoryItem);
      FillEntries();
      Layout();
      mNeedsFullUpdate = false;
      mNeedsContentRefresh = false;
    } else if (mNeedsContentRefresh) {
      UpdateForSelectionChange(mSelectedInventoryItem);
      for (int i = 0; i < mInventoryItems.Count; ++i) {
        mInventoryItems[i].UpdateData();
      }
      mNeedsContentRefresh = false;
    }

    if (FApp.PlayerMeta != null && FApp.PlayerMeta.SharedInventory != null) {
      // Money is stored in cents. For example, 1234 becomes 12 and "34", and 1205 becomes 12 and
      // "05", because of the D2 format.
      int money = FApp.PlayerMeta.SharedInventory.GetQuantity("Money");
      int dollars = money / 100;
      int cents = money % 100;
      mMoney.Text = FLoc.Format("PageInventory.Wallet", dollars.ToString(), cents.ToString("D2"));
    }
  }

  /// <summary>
  /// Plays the close sound and asks the page world to close the carousel; it does not remove this
  /// node itself.
  /// </summary>
  public void Close() {
    FApp.SoundManager.PlaySoundSet("UIPage.Close");
    FApp.PageWorld.CloseCarousel();
  }

  /// <summary>
  /// unit must be non-null because its ID is read directly. The mode is reset on each call: a store
  /// unit selects Fence or Store, otherwise Inventory. Layout runs immediately, and the full-update
  /// flag makes the next HandleUpdate fill the entries.
  /// </summary>
  public void SetDataAndLayout(FUnit unit, FUnit storeUnit, bool storeIsFence) {
    mNeedsFullUpdate = true;
    mControlUnitID = unit.ID;
    mMode = Mode.Inventory;
    mStoreUnitID = -1;
    if (storeUnit != null) {
      if (storeIsFence) {
        mMode = Mode.Fence;
      } else {
        mMode = Mode.Store;

      }
      mStoreUnitID = storeUnit.ID;
      // The title comes from a per-prototype store-name key and falls back to the generic store
      // title when that lookup returns empty.
      string titleText = FLoc.GetString("ProtoUnit.StoreName." + storeUnit.ProtoUnit.Name);
      if (string.IsNullOrEmpty(titleText)) {
        titleText = FLoc.GetString("PageInventory.Store.Title");
      }
      mTitle.Text = titleText;
      // The filter only applies in Inventory mode. SetInventoryTitle parents the button back when
      // the panel returns to that mode.
      mFilterButton.Unparent();
    } else {
      SetInventoryTitle();
    }
    if (FApp.PlayerMeta != null && FApp.PlayerMeta.SharedInventory != null) {
      int money = FApp.PlayerMeta.SharedInventory.GetQuantity("Money");
      int dollars = money / 100;
      int cents = money % 100;
      mMoney.Text = FLoc.Format("PageInventory.Wallet", dollars.ToString(), cents.ToString("D2"));
    }
    Layout();
  }


  /// <summary>
  /// The item count excludes money and gnomes. For example, a total of 40 with 25 money and 3
  /// gnomes shows 12. Gnome mode instead shows the gnome count against a fixed limit of 50.
  /// </summary>
  protected void SetInventoryTitle() {
    mFilterButton.SetParent(mDialog);
    int footprint = 0;
    int gnomeCount = 0;
    int moneyCount = 0;
    if (FApp.PlayerMeta != null && FApp.PlayerMeta.SharedInventory != null) {
      footprint = FApp.PlayerMeta.SharedInventory.GetQuantityByTag(FSimTagManager.AllTagID);
      moneyCount = FApp.PlayerMeta.SharedInventory.GetQuantityByTag(FSimTagManager.MoneyUnitTagID);
      gnomeCount = FApp.PlayerMeta.SharedInventory.GetQuantityByTag(FSimTagManager.GnomeTagID);
      footprint -= moneyCount;
      footprint -= gnomeCount;
    }
    if(mInventoryMode == InventoryMode.Items) {
      mTitle.Text = FLoc.Format("PageInventory.Capacity.NoLimit", footprint);
      mFilterButton.SetText(FLoc.GetString("PageInventory.Gnomes")); //note opposite
    } else {
      int gnomeLimit = 50;
      mTitle.Text = FLoc.Format("PageInventory.Capacity.Gnomes", gnomeCount, gnomeLimit);
      mFilterButton.SetText(FLoc.GetString("PageInventory.Items"));
    }
    
  }

  /// <summary>
  /// Only Escape is handled here, and it closes the panel; the base class is not called.
  /// </summary>
  public override void HandleKeyEvent(float deltaTime, FKeyEvent e) {
    if (e == null) {
      return;
    }

    if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape, EventModifiers.None, true, true)) {
      Close();
      return;
    }
  }
  /// <summary>
  /// Checked in priority order: action 12 with a selection triggers the mode's primary action, and
  /// action 6 closes in every mode. Actions 26 (close) and 28 (filter) apply only in Inventory
  /// mode. Anything unmatched goes to the base class, which drives navigation.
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
    if (mSelectedInventoryItem != null && e.ConsumeMatchingGamepadEvent(this, 12, true, true)) {
      if(this.mMode == Mode.Store) {
        HandleBuySelectedItem();
        return;
      }
      if (this.mMode == Mode.Fence) {
        HandleSellSelectedItem();
        return;
      }
      // In Inventory mode, consume takes precedence; every other item is sent to equip.
      bool consumable = mSelectedInventoryItem.CanConsumeEver();
      if(consumable) {
        HandleConsumeSelectedItem();
      } else {
        HandleEquipSelectedItem();
      }
      return;
    }
    if (e.ConsumeMatchingGamepadEvent(this, 6, true, true)) {
      Close();
      return;
    }
    if(mMode == Mode.Inventory) {
      if (e.ConsumeMatchingGamepadEvent(this, 26, true, true)) {
        Close();
        return;
      }
      if (e.ConsumeMatchingGamepadEvent(this, 28, true, true)) {
        HandleInventoryFilter();
        return;
      }
    }
    // Actions 4 and 5 are consumed in every mode, but panel switching happens only in Inventory
    // mode.
    if (e.ConsumeMatchingGamepadEvent(this, 4, true, true)) {
      if (mMode == Mode.Inventory) {
        FApp.PageWorld.NextPanel();
      }
      return;
    }
    if (e.ConsumeMatchingGamepadEvent(this, 5, true, true)) {
      if (mMode == Mode.Inventory) {
        FApp.PageWorld.PreviousPanel();
      }
      return;
    }
    base.HandleGamepadEvent(deltaTime, e);
  }

  /// <summary>
  /// A null unit is treated as a player change; only non-player-controlled units are ignored. Any
  /// accepted change triggers a full rebuild on the next frame.
  /// </summary>
  protected void HandleInventoryChanged(FUnit unit, FProtoUnit protoUnit, int quantity) {
    if (unit != null && unit.IsAPlayerControlUnit() == false) {
      return;
    }

    mNeedsFullUpdate = true;
  }

  /// <summary>
  /// The source is the store unit in Store mode and the player's control unit in Inventory and
  /// Fence modes. If the world or source is missing, it returns before clearing, so the previous
  /// entries stay on screen.
  /// </summary>
  protected void FillEntries() {
    FWorld world = FApp.World;
    if (world == null) {
      return;
    }

    FUnit storeUnit = null;
    if (mMode == Mode.Store) {
      storeUnit = world.GetUnit(mStoreUnitID);
    } else if (mMode == Mode.Inventory) {
      storeUnit = world.GetUnit(mControlUnitID);
    } else if (mMode == Mode.Fence) {
      storeUnit = world.GetUnit(mControlUnitID);
    }

    if (storeUnit == null || storeUnit.ProtoUnit == null) {
      return;
    }

    // Clears the selectable buttons, the node list and the grid together so their indices stay
    // aligned.
    ClearSelectableNodes(true);
    mInventoryItems.Clear();
    mInventoryItemGrid.RemoveItems(true);

    FContext context = storeUnit.CreateContextAsSource();
    List<FInventoryItem> items = storeUnit.Inventory.GetInventoryItems();
    List<FNodeInventoryItem> gnomes = new List<FNodeInventoryItem>();
    for (int i = 0; i < items.Count; ++i) {
      //Check if hide in inventory is on
      FProtoUnit itemProto = items[i].ProtoUnit;
      if (itemProto == null || itemProto.HiddenInInventory) {
        continue;
      }
      // For items with starting-inventory data, a matching override on the source unit must pass
      // its requirements, checked against the unit's own context, or the item is skipped.
      if (itemProto.StartingInventoryItems != null) {
        //Check if we have an override
        FStartingItemInfo overrideItemInfo = storeUnit.GetStartingInventoryItem(itemProto.Name);
        if (overrideItemInfo != null) {
          if (!overrideItemInfo.CheckRequirements(context)) {
            continue;
          }
        }
      }

      // The Gnomes filter collects only gnome-tagged entries for sorting. The Items filter, Store
      // and Fence all exclude gnomes and go through AddItem.
      if (mMode == Mode.Inventory && mInventoryMode == InventoryMode.Gnomes) {
        if (itemProto.IsTag(FSimTagManager.GnomeTagID)) {
          FNodeInventoryItem gnome = new FNodeInventoryItem(FNodeInventoryItem.Modes.Gnome, mControlUnitID, items[i].ID, mStoreUnitID, items[i].UnitInstance, items[i].ProtoUnit, items[i].Quantity, -1, SelectItem);
          gnomes.Add(gnome);
        }
      } else if (!itemProto.IsTag(FSimTagManager.GnomeTagID)) {
        AddItem(items[i], items[i].Quantity);
      }
    }

    if (mMode == Mode.Inventory && mInventoryMode == InventoryMode.Gnomes) {
      // Ascending by GnomeIndex; for example, 3, 1, 2 becomes 1, 2, 3.
      gnomes.Sort((FNodeInventoryItem g1, FNodeInventoryItem g2) => { return g1.GnomeIndex.CompareTo(g2.GnomeIndex); });
      AddGnomes(gnomes);
    }
    // Restores the selection by the old node's Index even though that node has been removed.
    // SetSelectedButton clamps it, so index 5 with 4 new entries selects 3.
    if (mSelectedInventoryItem != null) {
      mSelectedButtonIndex = mSelectedInventoryItem.Index;
    } else {
      mSelectedButtonIndex = 0;
    }
    SetSelectedButton(mSelectedButtonIndex, false);
    mInventoryItemGrid.ScrollToTop();
  }

  /// <summary>
  /// The new node's index is the grid count before adding, which keeps it equal to its slot in the
  /// grid and in the selectable list. Fence mode adds only items tagged as sellable.
  /// </summary>
  protected void AddItem(FInventoryItem item, int quantity) {
    int index = mInventoryItemGrid.NumberItems;
    if (mMode == Mode.Store) {
      FNodeInventoryItem newItem = new FNodeInventoryItem(FNodeInventoryItem.Modes.Store, mControlUnitID, item.ID, mStoreUnitID, item.UnitInstance, item.ProtoUnit, quantity, index, SelectItem);
      mInventoryItems.Add(newItem);
      mInventoryItemGrid.AddItem(newItem);
      newItem.Layout();

      AddSelectableNode(newItem);
    } else if (mMode == Mode.Fence) {
      if (item.ProtoUnit.IsTag(FSimTagManager.CanSellTagID)) {
        FNodeInventoryItem newItem = new FNodeInventoryItem(FNodeInventoryItem.Modes.Fence, mControlUnitID, item.ID, mStoreUnitID, item.UnitInstance, item.ProtoUnit, quantity, index, SelectItem);
        mInventoryItems.Add(newItem);
        mInventoryItemGrid.AddItem(newItem);
        newItem.Layout();

        AddSelectableNode(newItem);

      }
    } else {
      FNodeInventoryItem newItem = null;
      if (mInventoryMode == InventoryMode.Items) {
        newItem = new FNodeInventoryItem(FNodeInventoryItem.Modes.Item, mControlUnitID, item.ID, mStoreUnitID, item.UnitInstance, item.ProtoUnit, quantity, index, SelectItem);
      } else {
        newItem = new FNodeInventoryItem(FNodeInventoryItem.Modes.Gnome, mControlUnitID, item.ID, mStoreUnitID, item.UnitInstance, item.ProtoUnit, quantity, index, SelectItem);
      }
      mInventoryItems.Add(newItem);
      mInventoryItemGrid.AddItem(newItem);
      newItem.Layout();

      AddSelectableNode(newItem);
    }
  }
  /// <summary>
  /// Indices are assigned here, after sorting, so each gnome's index matches its display slot.
  /// </summary>
  protected void AddGnomes(List<FNodeInventoryItem>gnomes) {
    foreach(FNodeInventoryItem newItem in gnomes) {
      newItem.SetIndex(mInventoryItemGrid.NumberItems);
      mInventoryItems.Add(newItem);
      mInventoryItemGrid.AddItem(newItem);
      newItem.Layout();

      AddSelectableNode(newItem);
    }
  }

  /// <summary>
  /// Calls the base class first, then clamps the index; for example, -1 becomes 0, and 9 with 4
  /// buttons becomes 3. Non-inventory buttons skip the scroll and detail update.
  /// </summary>
  public override void SetSelectedButton(int selection, bool force, bool showPrompt = true) {
    base.SetSelectedButton(selection, force, showPrompt);
    if (mSelectableButtons.Count <= 0) {
      return;
    }
    if (selection < 0) {
      mSelectedButtonIndex = 0;
    } else if (selection >= mSelectableButtons.Count) {
      mSelectedButtonIndex = mSelectableButtons.Count - 1;
    } else {
      mSelectedButtonIndex = selection;
    }
    if (!(mSelectableButtons[mSelectedButtonIndex] is FNodeInventoryItem)) {
      return;
    }
    mInventoryItemGrid.ScrollToIndex(mSelectedButtonIndex, true);
    UpdateForSelectionChange();
  }

  /// <summary>
  /// Callback given to every item node. It updates details and the highlight but leaves
  /// mSelectedButtonIndex unchanged.
  /// </summary>
  public void SelectItem(FNodeInventoryItem item) {
    if (item == null) {
      return;
    }
    UpdateForSelectionChange(item);
  }

  /// <summary>
  /// An out-of-range index falls back to the last selectable entry, or clears the details when none
  /// exist. The as cast yields null for non-inventory buttons, which also clears them.
  /// </summary>
  public void UpdateForSelectionChange() {
    if (mSelectedButtonIndex < 0 || mSelectedButtonIndex >= mSelectableButtons.Count) {
      if (mSelectableButtons.Count > 0) {
        FNodeInventoryItem invItem = mSelectableButtons[mSelectableButtons.Count - 1] as FNodeInventoryItem;
        UpdateForSelectionChange(invItem);
      } else {
        UpdateForSelectionChange(null);
      }
    } else {
      FNodeInventoryItem invItem = mSelectableButtons[mSelectedButtonIndex] as FNodeInventoryItem;
      UpdateForSelectionChange(invItem);
    }
  }

  /// <summary>
  /// Single place that sets mSelectedInventoryItem and rebuilds the highlight, labels and action
  /// button from it.
  /// </summary>
  protected void UpdateForSelectionChange(FNodeInventoryItem item) {
    mSelectedInventoryItem = item;

    if (mInventoryItemSelectedHighlight != null) {
      mInventoryItemSelectedHighlight.Unparent();
      mInventoryItemSelectedHighlight.Dispose();
      mInventoryItemSelectedHighlight = null;
    }

    // A null item or prototype blanks all labels and empties the action stack, leaving no
    // highlight.
    if (mSelectedInventoryItem == null || mSelectedInventoryItem.ProtoUnit == null) {
      mSelectedItemName.Text = "";
      mSelectedItemDetails.Text = "";
      mSelectedItemPrice.Text = "";
      mInteractNodeStack.ClearStack(false);
      return;
    }

    mInventoryItemSelectedHighlight = new FSlicedSprite(Name + ".ItemHighlight", "ItemHighlight.png");
    mInventoryItemSelectedHighlight.SetParent(item);
    mInventoryItemSelectedHighlight.MoveToBottom();
    // Sized by mInventoryItemSize, so a highlight made before the first Layout has zero size until
    // Layout recreates it.
    mInventoryItemSelectedHighlight.DockInside(item, InnerDock.Center, mInventoryItemSize);

    mSelectedItemName.Text = FLocUtil.VisibleName(mSelectedInventoryItem.ProtoUnit);
    if (string.IsNullOrEmpty(mSelectedItemName.Text)) {
      mSelectedItemName.Text = mSelectedInventoryItem.ProtoUnit.Name;
    }
    mSelectedItemDetails.Text = FLocUtil.Details(mSelectedInventoryItem.ProtoUnit, true);

    // The buy button appears only if the item can ever be bought. It is enabled with the detail
    // colour only when it can be bought now; otherwise it is disabled and the price shows in the
    // error colour. For example, a Cost of 250 formats as 2 and 50.
    if (mMode == Mode.Store) {
      mInteractNodeStack.ClearStack(false);
      if (mSelectedInventoryItem.CanBuyEver()) {
        mInteractNodeStack.StackChild(mBuyItemNode, mInteractNodeSize);
        Color priceColor = FColorNames.Get("UI.Detail");
        if (mSelectedInventoryItem.CanBuyNow() == FNodeInventoryItem.CanBuyResults.Success) {
          mBuyItemNode.Enable(true);
        } else {
          priceColor = FColorNames.Get("Error");
          mBuyItemNode.Enable(false);
        }

        mSelectedItemPrice.SetParent(mSelectedItemArea);
        int cost = item.ProtoUnit.Cost;
        int dollars = cost / 100;
        int cents = cost % 100;
        mSelectedItemPrice.Text = FLoc.Format("Resource.MoneyFormat", dollars, cents);
        mSelectedItemPrice.Color = priceColor;
      } else {
        mSelectedItemPrice.Text = "";
        mSelectedItemPrice.Unparent();
      }
    } else if (mMode == Mode.Fence) {
      mInteractNodeStack.ClearStack(false);
      if (mSelectedInventoryItem.CanSellEver()) {
        mInteractNodeStack.StackChild(mSellItemNode, mInteractNodeSize);
        mSellItemNode.Enable(true);

        mSelectedItemPrice.SetParent(mSelectedItemArea);
        int sellPrice = item.ProtoUnit.SellPrice;
        int dollars = sellPrice / 100;
        int cents = sellPrice % 100;
        mSelectedItemPrice.Text = FLoc.Format("Resource.MoneyFormat", dollars, cents);
        mSelectedItemPrice.Color = FColorNames.Get("UI.Detail");
      } else {
        mSelectedItemPrice.Text = "";
        mSelectedItemPrice.Unparent();
      }
    } else {
      mSelectedItemPrice.Text = "";
      mSelectedItemPrice.Unparent();

      mInteractNodeStack.ClearStack(false);
      if (mSelectedInventoryItem.CanConsumeEver()) {
        mInteractNodeStack.StackChild(mConsumeItemNode, mInteractNodeSize);
        bool success = mSelectedInventoryItem.CanConsumeNow();
        mConsumeItemNode.Enable(success);
      } else if (mSelectedInventoryItem.CanEquipEver()) {
        mInteractNodeStack.StackChild(mEquipItemNode, mInteractNodeSize);
        bool success = mSelectedInventoryItem.CanEquipNow();
        mEquipItemNode.Enable(success);
      }
    }
    // Marks this node and its children for redraw after the labels and children changed.
    MarkDirtyRecursive();
  }

  /// <summary>
  /// Alternates between the two filter values; from Items, adding 1 gives Gnomes. It also clears
  /// the selection and requests a full rebuild.
  /// </summary>
  protected void HandleInventoryFilter() {
    //not available in shops
    if (mMode != Mode.Inventory) {
      return;
    }
    if(mInventoryMode == InventoryMode.Gnomes) {
      mInventoryMode = InventoryMode.Items;
    } else {
      mInventoryMode = mInventoryMode + 1;
    }
    FApp.SoundManager.PlaySoundSet("UIButton");
    SetInventoryTitle();
    UpdateForSelectionChange(null);
    mNeedsFullUpdate = true;
  }

  /// <summary>
  /// Requires Store mode, a selection, and both the control and store units to resolve. The Success
  /// case returns without the fail sound even if Buy() returns false. Every other result plays the
  /// fail sound, and the full-inventory and insufficient-funds results also show an error flyoff.
  /// </summary>
  protected void HandleBuySelectedItem() {
    //can't buy things in our own inventory
    if (mMode != Mode.Store) {
      return;
    }
    if (mSelectedInventoryItem == null) {
      return;
    }
    FWorld world = FApp.World;
    if (world == null) {
      return;
    }
    FUnit unit = world.GetUnit(mControlUnitID);
    if (unit == null) {
      return;
    }
    FUnit storeUnit = world.GetUnit(mStoreUnitID);
    if (storeUnit == null) {
      return;
    }

    FNodeInventoryItem.CanBuyResults success = mSelectedInventoryItem.CanBuyNow();
    switch (success) {
      case FNodeInventoryItem.CanBuyResults.Success: {
        if (mSelectedInventoryItem.Buy()) {
          // Flyoff text is built for a quantity of 1.
          string flyOffString = FLootHelper.GetLootFlyoffString(mSelectedInventoryItem.ProtoUnit, 1);
          unit.FlyoffText(FlyoffTypes.Loot, flyOffString, -1, -1, false);
          FApp.SoundManager.PlaySoundSet("UIStore.Purchase");
          mNeedsFullUpdate = true;
        }
      }
      return;
      case FNodeInventoryItem.CanBuyResults.Fail_InventoryFull:
      case FNodeInventoryItem.CanBuyResults.Fail_InsufficientFunds: {
        string result = mSelectedInventoryItem.GetCanBuyResultString(success);
        unit.FlyoffError(result);
      }
      break;
    }
    FApp.SoundManager.PlaySoundSet("UIFail");
  }

  /// <summary>
  /// Sell returns the money gained in cents. Nothing happens, not even a sound, when the result is
  /// zero or less. For example, 150 shows "+" then 1 and 50, followed by ", -" and the item name.
  /// </summary>
  protected void HandleSellSelectedItem() {
    //can't sell things in our own inventory
    if (mMode != Mode.Fence) {
      return;
    }
    if (mSelectedInventoryItem == null) {
      return;
    }
    FWorld world = FApp.World;
    if (world == null) {
      return;
    }
    FUnit unit = world.GetUnit(mControlUnitID);
    if (unit == null) {
      return;
    }
    FUnit storeUnit = world.GetUnit(mStoreUnitID);
    if (storeUnit == null) {
      return;
    }

    int gains = mSelectedInventoryItem.Sell();
    if (gains > 0) {
      int dollars = gains / 100;
      int cents = gains % 100;
      string flyOffString = "+" + FLoc.Format("Resource.MoneyFormat", dollars, cents) + ", -" + mSelectedInventoryItem.ProtoUnit.VisibleName;
      unit.FlyoffText(FlyoffTypes.Loot, flyOffString, -1, -1, false);
      FApp.SoundManager.PlaySoundSet("UIButton");
      mNeedsFullUpdate = true;
    }
  }

  /// <summary>
  /// When the last unit is consumed, a full rebuild removes the entry. Otherwise only item data is
  /// refreshed. Clearing mNeedsFullUpdate here also drops any full rebuild that was already
  /// pending.
  /// </summary>
  protected void HandleConsumeSelectedItem() {
    if (mSelectedInventoryItem == null) {
      return;
    }
    if (mSelectedInventoryItem.Consume()) {
      FApp.SoundManager.PlaySoundSet("UIButton");
      if (mSelectedInventoryItem.Quantity <= 0) {
        mNeedsFullUpdate = true;
      } else {
        mNeedsFullUpdate = false;
        mNeedsContentRefresh = true;
      }
    } else {
      FApp.SoundManager.PlaySoundSet("UIFail");
    }
  }

  /// <summary>
  /// Follows the same pattern as consume: a rebuild when the quantity reaches zero, otherwise a
  /// content refresh, and the fail sound when Equip() returns false.
  /// </summary>
  protected void HandleEquipSelectedItem() {
    if (mSelectedInventoryItem == null) {
      return;
    }
    if (mSelectedInventoryItem.Equip()) {
      FApp.SoundManager.PlaySoundSet("UIButton");
      if (mSelectedInventoryItem.Quantity <= 0) {
        mNeedsFullUpdate = true;
      } else {
        mNeedsFullUpdate = false;
        mNeedsContentRefresh = true;
      }
    } else {
      FApp.SoundManager.PlaySoundSet("UIFail");
    }
  }


  protected void HandleCloseButton(FUIButton button) {
    Close();
  }

  /// <summary>
  /// Closes the panel only on mobile; on other platforms a touch here does nothing.
  /// </summary>
  protected void HandleWholeScreenCollider(FUICollider collider, FTouch touch) {
    if (FApp.OnMobile()) {
      Close();
    }
  }
}
