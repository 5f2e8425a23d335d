/*
 * Shows a crafting panel: a scrollable grid of craftable items, a filter button, and a detail area
 * for the selected item with a craft button. Showing the panel subscribes to frame updates and
 * input-mode changes, and two dirty flags defer work to HandleUpdate. A full update restores the
 * selection, rebuilds the grid through FillEntries, and re-runs Layout. A content refresh only
 * re-reads data into the existing entries. Selection can come from keys, gamepad navigation or a
 * click, and every route ends in UpdateForSelectionChange(item), which fills the detail area and
 * keeps mSelectedButtonIndex in step. Crafting goes through HandleCraftSelectedItem, which may ask
 * for confirmation, then ReallyDoTryCraft, acting on the unit whose ID SetDataAndLayout stored.
 */
using System;
using System.Collections.Generic;
using ValvaVia;
using Rewired;
using UnityEngine;

public class FNodeCrafting : FUIButtonSelectionNode
{
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FLabel mTitle;
    /// <summary>
    /// Cycles the filter mode when pressed; see HandleFilter.
    /// </summary>
    protected FPanelInventoryInteractNode mFilterButton;

    protected FSlicedSprite mCraftingItemGridBackground;
    protected FUIScrollListGrid mCraftingItemGrid;

    /// <summary>
    /// The grid entry whose details are shown. FillEntries reads its Index to restore the selection
    /// after a rebuild.
    /// </summary>
    protected FNodeCraftingItemSmall mSelectedCraftingItem;
    /// <summary>
    /// Created on the first unlocked selection and reused afterwards. It is unparented rather than
    /// destroyed when nothing or a locked item is selected.
    /// </summary>
    protected FNodeCraftingItem mSelectedItemView;
    protected FNode mSelectedItemArea;
    protected FSlicedSprite mSelectedItemAreaBackground;
    protected FLabel mSelectedItemName;
    protected FLabel mSelectedItemDetails;
    protected FNodeStack mInteractNodeStack;
    /// <summary>
    /// Not parented in the constructor. It only appears when UpdateForSelectionChange stacks it
    /// into mInteractNodeStack for an unlocked item.
    /// </summary>
    protected FPanelInventoryInteractNode mCraftItemNode;

    /// <summary>
    /// Set by many handlers and consumed once per frame in HandleUpdate. It rebuilds the grid and
    /// layout and clears both flags.
    /// </summary>
    protected bool mNeedsFullUpdate;
    /// <summary>
    /// Lighter than mNeedsFullUpdate. It re-reads data into the existing entries without rebuilding
    /// the grid.
    /// </summary>
    protected bool mNeedsContentRefresh;

    protected FilterModes mFilterMode;

    protected Vector2 mSize = Vector2.zero;
    public Vector2 Size
    {
        get { return mSize; }
    }
    protected Vector2 mSinglePlayerModeCraftingSizeRatio = new Vector2(.8f, .7f);
    protected Vector2 mCoOpModeCraftingSizeRatio = new Vector2(.48f, .7f);

    protected Vector2 mCraftingItemSize = Vector2.zero;
    /// <summary>
    /// Kept in the same order as the grid items and the selectable nodes, so one index addresses
    /// all three.
    /// </summary>
    protected List<FNodeCraftingItemSmall> mCraftingItems = new List<FNodeCraftingItemSmall>();

    /// <summary>
    /// Assigned in Layout. Until Layout has run it stays zero, and UpdateForSelectionChange stacks
    /// the craft button with that size.
    /// </summary>
    protected Vector2 mInteractNodeSize = Vector2.zero;

    public FPageWorld.PanelOrder PanelOrder { get; protected set; } = FPageWorld.PanelOrder.Crafting;

    /// <summary>
    /// Stays -1 until SetDataAndLayout. Crafting and flyoff text look the unit up by this ID and
    /// give up when no unit matches.
    /// </summary>
    protected int mCraftingUnitID = -1;

    public override float MaxDotForNav
    {
        get { return .1f; }
    }

    public bool AllowCrafting { get; set; } = true;

    public override int RequiredInputMapCategoryID
    {
        get { return 2; }
    }

