/*
 * Compact icon tile for one crafting recipe in a scroll list, with a can-craft count label and a
 * highlight sprite shown while the tile is selected. The tile resolves the result unit from the
 * recipe name and shows that unit's inventory icon. When the atlas lacks that icon, it shows a
 * dark grey square labelled with the unit's visible name instead. Locked recipes show a lock icon
 * and no count. The whole tile is tinted grey when the shared inventory already holds a full stack
 * of the result. The constructor draws only the icon, so the count label stays empty until
 * RefreshData runs.
 */
using UnityEngine;

using ValvaVia;

public class FNodeCraftingItemSmall : FUIScrollListItem, IButtonSelectionInterface
{
	/// <summary>
	/// This is a separate type from FNodeCraftingItem.CraftResults even though it has the same
	/// members, so a value of one cannot be assigned to the other without a cast.
	/// </summary>
	public enum CraftResults {
		InternalFailure,
		MissingIngredient,
		InventoryFullRefund,
		InventoryFullDrop,
		InventoryFullLost,
		Success,
	}

	
	protected FProtoUnit mProtoUnit;
	public FProtoUnit ProtoUnit {
		get {
			return mProtoUnit;
		}
	}
	public FCraft Craft { get; protected set; } // the data of this item
	public int Index { get; protected set; } // our index into the list items
	/// <summary>
	/// Set once in the constructor. It replaces the icon with the lock icon, blanks the count and
	/// skips the stack-limit greying.
	/// </summary>
	public bool Locked { get; protected set; } // we're a locked recipe

	protected FUICollider mCollider;
	protected FSprite mIcon;
	protected FLabel mIconLabel;
	protected FLabel mLabel;
	
	protected System.Action<FNodeCraftingItemSmall> mOnRelease;

	/// <summary>
	/// Sized to the whole tile and visible only while the tile is selected.
	/// </summary>
	protected FSlicedSprite mSelectedSprite;
	
	public FNodeCraftingItemSmall(FCraft craft, int index, System.Action<FNodeCraftingItemSmall> onRelease, bool locked)
		: base()
	{
		this.Craft = craft;
		this.Index = index;

		this.Name = "Item." + this.Index.ToString();

		this.Locked = locked;

		if (onRelease != null) {
			mOnRelease += onRelease;
		}
		
		mCollider = new FUICollider(this.Name + ".Collider", false);
		mCollider.SetParent(this);
		mCollider.AddSignalRelease(HandleRelease);
		mCollider.ExpandToFill(this);

		mProtoUnit = FProtoUnitManager.GetProtoUnit(craft.Name);
		mIcon = new FSprite(this.Name + ".Icon", "WhiteSquare.png");
		mIcon.SetParent(this);
		RefreshIcon();

		mLabel = new FLabel(this.Name + ".Title", "DefaultStyle", "", 48, true);
		mLabel.Justify(FNode.Sides.Top, FNode.Sides.Bottom);
		mLabel.SetParent(this);

		mSelectedSprite = new FSlicedSprite(this.Name + ".SelectedSprite", "ItemHighlight.png");
		mSelectedSprite.SetParent(this);
		mSelectedSprite.Visible = false;
		
	}
	
