/*
 * A scroll-list cell shows one inventory entry as an icon with a quantity or gnome-number label,
 * and runs the menu's item actions for the control unit. Each action looks up the control unit by
 * ID through FApp.World at call time rather than holding a reference. Buying takes money from the
 * player's shared inventory and selling pays into it, while the goods move through the control
 * unit's own inventory. Each action pairs an "Ever" check on the proto unit alone with a "Now"
 * check on live world state. A tap on the collider is forwarded to the onRelease callback.
 */
using UnityEngine;

public class FNodeInventoryItem : FUIScrollListItem, IButtonSelectionInterface
{

    public enum Modes
	{
		None,
		Item,		// this item is in the control unit's shared inventory
		Gnome,      // this item represents a Gnome in the control unit's shared inventory
		Store,		// this is an item which can be bought from the shared inventory of the store unit
		Fence,		// this is an item which can be sold at the designated fence unit
	}

	public enum CanBuyResults
	{
		Success,
		Fail_General,
		Fail_InventoryFull,
		Fail_InsufficientFunds,
	}

	public enum CanSellResults
	{
		Success,
		Fail_General,
	}

	public Modes Mode { get; protected set; }
	protected FProtoUnit mProtoUnit = null;
	protected FUnit mUnit = null;
	protected FUICollider mCollider = null;
	protected FSprite mIcon = null;
	protected FLabel mIconLabel = null;
	protected FLabel mLabel = null;

	public FProtoUnit ProtoUnit
	{
		get { return mProtoUnit; }
	}

	public FUnit Unit
	{
		get { return mUnit; }
		set { SetUnit(value); }
	}

	protected System.Action<FNodeInventoryItem> mOnRelease = null;
	public int Index { get; protected set; }
	
	// controlling unit: this is the unit that the menu is running on and performing certain actions on behalf of
	protected int mControlUnitID = 0;

	// Inventory item ID is used when consuming since consume may have different effects based on the item ID
	public int InventoryItemID { get; protected set; } = -1;

	// store unit is used when buying & selling
	protected int mStoreUnitID = 0;

	// quantity of items in this stack
	protected int mQuantity = 0;
	public int Quantity
	{
		get { return mQuantity; }
	}

	// gnome index is used (if not -1) for displaying a friendlier "Gnome #NN" description of what this item is,
	// this is particularly useful when multiple gnome types exist
	public int GnomeIndex { get; protected set; } = -1;