    /// <summary>
    /// Builds the node tree once. The dialog holds the title, the filter button, the grid
    /// background with its grid, and the selected-item area. Sizes and positions are left to
    /// Layout.
    /// </summary>
    public FNodeCrafting(string name) : base(name)
    {
        mDialog = new FNode(name + ".Dialog");
        mDialog.SetParent(this);
        mDialogBackground = new FSlicedSprite("DialogTabBody.png");
        mDialogBackground.SetParent(mDialog);
        mDialogBackground.ExpandToFill(mDialog);
        mTitle = new FLabel(Name + ".Title", "DefaultStyle", FLoc.GetString("PageInventory.Inventory.Title"), 64, true, true, false);
        mTitle.Color = FColorNames.Get("UI.Title");
        mTitle.SetParent(mDialog);

        mFilterButton = new FPanelInventoryInteractNode("PageCrafting.ChangeFilter", (int)FButtonID.SortItems, HandleFilter, true);
        mFilterButton.SetParent(mDialog);
        mFilterButton.Enable(true);

        mCraftingItemGridBackground = new FSlicedSprite(name + ".CraftingItemGridBackground", "Dialog001.png");
        mCraftingItemGridBackground.SetParent(mDialog);

        mCraftingItemGrid = new FUIScrollListGrid(Name + ".CraftingItemGrid", FUIScrollListGrid.Orientations.Vertical, true);
        mCraftingItemGrid.ItemMargin = new Vector2(8, 8);
        mCraftingItemGrid.ItemInitPositionOffset = new Vector2(8, -4);
        mCraftingItemGrid.ClipToExtents = true;
        mCraftingItemGrid.SetParent(mDialog);

        mSelectedItemArea = new FNode(name + ".SelectedItemArea");
        mSelectedItemArea.SetParent(mDialog);
        mSelectedItemAreaBackground = new FSlicedSprite(name + ".SelectedItemAreaBackground", "Dialog001.png");
        mSelectedItemAreaBackground.SetParent(mSelectedItemArea);
        mSelectedItemName = new FLabel(Name + ".SelectedItemPrice", "DefaultStyle", "", 48, false, false, true);
        mSelectedItemName.Color = FColorNames.Get("UI.Title");
        mSelectedItemName.Justify(FNode.Sides.Left, FNode.Sides.Top);
        mSelectedItemName.SetParent(mSelectedItemArea);
        mSelectedItemDetails = new FLabel(Name + ".SelectedItemDetails", "DefaultStyle", "", 36, false, true, true);
        mSelectedItemDetails.ClipAndWrap(true);
        mSelectedItemDetails.Color = FColorNames.Get("UI.Detail");
        mSelectedItemDetails.Justify(FNode.Sides.Left, FNode.Sides.Bottom);
        mSelectedItemDetails.SetParent(mSelectedItemArea);

        mInteractNodeStack = new FNodeStack(Name + ".InteractStack", FNodeStack.Modes.LeftToRight, 8);
        mInteractNodeStack.SetParent(mSelectedItemArea);

        mCraftItemNode = new FPanelInventoryInteractNode("CraftButton", (int)FButtonID.CraftItem, HandleCraftSelectedItem, true);
        mCraftItemNode.PlayInteractAudio = false;

        SelectedButtonScale = 1;
        AllowClearDuringUpdate = false;
        ResetSelectedButtonOnAddedToStage = false;
    }

    /// <summary>
    /// Moves the selection through the grid instead of using the base class's nav. It bails out on
    /// an empty or out-of-range selection. The stick direction is reduced to an input direction by
    /// its angle, and the grid reports how many indices that direction spans from the current cell.
    /// For example, index 5 with a delta of 4 selects 9, clamped to the last item.
    /// </summary>
    protected override void HandleNavUI(Vector2 dir)
    {
        int numButtons = mSelectableButtons.Count;

        if (numButtons == 0)
        {
            return;
        }

        if (mSelectedButtonIndex < 0 ||
            mSelectedButtonIndex >= numButtons)
        {
            return;
        }

        if (mSelectableButtons[mSelectedButtonIndex] == null)
        {
            return;
        }

        (mSelectableButtons[mSelectedButtonIndex].GetParent() == null ? mSelectableButtons[mSelectedButtonIndex].GetNode() : mSelectableButtons[mSelectedButtonIndex].GetParent()).LocalToScreen(mSelectableButtons[mSelectedButtonIndex].GetPosition());

        FInputManager.InputDir commandInputDir = FInputManager.RadiansToInputDir(Mathf.Atan2(dir.y, dir.x));

        if (commandInputDir == FInputManager.InputDir.None)
        {
            return;
        }

        int fudgeAmount = mCraftingItemGrid.GetDeltaIndexForInputDir(commandInputDir, mSelectedButtonIndex);
        int fudgedButtonSelection = Mathf.Clamp(mSelectedButtonIndex + fudgeAmount, 0, mCraftingItemGrid.NumberItems - 1);
        SetSelectedButton(fudgedButtonSelection, false);
    }

