/*
 * Shows one crafting recipe as a scroll-list row, with a title label and one ingredient tile per
 * recipe ingredient separated by "+" labels, and performs the craft against the player's shared
 * inventory. The constructor looks up the result unit by the recipe name and builds the tiles
 * through RefreshData; Refresh reruns that when the row is pointed at another recipe.
 * HasIngredients, AtStackLimit and GetMissingIngredientsText read FApp.PlayerMeta.SharedInventory
 * at call time, so they reflect the inventory as it is now, not as it was when the row was built.
 * AttemptCraft removes the ingredients and adds one result unit; if that add fails, it puts the
 * ingredients back or drops them from the crafting unit. A touch release plays a sound and then
 * calls the release callback given to the constructor.
 */
using UnityEngine;
using System.Collections.Generic;

using ValvaVia;

public class FNodeCraftingItem : FUIScrollListItem, IButtonSelectionInterface
{
	/// <summary>
	/// Outcome of AttemptCraft. The three InventoryFull values tell whether the ingredients all
	/// went back into the inventory, some were dropped from the crafting unit, or some could be
	/// neither added back nor dropped.
	/// </summary>
	public enum CraftResults {
		InternalFailure,
		MissingIngredient,
		InventoryFullRefund,
		InventoryFullDrop,
		InventoryFullLost,
		Success,
	}

	
	/// <summary>
	/// Unit the recipe produces, looked up by the recipe's name. It is null when no unit has that
	/// name, and then UpdateData, HasIngredients and AtStackLimit stop early.
	/// </summary>
	protected FProtoUnit mProtoUnit;
	public FProtoUnit ProtoUnit {
		get {
			return mProtoUnit;
		}
	}
	public FCraft Craft { get; protected set; } // the data of this item
	public int Index { get; protected set; } // our index into the list items

	protected FUICollider mCollider;
	protected FLabel mLabel;
	/// <summary>
	/// One tile per recipe ingredient, in recipe order. Layout starts its chain from index 0.
	/// </summary>
	protected List<FNodeIngredientItem> mIngredients;
	/// <summary>
	/// Separator labels: entry i-1 sits between ingredient tiles i-1 and i, so this list holds one
	/// entry fewer than mIngredients.
	/// </summary>
	protected List<FLabel> mIngredientPlus;
	
	protected System.Action<FNodeCraftingItem> mOnRelease;
	
	/// <summary>
	/// The index becomes part of the node name, so every child node name built here starts with
	/// "Item.&lt;index&gt;". The default of -1 gives "Item.-1".
	/// </summary>
	public FNodeCraftingItem(FCraft craft, int index = -1, System.Action<FNodeCraftingItem> onRelease = null)
		: base()
	{
		this.Craft = craft;
		this.Index = index;

		this.Name = "Item." + this.Index.ToString();

		if (onRelease != null) {
			mOnRelease += onRelease;
		}
		
		// The collider is expanded to fill the row, so a release anywhere on the row reaches
		// HandleRelease.
		mCollider = new FUICollider(this.Name + ".Collider", false);
		mCollider.SetParent(this);
		mCollider.AddSignalRelease(HandleRelease);
		mCollider.ExpandToFill(this);
		
		mProtoUnit = FProtoUnitManager.GetProtoUnit(craft.Name);
		mLabel = new FLabel(this.Name + ".Title", "DefaultStyle", "", 24, false);
		mLabel.Justify(FNode.Sides.Top, FNode.Sides.Bottom);
		mLabel.SetParent(this);

		RefreshData();
	}

	/// <summary>
	/// Rebuilds the tiles from Craft.Ingredients. Existing tiles and "+" labels are cleaned up and
	/// cleared first, so a rerun through Refresh does not leave the previous recipe's nodes on the
	/// row.
	/// </summary>
	protected void RefreshData()
	{
		int ingredientIdx = 0;
		if (mIngredients == null) {
			mIngredients = new List<FNodeIngredientItem>();
		} else {
			foreach(FNodeIngredientItem ingredient in mIngredients) {
				Cleanup(ingredient);
			}
			mIngredients.Clear();
		}
		if (mIngredientPlus == null) {
			mIngredientPlus = new List<FLabel>();
		} else {
			foreach(FLabel ingredient in mIngredientPlus) {
				Cleanup(ingredient);
			}
			mIngredientPlus.Clear();
		}

		foreach(FIngredient ingredient in this.Craft.Ingredients) {
			FNodeIngredientItem ingredientItem = new FNodeIngredientItem(ingredient, ingredientIdx, null);
			mIngredients.Add(ingredientItem);
			ingredientItem.SetParent(this);


			// A "+" is created only before the second and later ingredients; three ingredients
			// give two labels.
			if (ingredientIdx > 0) {
				FLabel plus = new FLabel(this.Name + ".Plus" + ingredientIdx, "DefaultStyle", "+", 48, false, false, false);
				plus.Justify(FNode.Sides.Left, FNode.Sides.Right);
				plus.Color = FColorNames.Get("UI.Title");
				plus.SetParent(this);
				mIngredientPlus.Add(plus);
			}

			++ingredientIdx;
		}
		// Fills counts and checkmarks on the freshly built tiles.
		UpdateData();
	}

