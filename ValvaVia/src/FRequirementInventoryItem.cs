/*
 * Measures how many of an item, named directly or by tag, an inventory holds, and hands that count
 * to the two-value operator base for comparison with Value1 and Value2. LoadXml or LoadInternal
 * sets Item, ItemTag and an optional unit selector. EvaluateQuantity then reads the single unit
 * the selector picks or, when there is no selector, the player's shared inventory. ItemTagID is
 * not saved: it is resolved from ItemTag on load, and again during evaluation while it is still
 * -1.
 */
using System.Xml;
using FactoryGame.FSim;
using JetBrains.Annotations;
using UnityEngine;


/// <summary>
/// LoadInternal reads ItemTag only from saves whose stored version for this type is 1 or more.
/// </summary>
[SaveVersion(1)]
public class FRequirementInventoryItem : FRequirementTwoValueIntOperator
{
	public FUnitSelector UnitSelector { get; protected set; }
	public int           ItemTagID { get; protected set; } = -1;
	public string        Item { get; protected set; }
	public string        ItemTag { get; protected set; }


	public override bool DeepCopy([NotNull] FRequirement<FContext> otherRequirement)
	{
		base.DeepCopy(otherRequirement);
		// base.DeepCopy runs before the type check, so base fields are copied even when the source
		// is another type and false is returned.
		FRequirementInventoryItem other = otherRequirement as FRequirementInventoryItem;
		if (other == null)
			return false;
		Item       = other.Item;
		ItemTag    = other.ItemTag;
		ItemTagID  = other.ItemTagID;
		// A null selector stays null; otherwise the copy gets its own selector from
		// UnitSelector.DeepCopy.
		UnitSelector = other.UnitSelector != null ? other.UnitSelector.DeepCopy() : null;
		return true;
	}

	public override FRequirement<FContext> CreateDeepCopy()
	{
		var other = new FRequirementInventoryItem();
		other.DeepCopy(this);
		return other;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;

		Item    = root.GetAttrib("Item", null);
		ItemTag = root.GetAttrib("ItemTag", null);
		ItemTagID = FSimTagManager.GetTagID(ItemTag);
		// At least one of Item or ItemTag must be set, or the element is rejected before any
		// selector is read.
		if (string.IsNullOrEmpty(Item) && string.IsNullOrEmpty(ItemTag))
			return false;

		var sels = FUnitSelector.LoadXml(root, -1, this);
		// Only the first selector is kept; with none, evaluation uses the shared inventory
		// instead.
		if (sels != null && sels.Count > 0) UnitSelector = sels[0];

		return true;
	}

	public override EvaluateReturnCode EvaluateQuantity(FContext data, out int quantity)
	{
		quantity = 0;

		if (data == null) return EvaluateReturnCode.Failure;

		FWorld world = data.World;
		if (world == null) return EvaluateReturnCode.Failure;

		if (string.IsNullOrEmpty(Item) && string.IsNullOrEmpty(ItemTag))
			return EvaluateReturnCode.Fail;
		
		if (UnitSelector != null)
		{
			var sources = FListPool<FSimID>.Get();
			try
			{
				UnitSelector.SelectUnits(data, sources);
				// Zero or several selected units both give Failure, because the count has to come
				// from exactly one unit.
				if (sources.Count != 1)
					return EvaluateReturnCode.Failure;

				FUnit unit = world.GetUnit(sources[0].ID);
				if (unit == null || unit.Inventory == null)
					return EvaluateReturnCode.Failure;

				// Item takes precedence when both are set; the tag is used only when Item is
				// empty.
				if (!string.IsNullOrEmpty(Item))
					quantity = unit.Inventory.GetQuantity(Item);
				else
				{
					if (ItemTagID == -1) ItemTagID = FSimTagManager.GetTagID(ItemTag);
					quantity = unit.Inventory.GetQuantityByTag(ItemTagID);
				}
			}
			finally
			{
				// Because this is in finally, the pooled list is returned even on the early
				// Failure returns above.
				FListPool<FSimID>.Release(sources);
			}
		}
		else
		{
			if (FApp.PlayerMeta == null || FApp.PlayerMeta.SharedInventory == null)
				return EvaluateReturnCode.Failure;
			if (!string.IsNullOrEmpty(Item))
				quantity = FApp.PlayerMeta.SharedInventory.GetQuantity(Item);
			else
			{
				if (ItemTagID == -1) ItemTagID = FSimTagManager.GetTagID(ItemTag);
				quantity = FApp.PlayerMeta.SharedInventory.GetQuantityByTag(ItemTagID);
			}
		}

		return EvaluateReturnCode.Success;
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.Write(Item);
		writer.Write(ItemTag);
		FSaveRef.WriteRef(writer, UnitSelector);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		int version = reader.GetVersion(typeof(FRequirementInventoryItem));
		Item = reader.ReadString();
		if (version >= 1) ItemTag = reader.ReadString();
		ItemTagID = FSimTagManager.GetTagID(ItemTag);
		UnitSelector = FSaveRef.ReadRef<FUnitSelector>(reader);
	}
	
	public override string ToString()
	{
		return base.ToString($"Item[{Item}].ItemTag[{ItemTag}].ItemTagID[{ItemTagID}].Quantity)", Value1, Value2);
	}
}