    /// <summary>
    /// Sizes everything from the panel size. The selected-item area height is 160 + 64 + 96 + 24*2
    /// + 8 = 376. The grid background takes what remains: mSize.y - 376 - 96 - 48 - 16, which is
    /// mSize.y - 536. The grid itself is 48 smaller on each axis than its background.
    /// </summary>
    public void Layout()
    {
        UpdateSizeAndOffset();

        int panelMargin = 24;
        int listMargin = 8;

        mDialog.DockInside(this, InnerDock.South, mSize, 0, FPageWorld.cPanelMargin);

        Vector2 titleSize = new Vector2(900, 96);
        Vector2 filterButtonSize = new Vector2(400, 96);

        mTitle.DockInside(mDialog, InnerDock.North, titleSize, 0, -panelMargin);
        mFilterButton.DockInside(mDialog, InnerDock.NorthEast, filterButtonSize, -panelMargin, -panelMargin);

        float selectedAreaHeight = 160;
        Vector2 selectedItemAreaSize = new Vector2(mSize.x - panelMargin * 2, selectedAreaHeight + 64 + 96 + panelMargin * 2 + listMargin);

        Vector2 interactNodeSize = new Vector2(256, 96);
        mInteractNodeSize = new Vector2(interactNodeSize.x, 96);

        Vector2 titleTextSize = new Vector2(selectedItemAreaSize.x - panelMargin * 2, 64);
        Vector2 detailsTextSize = new Vector2(titleTextSize.x, 96 - listMargin);
        // The item view takes the area's width minus the craft button and three margins, leaving
        // room for the button stack at the south-east corner.
        Vector2 selectedItemViewSize = new Vector2(selectedItemAreaSize.x - interactNodeSize.x - panelMargin * 3, selectedAreaHeight);

        mSelectedItemArea.DockInside(mDialog, InnerDock.South, selectedItemAreaSize, 0, panelMargin);
        mSelectedItemAreaBackground.DockInside(mSelectedItemArea, InnerDock.Center, selectedItemAreaSize, 0, 0);
        mSelectedItemName.DockInside(mSelectedItemArea, InnerDock.NorthWest, titleTextSize, panelMargin, -panelMargin);
        mSelectedItemDetails.DockOutside(mSelectedItemName, OuterDock.South, detailsTextSize, 0, 0);
        mInteractNodeStack.DockInside(mSelectedItemArea, InnerDock.SouthEast, interactNodeSize, -panelMargin, panelMargin);
        // The view is only docked here when it already exists. This is why
        // UpdateForSelectionChange calls Layout again after creating it.
        if (mSelectedItemView != null)
        {
            mSelectedItemView.DockInside(mSelectedItemArea, InnerDock.SouthWest, selectedItemViewSize, panelMargin, panelMargin);
            mSelectedItemView.Layout();
        }

        Vector2 craftingItemGridBackgroundSize = new Vector2(mSize.x - panelMargin * 2, mSize.y - selectedItemAreaSize.y - titleSize.y - panelMargin * 2 - listMargin * 2);
        Vector2 craftingItemGridSize = new Vector2(craftingItemGridBackgroundSize.x - panelMargin * 2, craftingItemGridBackgroundSize.y - panelMargin * 2);
        Vector2 itemExtraSpace = new Vector2(32, craftingItemGridSize.y);

        mCraftingItemSize = new Vector2(128, 128);
        mCraftingItemGridBackground.DockInside(mDialog, InnerDock.North, craftingItemGridBackgroundSize, 0, -panelMargin - titleSize.y - listMargin);
        mCraftingItemGrid.DockInside(mCraftingItemGridBackground, InnerDock.Center, craftingItemGridSize, 0, 0);
        mCraftingItemGrid.UpdateSizes(craftingItemGridSize, mCraftingItemSize, itemExtraSpace);
        // Runs before the grid lays out its contents, so the detail area matches the current
        // mSelectedButtonIndex. LayoutListContents then places the entries and ScrollToTop resets
        // the scroll.
        UpdateForSelectionChange();
        mCraftingItemGrid.LayoutListContents();
        mCraftingItemGrid.ScrollToTop();
    }