	// Tutorial: need to call this post-add
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		if (mCollider != null) {
			mCollider.SetParentContainerCollider(parentCollider);
		}
	}

	/// <summary>
	/// Redraws the icon, tint and can-craft count from the current inventory.
	/// </summary>
	public void RefreshData()
	{
		RefreshIcon();
		RefreshCount();
	}

	/// <summary>
	/// Does nothing when the recipe has no result unit. The lock icon takes priority over the
	/// unit's icon, and either name falls back to the grey square when the atlas lookup finds
	/// nothing.
	/// </summary>
	protected void RefreshIcon()
	{
		if (this.mProtoUnit != null) {
			string iconName = "";
			if (this.mProtoUnit != null) {
				iconName = mProtoUnit.InventoryIcon;
			}
			if (Locked) {
				iconName = "IconLockedCraftingItem.png";
			}
			if (Futile.AtlasManager.GetElementWithName(iconName) == null) {
				if (mIcon == null) {
					mIcon = new FSprite("WhiteSquare.png");
				} else {
					mIcon.SetSprite("WhiteSquare.png");
				}
				mIcon.Color = FColorNames.Get("DarkGrey");
				string name = FLocUtil.VisibleName(mProtoUnit);
				// Uses the unit's internal name when no visible name is found.
				if (string.IsNullOrEmpty(name)) {
					name = mProtoUnit.Name;
				}
				if (mIconLabel == null) {
					// The name label is created on first need and then reused, with its text
					// updated and its visibility toggled.
					mIconLabel  = new FLabel(this.Name + ".IconLabel", "DefaultStyle", name, 20, false);
					mIconLabel.Color = Color.white;
					// Parented to the icon, so it moves and fills with the icon rather than with
					// the tile.
					mIconLabel.SetParent(mIcon);
					mIconLabel.ExpandToFill(mIcon);
				} else {
					mIconLabel.Text = name;
				}
				mIconLabel.Visible = true;
			} else {
				if (mIcon == null) {
					mIcon = new FSprite(this.Name + ".Icon", iconName);
				} else {
					mIcon.SetSprite(iconName);
				}
				if (mIconLabel != null) {
					mIconLabel.Visible = false;
				}
				mIcon.Color = Color.white;
			}

			// Tints the tile itself, not just the icon. For example, with MaxStackSize 10, a
			// quantity of 10 turns the tile gray and 9 leaves it white; locked tiles stay white.
			Color color = Color.white;
			if (!Locked && FApp.PlayerMeta != null && FApp.PlayerMeta.SharedInventory != null) {
				int quantity = FApp.PlayerMeta.SharedInventory.GetQuantity(mProtoUnit);
				int stackCount = mProtoUnit.MaxStackSize;
				if (quantity >= stackCount) {
					color = Color.gray;
				}
			}
			Color = color;
		}
	}

	/// <summary>
	/// Shows the localized can-craft count, or nothing when the tile is locked, has no recipe, or
	/// can make zero or fewer.
	/// </summary>
	protected void RefreshCount()
	{
		if (Craft == null || Locked) {
			mLabel.Text = "";
		} else {
			int count = Craft.GetCanCraftCount();
			if (count <= 0) {
				mLabel.Text = "";
			} else {
				mLabel.Text = FLoc.Format("PageCrafting.CanCraftCount", count);
			}
		}
	}
	
	/// <summary>
	/// The highlight fills the tile, anchored top-right. The icon is 112 by 112 (128 less two
	/// 8-unit margins) on the left, and the count label is centred over the icon at the same size.
	/// </summary>
	public override void Layout()
	{
		int margin = 8;
		Vector2 extents = this.ItemSize;
		float buttonDim = 128;
		Vector2 sequenceSize = new Vector2(buttonDim - margin * 2, buttonDim - margin * 2);

		mSelectedSprite.DockInside(this, InnerDock.TopRight, new Vector2(ItemSize.x, ItemSize.y));
		mIcon.DockInside(this, InnerDock.Left, sequenceSize, margin, -margin);
		mLabel.DockInside(mIcon, InnerDock.Center, sequenceSize, 0, margin);
	}
	
	protected void HandleRelease(FUICollider collider, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		if (!collider.OnStage || collider.Parent == null) {
			return;
		}
		
		if (mOnRelease != null) {
			mOnRelease(this);
		}
	}
	
	/// <summary>
	/// Shows or hides the highlight along with the base selection flag, and moves the highlight
	/// with MoveToBottom each time it is shown.
	/// </summary>
	public void SetSelected(bool selected)
	{
		IsCurrentSelectionNodeItem = selected;
		mSelectedSprite.Visible = selected;
    	if(selected){
			mSelectedSprite.MoveToBottom();
		}
	}
	
	public void SetColor(Color color)
	{
		Color = color;
	}
	public void SetForegroundColor(Color color) {}
	public void SetLabelColor(Color color) {}
	public FNode GetParent() {
		return Parent;
	}
	public FNode GetNode() {
		return this;
	}
	public Vector3 GetPosition() {
		return Position;
	}
	// mostly for editor
	public void ShowPrompt()
	{
	}
	public void HidePrompt()
	{
	}
}