	/// <summary>
	/// Returns a comma-separated list of the ingredient names the shared inventory lacks, with the
	/// shortfall in brackets when it is more than one. For example, needing 3 of an item with 1 in
	/// stock gives "Name (2)". The result is an empty string when there is no player or inventory,
	/// or when nothing is missing. Ingredients with no data or an unknown tag are skipped.
	/// </summary>
	public string GetMissingIngredientsText()
	{
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null) {
			return "";
		}
		FInventory inventory = playerMeta.SharedInventory;
		if (inventory == null) {
			return "";
		}
		
		string text = "";
		bool first = true;
		foreach(FNodeIngredientItem ingredientItem in mIngredients) {
			if (ingredientItem.Ingredient == null) {
				continue;
			}
			FProtoUnit proto = FProtoUnitManager.GetProtoUnit(ingredientItem.Ingredient.Tag);
			if (proto == null) {
				continue;
			}
			int amount = inventory.GetQuantity(ingredientItem.Ingredient.Tag);
			// Shortfall for this ingredient; zero or negative means there is enough stock.
			int missing = ingredientItem.Ingredient.Count - amount;
			if (missing <= 0) {
				continue;
			}
			// first is cleared only after a name is written, so skipped ingredients never produce
			// a leading comma.
			if (!first) {
				text += ", ";
			}
			text += FLocUtil.VisibleName(proto);
			if (missing > 1) {
				text += " (" + missing + ")";
			}
			first = false;
		}
		return text;
	}
	
	/// <summary>
	/// Hands the scroll container's collider on to this row's collider; it does nothing while
	/// mCollider is null.
	/// </summary>
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		if (mCollider != null) {
			mCollider.SetParentContainerCollider(parentCollider);
		}
	}
	
	/// <summary>
	/// Refreshes each tile's count and checkmark. It is skipped while there is no world or the
	/// recipe has no result unit.
	/// </summary>
	public void UpdateData()
	{
		if (FApp.World == null)
		{
			return;
		}
		
		if (this.mProtoUnit == null) {
			return;
		}

		foreach(FNodeIngredientItem item in mIngredients) {
			item.UpdateData();
		}
	}
	
	/// <summary>
	/// Points the row at another recipe, resolves the result unit again from the new name and
	/// rebuilds all the ingredient tiles.
	/// </summary>
	public void Refresh(FCraft craft)
	{
		this.Craft = craft;
		this.mProtoUnit = FProtoUnitManager.GetProtoUnit(this.Craft.Name);
		RefreshData();
	}
	
	/// <summary>
	/// The title is docked inside the bottom of the row at half its height. Ingredients then chain
	/// left to right: the first tile is docked inside the row's left edge with 48 of padding, and
	/// each later tile is docked outside the previous node, with its 40-wide "+" label placed
	/// between them. The code reads mIngredients[0], so the recipe needs at least one ingredient.
	/// </summary>
	public override void Layout()
	{
		int margin = 8;
		Vector2 extents = this.ItemSize;
		float buttonDim = 128;
		Vector2 sequenceSize = new Vector2(buttonDim - margin * 2, buttonDim - margin * 2);

		Vector2 labelSize = new Vector2(buttonDim, extents.y / 2);

		Vector2 craftButtonSize = new Vector2(extents.x - 40, extents.y);

		mLabel.DockInside(this, InnerDock.Bottom, labelSize, 0, margin);
		
		float ingredientPadding = 48;
		FNode prevIngredient = mIngredients[0];
		float paddingLeft = ingredientPadding;
		int ingredientIdx = 0;
		foreach(FNodeIngredientItem ingredientItem in mIngredients) {
			if (ingredientIdx > 0) {
				// For the tile at index 2, this reads mIngredientPlus[1] and chains from that
				// label instead of from the previous tile.
				if (mIngredientPlus != null && mIngredientPlus.Count >= ingredientIdx) {
					FNode plus = mIngredientPlus[ingredientIdx - 1];
					plus.DockOutside(prevIngredient, OuterDock.LeftCenter, 40, buttonDim, 8);
					prevIngredient = plus;
				}

				ingredientItem.DockOutside(prevIngredient, OuterDock.LeftCenter, buttonDim, buttonDim, paddingLeft);
			} else {
				ingredientItem.DockInside(this, InnerDock.Left, buttonDim, buttonDim, paddingLeft);
			}
			ingredientItem.Layout();
			// Only the first tile gets the left padding; later tiles sit flush against the node
			// before them.
			paddingLeft = 0;
			prevIngredient = ingredientItem;
			++ingredientIdx;
		}
	}
	
	/// <summary>
	/// The button sound plays on every release, even when the release is then ignored because the
	/// collider is off stage or has no parent.
	/// </summary>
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
	/// True only when the inventory holds the required count of every ingredient. It returns false
	/// if any ingredient has no data, or if the world, result unit, player or inventory is missing.
	/// An empty ingredient list with everything else present gives true.
	/// </summary>
	public bool HasIngredients()
	{
		if (FApp.World == null)
		{
			return false;
		}

		if (this.mProtoUnit == null) {
			return false;
		}
		
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null) {
			return false;
		}
		FInventory inventory = playerMeta.SharedInventory;
		if (inventory == null) {
			return false;
		}

		foreach(FNodeIngredientItem item in mIngredients) {
			if (item.Ingredient == null) {
				return false;
			}
			if (inventory.GetQuantity(item.Ingredient.Tag) < item.Ingredient.Count) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// True as soon as any ingredient's unit carries the base trinket tag. Ingredients with no data
	/// or an unknown tag are skipped.
	/// </summary>
	public bool ConsumesTrinket()
	{
		foreach(FNodeIngredientItem item in mIngredients) {
			if (item.Ingredient == null) {
				continue;
			}

			FProtoUnit proto = FProtoUnitManager.GetProtoUnit(item.Ingredient.Tag);

			if (proto != null) {
				if (proto.IsTag(FSimTagManager.BaseTrinketTagID)) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// True when the inventory already holds at least MaxStackSize of the result unit. For example,
	/// with MaxStackSize 10, a quantity of 10 gives true and 9 gives false. A missing world, unit,
	/// player or inventory also gives false.
	/// </summary>
	public bool AtStackLimit()
	{
		if (FApp.World == null)
		{
			return false;
		}

		if (mProtoUnit == null) {
			return false;
		}
		
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null) {
			return false;
		}
		FInventory inventory = playerMeta.SharedInventory;
		if (inventory == null) {
			return false;
		}
		if (inventory.GetQuantity(mProtoUnit) < mProtoUnit.MaxStackSize) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Failed preconditions return InternalFailure, and missing stock returns MissingIngredient;
	/// nothing is removed in either case. Ingredients are removed before the result is added, and
	/// FCraftingManager.HandleCrafted is reached only when that add succeeds.
	/// </summary>
	public CraftResults AttemptCraft(FUnit craftingUnit)
	{
		if (FApp.World == null) {
			return CraftResults.InternalFailure;
		}

		if (craftingUnit == null) {
			return CraftResults.InternalFailure;
		}

		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null) {
			return CraftResults.InternalFailure;
		}
		FInventory inventory = playerMeta.SharedInventory;
		if (inventory == null) {
			return CraftResults.InternalFailure;
		}
		if (HasIngredients() == false) {
			return CraftResults.MissingIngredient;
		}

		// HasIngredients has already rejected tiles with null ingredient data, so Ingredient is
		// not null here.
		foreach(FNodeIngredientItem ingredientItem in mIngredients) {
			FProtoUnit proto = FProtoUnitManager.GetProtoUnit(ingredientItem.Ingredient.Tag);
			if (proto != null) {
				// remove it from the bag
				inventory.RemoveItem(null, proto, ingredientItem.Ingredient.Count);
			}
		}
		
		bool success = inventory.AddItem(null, mProtoUnit, 1);
		
		// Refund path: each ingredient is added back, and one that no longer fits is dropped from
		// the crafting unit. The result becomes InventoryFullDrop once something is dropped and
		// InventoryFullLost once any drop fails. Lost is never overwritten, so if the first
		// ingredient is dropped and the second cannot be, the result is InventoryFullLost.
		if (!success) {
			CraftResults result = CraftResults.InventoryFullRefund;
			// refund
			foreach(FNodeIngredientItem ingredientItem in mIngredients) {
				FProtoUnit proto = FProtoUnitManager.GetProtoUnit(ingredientItem.Ingredient.Tag);
				// must check if something broke and we didn't have the ingredients, otherwise we might hand the player the same ingredient back
				if (proto != null) {
					// drop/refill the unit back
					bool hasNoRoom = !inventory.AddItem(null, proto, ingredientItem.Ingredient.Count);
					// A drop is tried only when the tile resolved its own ProtoUnit.
					if (hasNoRoom && ingredientItem.ProtoUnit != null) {
						if (!craftingUnit.Drop(null, proto, ingredientItem.Ingredient.Count, -1)) {
							result = CraftResults.InventoryFullLost;
						} else if (result != CraftResults.InventoryFullLost) {
							result = CraftResults.InventoryFullDrop;
						}
					}
				}
			}
			return result;
		}

		FCraftingManager.HandleCrafted(this.ProtoUnit);

		return CraftResults.Success;
	}

	/// <summary>
	/// Sets only the base selection flag; this row shows no highlight of its own.
	/// </summary>
	public void SetSelected(bool selected)
	{
		IsCurrentSelectionNodeItem = selected;
	}
	
	public void SetColor(Color color)
	{
		Color = color;
	}
	/// <summary>
	/// These interface members do nothing for this row, so it has no foreground or label tint.
	/// </summary>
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
