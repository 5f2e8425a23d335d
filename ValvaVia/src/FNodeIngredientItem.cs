/*
 * Tile for one recipe ingredient. It shows the unit's icon, or a grey square labelled with the
 * unit's name when the atlas has no such icon. It also shows the required count when that is above
 * one, and a checkmark that turns green once the shared inventory holds enough. The constructor
 * resolves the unit from the ingredient tag and calls UpdateData; the owning row calls UpdateData
 * again to refresh the checkmark and Layout to place the parts. CanCraftNow and DoCraft check only
 * that a world, a positive-cost unit, a player and an inventory exist.
 */
using UnityEngine;

using ValvaVia;

public class FNodeIngredientItem : FNode, IButtonSelectionInterface
{
	/// <summary>
	/// Null when the tag matches no unit; UpdateData then does nothing and the checkmark stays off.
	/// </summary>
	public FProtoUnit ProtoUnit { get; protected set; } // the unit of this item if we are one
	public FIngredient Ingredient { get; protected set; } // the description of us to craft
	public int Index { get; protected set; } // our index into the list items

	protected System.Action<FNodeIngredientItem> mOnRelease;

	protected FSprite mIcon;
	protected FSprite mCheckmark;
	protected FLabel mIconLabel;
	protected FLabel mLabel;

	public FNodeIngredientItem(FIngredient ingredient, int index, System.Action<FNodeIngredientItem> onRelease)
		: base()
	{
		this.Ingredient = ingredient;

		this.Index = index;

		this.Name = "Ingredient." + this.Index.ToString();
		
		if (onRelease != null) {
			mOnRelease += onRelease;
		}

		this.ProtoUnit = FProtoUnitManager.GetProtoUnit(ingredient.Tag);
		string iconName = "WhiteSquare.png";
		if (ProtoUnit != null) {
			iconName = ProtoUnit.InventoryIcon;
		}
		// The grey fallback is used whenever the atlas lookup finds no element with this name.
		if (Futile.AtlasManager.GetElementWithName(iconName) == null) { // no icon
			mIcon = new FSprite("WhiteSquare.png");
			mIcon.Color = FColorNames.Get("DarkGrey");
			string name = FLocUtil.VisibleName(ProtoUnit);
			// Uses the unit's internal name when no visible name is found.
			if (string.IsNullOrEmpty(name)) {
				name = ProtoUnit.Name;
			}
			mIconLabel  = new FLabel(this.Name + ".IconLabel", "DefaultStyle", name, 20, false);
			mIconLabel.Color = Color.white;
			mIconLabel.SetParent(mIcon);
			mIconLabel.ExpandToFill(mIcon);
		} else {
			mIcon = new FSprite(this.Name + ".Icon", iconName);
		}
		mIcon.SetParent(this);


		mLabel = new FLabel(this.Name + ".Count", "DefaultStyle", "", 48, true);
		mLabel.Color = FColorNames.Get("UI.Detail");
		mLabel.Justify(FNode.Sides.Top, FNode.Sides.Right);
		mLabel.SetParent(this);
		// Starts as the off sprite; UpdateData swaps it once the inventory can be read.
		mCheckmark = new FSprite(this.Name + ".Checkmark", "ButtonOff.png");
		mCheckmark.SetParent(this);
		
		UpdateData();
	}
	
	public void UpdateData()
	{
		if (FApp.World == null)
		{
			return;
		}
		
		if (ProtoUnit == null || Ingredient == null) {
			return;
		}

		// A count of 1 or less shows nothing; a count of 3 shows "3".
		if (Ingredient.Count <= 1) {
			mLabel.Text = "";
		} else {
			mLabel.Text = Ingredient.Count.ToString();
		}

		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null) {
			return;
		}
		FInventory inventory = playerMeta.SharedInventory;
		if (inventory == null) {
			return;
		}
		// For example, needing 2 with 2 held shows the green sprite; 1 held shows the off sprite.
		if (inventory.GetQuantity(ProtoUnit) >= Ingredient.Count) {
			mCheckmark.SetSprite("ButtonOnGreen.png");
		} else {
			mCheckmark.SetSprite("ButtonOff.png");
		}
	}
	
	/// <summary>
	/// The icon is 112 square on the left with an 8-unit margin and the checkmark is 48 square at
	/// the bottom-right. The count label is 76 wide (128 - 48 - 4) and 56 tall, docked to the left
	/// of the checkmark.
	/// </summary>
	public void Layout()
	{
		int margin = 8;
		float buttonDim = 128;
		Vector2 sequenceSize = new Vector2(buttonDim - margin * 2, buttonDim - margin * 2);
		Vector2 sequenceSizeSmall = new Vector2(48, 48);
		Vector2 labelSize = new Vector2(buttonDim - sequenceSizeSmall.x - 4, 56);

		mIcon.DockInside(this, InnerDock.Left, sequenceSize, margin, -margin);
		mCheckmark.DockInside(this, InnerDock.BottomRight, sequenceSizeSmall, 0, 0);
		mLabel.DockOutside(mCheckmark, OuterDock.LeftBottom, labelSize, -4, 0);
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
	/// False when the world, unit, player or inventory is missing or the unit's cost is zero or
	/// less. It does not compare held quantities.
	/// </summary>
	public bool CanCraftNow()
	{
		if (FApp.World == null)
		{
			return false;
		}

		if (ProtoUnit == null) {
			return false;
		}
		
		if (ProtoUnit.Cost <= 0) {
			return false;
		}
		
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null) {
			return false;
		}
		if (playerMeta.SharedInventory == null) {
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Returns the CanCraftNow result and changes no state.
	/// </summary>
	public bool DoCraft()
	{
		if (!CanCraftNow()) {
			return false;
		}

		return true;
	}
	
	public void SetSelected(bool selected)
	{
		IsCurrentSelectionNodeItem = selected;
	}

	public FNode GetParent() {
		return Parent;
	}
	public FNode GetNode() {
		return this;
	}
	public Vector3 GetPosition() {
		return Position;
	}
	public void SetColor(Color color)
	{
		Color = color;
	}
	public void SetForegroundColor(Color color) {}
	public void SetLabelColor(Color color) {}
	// mostly for editor
	public void ShowPrompt()
	{
	}
	public void HidePrompt()
	{
	}
}