	/// <summary>
	/// protoUnit must be non-null, since its InventoryIcon is read without a check. The node name
	/// joins mode and index, so mode Item with index 3 gives "ItemItem.3", and the child colliders
	/// and labels take that prefix.
	/// </summary>
	public FNodeInventoryItem(Modes mode, int controlUnitID, int inventoryItemID, int storeUnitID, FUnit unit, FProtoUnit protoUnit, int quantity, int index, System.Action<FNodeInventoryItem> onRelease)
	{
		Mode = mode;
		mUnit = unit;
		mProtoUnit = protoUnit;
		
		mControlUnitID = controlUnitID;

		InventoryItemID = inventoryItemID;

		mStoreUnitID = storeUnitID;

		mQuantity = quantity;

		Index = index;
		Name = Mode.ToString() + "Item." + Index.ToString();

		// The delegate is only attached when a callback is given, so HandleRelease can test
		// mOnRelease for null.
		if (onRelease != null)
		{
			mOnRelease += onRelease;
		}

		mCollider = new FUICollider(Name + ".Collider", false);
		mCollider.SetParent(this);
		mCollider.AddSignalRelease(HandleRelease);
		// The collider fills the whole cell, so a release anywhere on it counts as a tap.
		mCollider.ExpandToFill(this);

		string icon = protoUnit.InventoryIcon;
		// If the atlas has no sprite named by the icon, a dark grey square carrying the item's
		// localized name is shown instead. The proto's raw Name is used when no localized name
		// exists.
		if (Futile.AtlasManager.GetElementWithName(icon) == null)
		{
			mIcon = new FSprite("WhiteSquare.png");
			mIcon.Color = FColorNames.Get("DarkGrey");
			
			string iconLabelStr = FLocUtil.VisibleName(protoUnit);
			if (string.IsNullOrEmpty(iconLabelStr))
			{
				iconLabelStr = protoUnit.Name;
			}

			mIconLabel = new FLabel(Name + ".IconLabel", "DefaultStyle", iconLabelStr, 20, false, true);
			mIconLabel.Color = Color.white;
			mIconLabel.SetParent(mIcon);
			mIconLabel.ExpandToFill(mIcon);
		}
		else
		{
			mIcon = new FSprite(Name + ".Icon", icon);
		}

		mIcon.SetParent(this);

		mLabel = new FLabel(Name + ".Title", "DefaultStyle", "", 36, false, true);
		mLabel.Justify(FNode.Sides.Right, FNode.Sides.Bottom);
		mLabel.SetParent(this);

		// The label is filled in straight away, but only once the world and the control unit
		// exist.
		UpdateData();
	}

	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		if (mCollider != null)
		{
			mCollider.SetParentContainerCollider(parentCollider);
		}
	}

	/// <summary>
	/// Only this node's Name is rebuilt; the child names set in the constructor keep the old index.
	/// </summary>
	public void SetIndex(int index)
	{
		Index = index;
		Name = Mode.ToString() + "Item." + Index.ToString();
	}

	public void SetUnit(FUnit unit)
	{
		mUnit = unit;
		// The proto follows the new unit's proto. A null unit leaves the previous proto in place,
		// so the icon data stays valid.
		if ((mUnit != null) && (mUnit.ProtoUnit != mProtoUnit))
		{
			mProtoUnit = mUnit.ProtoUnit;
		}

		UpdateData();
	}

	/// <summary>
	/// Refreshes only the label. It quietly skips when there is no world, no proto, or no control
	/// unit with an inventory. Store mode never gets text, so its label stays empty.
	/// </summary>
	public void UpdateData()
	{
		if(FApp.World == null)
		{
			return;
		}

		if (mProtoUnit == null)
		{
			return;
		}

		FUnit unit = FApp.World.GetUnit(mControlUnitID);
		if ((unit == null) || (unit.Inventory == null))
		{
			return;
		}
		
		mLabel.Color = FColorNames.Get("UI.ButtonBase");

		if ((Mode == Modes.Item) || (Mode == Modes.Gnome) || (Mode == Modes.Fence))
		{
			string quantityStr = "";

			if (Mode == Modes.Gnome)
			{
				// Convert.ToInt32 throws on text that is not an integer, so gnome proto names need
				// a numeric remainder after the prefix.
				string gnomeIndexStr = FCoreUtil.RemovePrefix(mProtoUnit.Name, "GardenGnome");
				GnomeIndex = System.Convert.ToInt32(gnomeIndexStr);
				if (GnomeIndex >= 0)
				{
					quantityStr = FLoc.Format("PageInventory.InventoryGrid.GnomeIndex", GnomeIndex);
				}
			}
			else
			{
				quantityStr = FLoc.Format("PageInventory.InventoryGrid.ItemQuantity", mQuantity);
			}

			mLabel.Text = quantityStr;
		}
	}

	/// <summary>
	/// The icon is a square as wide as the cell, pinned to the top. The label fills the bottom
	/// half. For a 100x150 cell that gives a 100x100 icon and a 100x75 label, each inset 4 from its
	/// edge.
	/// </summary>
	public override void Layout()
	{
		int labelMargin = 4;
		Vector2 itemSize = ItemSize;
		mIcon.DockInside(this, InnerDock.TopCenter, new Vector2(ItemSize.x, ItemSize.x), 0.0f, -labelMargin);
		mLabel.DockInside(this, InnerDock.BottomCenter, new Vector2(itemSize.x, itemSize.y / 2), 0.0f, labelMargin);
	}

	protected void HandleRelease(FUICollider collider, FTouch touch)
	{
		// The click sound plays before the guard, so it sounds even when the release is ignored.
		FApp.SoundManager.PlaySoundSet("UIButton");

		// Releases on a collider that is off stage or detached, such as a cell being removed, do
		// not reach the callback.
		if ((!collider.OnStage) || (collider.Parent == null))
		{
			return;
		}

		if (mOnRelease != null)
		{
			mOnRelease(this);
		}
	}

	/// <summary>
	/// Dropping is switched off for every item. Both drop checks return false whatever the state.
	/// </summary>
	public bool CanDropEver()
	{
		return false;
	}


	public bool CanDropNow()
	{
		return false;
	}


	public bool CanBuyEver()
	{
		if (mProtoUnit == null)
		{
			return false;
		}

		if (mProtoUnit.Cost <= 0)
		{
			return false;
		}

		return true;
	}


	/// <summary>
	/// Selling needs a positive sell price and the sell tag. CanSellNow does not recheck the tag,
	/// so callers should test both.
	/// </summary>
	public bool CanSellEver()
	{
		if (mProtoUnit == null)
		{
			return false;
		}

		if (mProtoUnit.SellPrice <= 0)
		{
			return false;
		}

		if (!mProtoUnit.IsTag(FSimTagManager.CanSellTagID))
		{
			return false;
		}
		
		return true;
	}


	/// <summary>
	/// The order of checks decides which failure is reported. A full inventory is found before
	/// funds are counted, so a full unit with no money reports Fail_InventoryFull. A missing Money
	/// proto counts as insufficient funds.
	/// </summary>
	public CanBuyResults CanBuyNow()
	{
		FWorld world = FApp.World;
		if (world == null)
		{
			return CanBuyResults.Fail_General;
		}

		FUnit unit = world.GetUnit(mControlUnitID);
		if (unit == null)
		{
			return CanBuyResults.Fail_General;
		}

		if (mProtoUnit == null)
		{
			return CanBuyResults.Fail_General;
		}

		if (mProtoUnit.Cost <= 0)
		{
			return CanBuyResults.Fail_General;
		}

		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null)
		{
			return CanBuyResults.Fail_General;
		}

		FInventory inv = playerMeta.SharedInventory;
		if (inv == null)
		{
			return CanBuyResults.Fail_General;
		}

		FProtoUnit money = FProtoUnitManager.GetProtoUnit("Money");
		if (money == null)
		{
			return CanBuyResults.Fail_InsufficientFunds;
		}

		// Room is checked in the control unit's inventory for a single item, while money is read
		// from the player's shared inventory.
		if (!unit.Inventory.CanAddItem(null, mProtoUnit, 1, false))
		{
			return CanBuyResults.Fail_InventoryFull;
		}

		if (inv.GetQuantity(money) < mProtoUnit.Cost)
		{
			return CanBuyResults.Fail_InsufficientFunds;
		}

		return CanBuyResults.Success;
	}


	public CanSellResults CanSellNow()
	{
		FWorld world = FApp.World;
		if (world == null)
		{
			return CanSellResults.Fail_General;
		}

		FUnit unit = world.GetUnit(mControlUnitID);
		if (unit == null)
		{
			return CanSellResults.Fail_General;
		}

		if (mProtoUnit == null)
		{
			return CanSellResults.Fail_General;
		}

		if (mProtoUnit.SellPrice <= 0)
		{
			return CanSellResults.Fail_General;
		}

		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null)
		{
			return CanSellResults.Fail_General;
		}

		FInventory inv = playerMeta.SharedInventory;
		if (inv == null)
		{
			return CanSellResults.Fail_General;
		}

		// The stock is counted in the control unit's inventory, not the shared one. The shared
		// inventory is only required because Sell pays into it.
		int itemQuantity = unit.Inventory.GetQuantity(mProtoUnit);
		if (itemQuantity <= 0)
		{
			return CanSellResults.Fail_General;
		}

		return CanSellResults.Success;
	}


	public bool Buy()
	{
		FWorld world = FApp.World;
		if (world == null)
		{
			return false;
		}

		FUnit unit = world.GetUnit(mControlUnitID);
		if (unit == null)
		{
			return false;
		}

		// CanBuyNow repeats the world and unit lookups. Its failure becomes a floating error on
		// the unit, which is empty text for Fail_General.
		CanBuyResults cbr = CanBuyNow();
		if (cbr != CanBuyResults.Success)
		{
			string cbrStr = GetCanBuyResultString(cbr);
			unit.FlyoffError(cbrStr);
            return false;
		}

		FProtoUnit money = FProtoUnitManager.GetProtoUnit("Money");
		if (money == null)
		{
			return false;
		}

		// Money is taken from the shared inventory before the item is granted, so every failure
		// after this point has to return the money. The AddAndCreateItem branch below does this.
		if (!FApp.PlayerMeta.SharedInventory.RemoveItem(null, money, mProtoUnit.Cost))
		{
			return false;
		}

		// An item with a CollectSpell is granted by casting that spell on the buying unit itself,
		// instead of adding it to the inventory.
		if (ProtoUnit.CollectSpell != null)
		{
			unit.DoSpellOn(ProtoUnit.CollectSpell,unit);
		}
		else 	if (!unit.Inventory.AddAndCreateItem(ProtoUnit, 1, true, false, false))
		{
			FApp.PlayerMeta.SharedInventory.AddItem(null, money, mProtoUnit.Cost, true, false);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Returns the money credited, or 0 for any failure, with no error shown. One item goes per
	/// call. Neither mQuantity nor the label changes here, unlike Consume.
	/// </summary>
	public int Sell()
	{
		FWorld world = FApp.World;
		if (world == null)
		{
			return 0;
		}

		FUnit unit = world.GetUnit(mControlUnitID);
		if (unit == null)
		{
			return 0;
		}

		CanSellResults csr = CanSellNow();
		if (csr != CanSellResults.Success)
		{
			return 0;
		}

		FProtoUnit money = FProtoUnitManager.GetProtoUnit("Money");
		if (money == null)
		{
			return 0;
		}

		if (unit.Inventory.RemoveItem(unit, ProtoUnit, 1))
		{
			FApp.PlayerMeta.SharedInventory.AddItem(null, money, mProtoUnit.SellPrice, true, false);
			return mProtoUnit.SellPrice;
		}

		return 0;
	}

	/// <summary>
	/// Only the two specific failures have messages; Success and Fail_General give an empty string.
	/// </summary>
	public string GetCanBuyResultString(CanBuyResults cbResult)
	{
		switch (cbResult)
		{
			case CanBuyResults.Fail_InventoryFull:
				return FLoc.GetString("Inventory.Full.Item", false);
			case CanBuyResults.Fail_InsufficientFunds:
				return FLoc.GetString("PageInventory.InsufficientFunds.Title", false);
			default:
				break;
		}
		return "";
	}

	public bool Drop()
	{
		if (FApp.World == null)
		{
			return false;
		}

		FUnit unit = FApp.World.GetUnit(mControlUnitID);
		if (unit == null)
		{
			return false;
		}

		// The whole stack is dropped, passing mQuantity along with the inventory item ID.
		if(unit.Drop(mUnit, mProtoUnit, mQuantity, InventoryItemID))
		{
			return true;
		}

		return false;
	}

public bool CanConsumeEver()
	{
		if (mProtoUnit == null)
		{
			return false;
		}

		return mProtoUnit.CanBeConsumed();
	}

	public bool CanConsumeNow()
	{
		if (FApp.World == null)
		{
			return false;
		}

		FUnit unit = FApp.World.GetUnit(mControlUnitID);
		if (unit == null)
		{
			return false;
		}

		return unit.CanConsumeNow(mProtoUnit);
	}

	public bool Consume()
	{
		FUnit unit = FApp.World.GetUnit(mControlUnitID);
		if (unit == null)
		{
			return false;
		}

		// On success the local count falls by one, for example from 3 to 2, and the label is
		// redrawn to show it.
		bool consumd = unit.Consume(mProtoUnit, InventoryItemID);
		if (consumd)
		{
			mQuantity--;
			UpdateData();
		}

		return consumd;
	}


	public bool CanEquipEver()
	{
		if (mProtoUnit == null)
		{
			return false;
		}

		return mProtoUnit.CanBeEquipped();
	}

	public bool CanEquipNow()
	{
		FUnit unit = FApp.World.GetUnit(mControlUnitID);
		if (unit == null)
		{
			return false;
		}

		// An item the unit already has equipped is refused here, before the unit's own equip rules
		// are asked.
		if (unit.IsEquipped(mUnit))
		{
			return false;
		}

		return unit.CanEquipNow(mUnit);
	}

	public bool Equip()
	{
		FUnit unit = FApp.World.GetUnit(mControlUnitID);
		if (unit == null)
		{
			return false;
		}

		// The label is refreshed after a successful equip or unequip, to match the state of the
		// item.
		bool eq = unit.EquipUnit(mUnit, true);
		if (eq)
		{
			UpdateData();
		}

		return eq;
	}

	public bool Unequip()
	{
		FUnit unit = FApp.World.GetUnit(mControlUnitID);
		if (unit == null)
		{
			return false;
		}

		bool unequipped = unit.UnequipUnit(mUnit, true, true);
		if (unequipped)
		{
			UpdateData();
		}

		return unequipped;
	}

	// global button selection inteface

	public void SetSelected(bool selected)
	{
		IsCurrentSelectionNodeItem = selected;
	}

	public void SetColor(UnityEngine.Color color)
	{
		Color = color;
	}

	public void SetForegroundColor(UnityEngine.Color color)
	{
	}

	public void SetLabelColor(UnityEngine.Color color)
	{
	}

	public FNode GetParent()
	{
		return Parent;
	}

	public FNode GetNode()
	{
		return this;
	}

	public Vector3 GetPosition()
	{
		return Position;
	}

	public void ShowPrompt()
	{
	}

	public void HidePrompt()
	{
	}

}