    /// <summary>
    /// The mode flag is ignored, and any switch between gamepad and other input forces a full
    /// rebuild on the next frame.
    /// </summary>
    protected void OnInputModeChanged(bool gamepad)
    {
        mNeedsFullUpdate = true;
    }

    protected void UpdateSizeAndOffset()
    {
        mSize = FPageWorld.PanelSize;
    }

    /// <summary>
    /// Hides the carousel, brings the panel to the front, and hooks the frame update and input-mode
    /// listener. HandleRemovedFromStage undoes these hooks. The direct OnInputModeChanged call
    /// queues the first full update.
    /// </summary>
    public override void HandleAddedToStage()
    {
        if (FApp.PageWorld != null)
        {
            FApp.PageWorld.ShowCarousel(false);
        }

        MoveToTop();
        base.HandleAddedToStage();

        Futile.Instance.AddSignalUpdate(HandleUpdate);
        mNeedsFullUpdate = true;
        FInputManager.AddOnInputModeChanged(OnInputModeChanged);
        OnInputModeChanged(FInputManager.GamepadMode);

        if (FApp.PageWorld != null)
        {
            FApp.PageWorld.HideHudElements(false);
        }

        SetCraftingTitle();
    }

    /// <summary>
    /// Unhooks what HandleAddedToStage registered, so a removed panel no longer rebuilds on updates
    /// or input-mode changes.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);

        if (FApp.PageWorld != null)
        {
            FApp.PageWorld.ShowHudElements();
        }

        FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
        base.HandleRemovedFromStage();
    }

    /// <summary>
    /// A full update takes precedence and clears both flags. A content refresh pending at the same
    /// time is therefore covered by the rebuild rather than run separately.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (mNeedsFullUpdate == true)
        {
            // Reapplies the current item before FillEntries clears the grid. FillEntries then
            // reads that item's Index to restore the selection.
            UpdateForSelectionChange(mSelectedCraftingItem);
            FillEntries();
            Layout();
            mNeedsFullUpdate = false;
            mNeedsContentRefresh = false;
        }
        else if (mNeedsContentRefresh == true)
        {
            UpdateForSelectionChange(mSelectedCraftingItem);
            for (int i = 0; i < mCraftingItems.Count; i++)
            {
                mCraftingItems[i].RefreshData();
            }
            mNeedsContentRefresh = false;
        }
    }

    public void Close()
    {
        FApp.SoundManager.PlaySoundSet("UIPage.Close");
        FApp.PageWorld.CloseCarousel();
    }

    /// <summary>
    /// Stores the crafting unit's ID for later craft attempts and lays out at once. The flag makes
    /// the next frame also fill the grid.
    /// </summary>
    public void SetDataAndLayout(FUnit unit)
    {
        mNeedsFullUpdate = true;
        mCraftingUnitID = unit.ID;
        Layout();
    }

    /// <summary>
    /// Escape closes the panel, and Down/Up step the selection by one, clamped to the list. With an
    /// empty list Unity's Mathf.Clamp(…, 0, -1) yields -1, which the SetSelectedButton override
    /// rejects after calling the base.
    /// </summary>
    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null)
        {
            return;
        }

        if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape, EventModifiers.None, true, true))
        {
            Close();
        }
        else if (e.ConsumeMatchingKeyEvent(this, KeyCode.DownArrow, EventModifiers.None, true, false))
        {
            int newIndex = Mathf.Clamp(mSelectedButtonIndex + 1, 0, mCraftingItems.Count - 1);
            SetSelectedButton(newIndex, true);
        }
        else if (e.ConsumeMatchingKeyEvent(this, KeyCode.UpArrow, EventModifiers.None, true, false))
        {
            int newIndex = Mathf.Clamp(mSelectedButtonIndex - 1, 0, mCraftingItems.Count - 1);
            SetSelectedButton(newIndex, true);
        }
    }

    /// <summary>
    /// Checks buttons in a fixed order, and the first match is consumed and handled. Unmatched
    /// events fall through to the base class, which includes the stick navigation handled by
    /// HandleNavUI. Cancel and Inventory both close the panel, and the carousel buttons move to the
    /// neighbouring world panel.
    /// </summary>
    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        if (e == null)
        {
            return;
        }

        if (e.RewiredPlayer == null)
        {
            return;
        }

        if (FApp.World == null)
        {
            return;
        }

        if (e.ConsumeMatchingGamepadEvent(this, (int)FButtonID.CraftItem, true, true))
        {
            HandleCraftSelectedItem();
            return;
        }

        if (e.ConsumeMatchingGamepadEvent(this, (int)FButtonID.SortItems, true, true))
        {
            HandleFilter();
            return;
        }

        if (e.ConsumeMatchingGamepadEvent(this, (int)FButtonID.Cancel, true, true))
        {
            Close();
            return;
        }

        if (e.ConsumeMatchingGamepadEvent(this, (int)FButtonID.Inventory, true, true))
        {
            Close();
            return;
        }

        if (e.ConsumeMatchingGamepadEvent(this, (int)FButtonID.PreviousCarousel, true, true))
        {
            FApp.PageWorld.PreviousPanel();
            return;
        }
        
        if (e.ConsumeMatchingGamepadEvent(this, (int)FButtonID.NextCarousel, true, true))
        {
            FApp.PageWorld.NextPanel();
            return;
        }

        base.HandleGamepadEvent(deltaTime, e);
    }

    /// <summary>
    /// Any change to crafting for any unit or quantity just queues a full rebuild.
    /// </summary>
    protected void HandleCraftingChanged(FUnit unit, FProtoUnit protoUnit, int quantity)
    {
        mNeedsFullUpdate = true;
    }

    /// <summary>
    /// Rebuilds the grid from all crafts, filtered by mFilterMode. Affordable shows unlocked crafts
    /// whose ingredients cover one craft. Unaffordable shows unlocked crafts whose ingredients do
    /// not. Quest shows unlocked quest items. All shows everything except locked quest items, so
    /// locked non-quest crafts appear marked as locked.
    /// </summary>
    protected void FillEntries()
    {
        if (FApp.World == null)
        {
            return;
        }

        // Captured before the clear, because clearing discards the entries and their indices.
        int selectedCraftIndex = -1;
        if (mSelectedCraftingItem != null)
        {
            selectedCraftIndex = mSelectedCraftingItem.Index;
        }

        // Clears the selectable nodes, the entry list and the grid together. AddItem relies on all
        // three restarting from index 0.
        ClearSelectableNodes(true, false);
        mCraftingItems.Clear();
        mCraftingItemGrid.RemoveItems(true);

        FContext context = null;
        if (FApp.World == null)
        {
            context = new FContext();
        }
        else
        {
            context = FApp.World.CreateContext();
        }

        if (context == null)
        {
            return;
        }

        foreach (FCraft craft in FMeta.CraftingManager.Crafts)
        {
            // Requirements are checked against a context from the world. A craft that fails them
            // is added as locked, not skipped, unless the filter excludes it.
            bool locked = !(craft.CheckRequirements(context));
            switch (mFilterMode)
            {
                case FilterModes.Affordable:
                    if (locked)
                    {
                        continue;
                    }
                    if (craft.HasIngredients(1) == false)
                    {
                        continue;
                    }
                    break;
                case FilterModes.Unaffordable:
                    if (locked)
                    {
                        continue;
                    }
                    if (craft.HasIngredients(1) == true)
                    {
                        continue;
                    }
                    break;
                case FilterModes.Quest:
                    if (locked)
                    {
                        continue;
                    }
                    if (craft.QuestItem == false)
                    {
                        continue;
                    }
                    break;
                case FilterModes.All:
                    if ((locked == true) &&
                        (craft.QuestItem == true))
                    {
                        continue;
                    }
                    break;
            }

            AddItem(craft, locked);
        }

        // Restores the previous entry's index, clamped to the new list. For example, a selection
        // at 12 in a list shrunk to 8 entries becomes 7.
        if (selectedCraftIndex >= 0)
        {
            mSelectedButtonIndex = Mathf.Clamp(selectedCraftIndex, 0, mCraftingItems.Count - 1);
        }
        else
        {
            mSelectedButtonIndex = Mathf.Clamp(mSelectedButtonIndex, 0, mCraftingItems.Count - 1);
        }

        SetSelectedButton(mSelectedButtonIndex, false);
        mCraftingItemGrid.ScrollToTop();
    }

    /// <summary>
    /// The new entry's index is the grid count before adding. After FillEntries' clear this equals
    /// its position in mCraftingItems and in the selectable nodes. SelectItem is passed as the
    /// entry's click callback.
    /// </summary>
    protected void AddItem(FCraft item, bool locked)
    {
        int newIndex = mCraftingItemGrid.NumberItems;

        FNodeCraftingItemSmall newItem = new FNodeCraftingItemSmall(item, newIndex, SelectItem, locked);
        mCraftingItems.Add(newItem);
        mCraftingItemGrid.AddItem(newItem);
        newItem.RefreshData();
        newItem.Layout();
        AddSelectableNode(newItem);
    }

    /// <summary>
    /// Calls the base first, so the base's selection state is updated. Grid scrolling and the
    /// detail area are only updated when the index is in range and refers to a crafting entry.
    /// </summary>
    public override void SetSelectedButton(int selection, bool force, bool showPrompt = true)
    {
        base.SetSelectedButton(selection, force, showPrompt);

        if (selection < 0 ||
            selection >= mSelectableButtons.Count)
        {
            return;
        }

        if (!(mSelectableButtons[selection] is FNodeCraftingItemSmall))
        {
            return;
        }

        mCraftingItemGrid.ScrollToIndex(selection);
        UpdateForSelectionChange();
    }

    /// <summary>
    /// Click callback given to each entry. A null item is ignored here rather than clearing the
    /// detail area.
    /// </summary>
    public void SelectItem(FNodeCraftingItemSmall item)
    {
        if (item == null)
        {
            return;
        }

        UpdateForSelectionChange(item);
    }

    /// <summary>
    /// Maps mSelectedButtonIndex to an entry. An out-of-range index, or a selectable that is not a
    /// crafting entry (the as-cast gives null), clears the detail area.
    /// </summary>
    public void UpdateForSelectionChange()
    {
        if ((mSelectedButtonIndex < 0) ||
            (mSelectedButtonIndex >= mSelectableButtons.Count))
        {
            UpdateForSelectionChange(null);
            return;
        }

        FNodeCraftingItemSmall item = mSelectableButtons[mSelectedButtonIndex] as FNodeCraftingItemSmall;
        UpdateForSelectionChange(item);
        mCraftingItemGrid.ScrollToIndex(mSelectedButtonIndex);
    }

    /// <summary>
    /// Deselects the previous entry first, so at most one entry shows as selected. A null item, an
    /// item without a craft, or a locked item hides the item view. A craft with no matching proto
    /// unit only blanks the texts.
    /// </summary>
    protected void UpdateForSelectionChange(FNodeCraftingItemSmall item)
    {
        if (mSelectedCraftingItem != null)
        {
            mSelectedCraftingItem.SetSelected(false);
        }

        mSelectedCraftingItem = item;

        if ((mSelectedCraftingItem == null) ||
            (item.Craft == null))
        {
            mSelectedItemName.Text = "";
            mSelectedItemDetails.Text = "";
            mInteractNodeStack.ClearStack();

            if (mSelectedItemView != null)
            {
                mSelectedItemView.Unparent();
            }
            return;
        }

        if (mSelectedCraftingItem != null)
        {
            mSelectedCraftingItem.SetSelected(true);
        }

        // The proto unit is looked up by the craft's name, so a craft is expected to share its
        // name with the unit it produces.
        FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(item.Craft.Name);

        if (protoUnit == null)
        {
            mSelectedItemName.Text = "";
            mSelectedItemDetails.Text = "";
            mInteractNodeStack.ClearStack();
            return;
        }

        mInteractNodeStack.ClearStack();

        // Locked entries show generic locked texts and no craft button, because the stack was
        // cleared just above.
        if (mSelectedCraftingItem.Locked == true)
        {
            mSelectedItemName.Text = FLoc.GetString("PageCrafting.LockedItem.Title");
            mSelectedItemDetails.Text = FLoc.GetString("PageCrafting.LockedItem.Details");

            if (mSelectedItemView != null)
            {
                mSelectedItemView.Unparent();
            }
            return;
        }

        bool needsExplicitUpdate = false;

        if (mSelectedItemView == null)
        {
            mSelectedItemView = new FNodeCraftingItem(item.Craft);
            needsExplicitUpdate = true;
        }
        else
        {
            mSelectedItemView.Refresh(item.Craft);
        }

        mSelectedItemView.SetParent(mSelectedItemArea);
        mSelectedItemView.Layout();

        // The view was just created and Layout only docks an existing view, so Layout runs now.
        // The method then re-enters with the same item, this time taking the Refresh path and
        // filling the texts.
        if (needsExplicitUpdate == true)
        {
            Layout();
            UpdateForSelectionChange(item);
            return;
        }

        int numHeld = 0;
        if ((FApp.PlayerMeta != null) &&
            (FApp.PlayerMeta.SharedInventory != null))
        {
            // The held count comes from the shared inventory and stays 0 when there is none. The
            // title shows it with the proto unit's max stack size, e.g. 3 of 20.
            numHeld = FApp.PlayerMeta.SharedInventory.GetQuantity(protoUnit);
        }
        int numMax = protoUnit.MaxStackSize;
        mSelectedItemName.Text = FLoc.Format("PageCrafting.ItemTitleCount", FLocUtil.VisibleName(protoUnit), numHeld, numMax);

        string selectedItemText = FLocUtil.Details(protoUnit);
        string missingIngredientsText = mSelectedItemView.GetMissingIngredientsText();
        if (!string.IsNullOrEmpty(missingIngredientsText))
        {
            selectedItemText = selectedItemText + FLoc.Format("PageCrafting.MissingItems", missingIngredientsText);
        }
        mSelectedItemDetails.Text = selectedItemText;

        mInteractNodeStack.StackChild(mCraftItemNode, mInteractNodeSize);

        // Grey only marks the button. A press still goes to HandleCraftSelectedItem, which repeats
        // the crafting-allowed and ingredient checks and plays the fail feedback.
        if ((AllowCrafting == false) || 
            (mSelectedItemView.HasIngredients() == false) ||
            (mSelectedItemView.AtStackLimit() == true))
        {
            mCraftItemNode.Color = Color.grey;
        }
        else
        {
            mCraftItemNode.Color = Color.white;
        }

        // Re-syncs the index with the shown item. This matters when the selection came from a
        // click and not through SetSelectedButton.
        mSelectedButtonIndex = mCraftingItems.IndexOf(item);
        // Marks the tree dirty so changed texts, colours and stacked children get redrawn.
        MarkDirtyRecursive();
    }

    /// <summary>
    /// Rejects the attempt with a fail sound, plus a flyoff message where one applies, when no item
    /// view or world exists, crafting is not allowed, or ingredients are missing. Crafts that
    /// consume a trinket open a yes/no dialog with ReallyDoTryCraft as its Yes action. Others craft
    /// at once.
    /// </summary>
    protected void HandleCraftSelectedItem()
    {
        if ((mSelectedItemView == null) ||
            (FApp.World == null))
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            return;
        }

        if (AllowCrafting == false)
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            FlyoffText(FLoc.GetString("PageCrafting.NeedCraftingStation"), true);
            return;
        }

        if (mSelectedItemView.HasIngredients() == false)
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            FlyoffText(FLoc.GetString("PageCrafting.MissingItems.Generic"), true);
            return;
        }

        if (mSelectedItemView.ConsumesTrinket())
        {
            FApp.HUD.OpenYesNoDialog(FLoc.GetString("PageCrafting.RequiresTrinket.Title"), FLoc.GetString("PageCrafting.RequiresTrinket.Details"), FLoc.GetString("YesButton"), ReallyDoTryCraft, FLoc.GetString("NoButton"), null, ReallyDoTryCraft, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1, false);
        }
        else
        {
            ReallyDoTryCraft();
        }
    }

    /// <summary>
    /// Runs the craft on the unit stored by SetDataAndLayout and turns the result into feedback.
    /// Success plays a sound, queues a full rebuild so counts and filter membership are recomputed
    /// next frame, and opens a dialog naming the item when a name is known. Each failure result
    /// maps to its own flyoff message.
    /// </summary>
    protected void ReallyDoTryCraft()
    {
        if ((mSelectedItemView == null) ||
            (FApp.World == null))
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            return;
        }

        FUnit unit = FApp.World.GetUnit(mCraftingUnitID);
        if (unit == null)
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            return;
        }

        FNodeCraftingItem.CraftResults result = mSelectedItemView.AttemptCraft(unit);

        if (result == FNodeCraftingItem.CraftResults.Success)
        {
            FApp.SoundManager?.PlaySoundSet("ItemCrafted");
            mNeedsFullUpdate = false;
            mNeedsContentRefresh = true;

            string name = string.Empty;
            FProtoUnit protoUnit = mSelectedItemView.ProtoUnit;
            if (protoUnit != null)
            {
                name = protoUnit.VisibleName;
            }
            string details;

            if (!string.IsNullOrEmpty(name))
            {
                details = FLoc.Format("PageCrafting.Crafted", name);
            }
            else
            {
                details = FLoc.GetString("PageCrafting.Crafted.Generic");
            }

            mNeedsFullUpdate = true;
            FApp.HUD.OpenOkDialog(FLoc.GetString("PageCrafting.Crafted.Title"), details);
        }
        else
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            switch (result)
            {
                case FNodeCraftingItem.CraftResults.InventoryFullDrop:
                    FlyoffText(FLoc.GetString("PageCrafting.InventoryFull.Drop"), true);
                    break;
                case FNodeCraftingItem.CraftResults.InventoryFullLost:
                    FlyoffText(FLoc.GetString("PageCrafting.InventoryFull.Lost.Generic"), true);
                    break;
                case FNodeCraftingItem.CraftResults.InventoryFullRefund:
                    FlyoffText(FLoc.GetString("PageCrafting.InventoryFull.Refund"), true);
                    break;
                default:
                    FlyoffText(FLoc.GetString("PageCrafting.GenericFailure"), true);
                    break;
            }
        }
    }

    /// <summary>
    /// Shows a message over the crafting unit. Empty text, a missing world or an unknown unit ID
    /// silently drop it. Errors use the unit's error flyoff, and other text uses a Health-type
    /// flyoff.
    /// </summary>
    protected void FlyoffText(string text, bool isError)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        FWorld world = FApp.World;
        if (world == null)
        {
            return;
        }

        FUnit unit = world.GetUnit(mCraftingUnitID);
        if (unit == null)
        {
            return;
        }

        Color detailColor = FColorNames.Get("UI.Detail");
        if (isError)
        {
            unit.FlyoffError(text);
        }
        else
        {
            unit.FlyoffText(FlyoffTypes.Health, text, -1, -1, false);
        }
    }

    /// <summary>
    /// Only closes the panel on mobile.
    /// </summary>
    protected void HandleWholeScreenCollider(FUICollider collider, FTouch touch)
    {
        if (FApp.OnMobile())
        {
            Close();
        }
    }

    /// <summary>
    /// Steps through the modes in declaration order, wrapping from Quest back to All. Clearing the
    /// selection makes FillEntries fall back to the clamped current index instead of an entry from
    /// the old filter.
    /// </summary>
    protected void HandleFilter()
    {
        if (mFilterMode == FilterModes.Quest)
        {
            mFilterMode = FilterModes.All;
        }
        else
        {
            mFilterMode = mFilterMode + 1;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");
        SetCraftingTitle();
        UpdateForSelectionChange(null);
        mNeedsFullUpdate = true;
    }

    /// <summary>
    /// The localization key is built from the enum name, e.g.
    /// "PageCrafting.Title.Filter.Unaffordable".
    /// </summary>
    protected void SetCraftingTitle()
    {
        mTitle.Text = FLoc.Format("PageCrafting.Title.Filter." + mFilterMode);
    }

    /// <summary>
    /// HandleFilter's cycling relies on this order, with All first and Quest last. Reordering or
    /// adding members changes the cycle.
    /// </summary>
    public enum FilterModes
    {
        All,
        Affordable,
        Unaffordable,
        Quest,
    }
}
