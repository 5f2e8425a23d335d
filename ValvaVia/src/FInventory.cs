using System;
using System.Collections.Generic;
using UnityEngine;
using ValvaVia;

//! Item inventory for the player. Stores the items and allows the player to use them.
[SaveVersion(1)]
public class FInventory : ISaveRef
{
	public FSimID Owner { get; set; }

	protected FWorld mWorld;

	/// <summary>
	/// A negative value means no limit on the number of visible stacks.
	/// </summary>
	public int MaximumNumberItemStacks { get; set; } = -1;
	public int MaximumNumberActiveTrinkets { get; set; } = 5;

	public List<FInventoryItem> Items
	{
		get { return mItems; }
	}

	protected List<FInventoryItem> mItems = new List<FInventoryItem>();
	protected int mNextItemID; //ID to give next item to have added.

	protected FInventory mSharedInventory;
	public FInventory SharedInventory
	{
		get { return mSharedInventory; }
	}
	public bool HaveSharedInventory
	{
		get { return mSharedInventory != null; }
	}
	/// <summary>
	/// Items flagged for the shared store go there only when one is attached; otherwise they stay
	/// in this inventory.
	/// </summary>
	public bool ShouldUseSharedInventory(FProtoUnit protoUnit)
	{
		return HaveSharedInventory && protoUnit.StoreInSharedInventory;
	}

	public FInventory()
	{
	}

	public FInventory(FSimID owner)
	{
		Owner = owner;
	}

	public FInventory(FSimID owner, FWorld world) : this(owner)
	{
		mWorld = world;
	}

	public void Dump(string indention, string indent, Action<string> log)
	{
		Dump(this, "Inventory", indention, indent, log);
		if(mSharedInventory != null)
		{
			Dump(mSharedInventory, "Shared", indention + indent, indent, log);
		}
	}

	/// <summary>
	/// Packs item names onto lines of roughly 128 characters; lines after the first get an extra
	/// indent.
	/// </summary>
	protected static void Dump(FInventory inventory, string name, string indention, string indent, Action<string> log)
	{
		string s = name + ": ";
		int lineCount = 0;
		int displayCount = 0;
		int totalCount = inventory.Items.Count;
		foreach(FInventoryItem item in inventory.Items)
		{
			if(s.Length > 0 && displayCount > 0)
			{
				s += ", ";
			}
			s += item.ItemName + "(" + item.Quantity + ")";
			++displayCount;
			if(s.Length > 128)
			{
				if(displayCount < totalCount)
				{
					s += ",";
				}
				if(lineCount == 0)
				{
					log(indention + s);
				}
				else
				{
					log(indention + indent + s);
				}
				s = "";
				++lineCount;
			}
		}
		if(s.Length > 0)
		{
			if(lineCount == 0)
			{
				log(indention + s);
			}
			else
			{
				log(indention + indent + s);
			}
		}
	}

	public virtual void Update(float deltaTime)
	{
	}

	public virtual int GetQuantity(string itemName)
	{
		FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(itemName);
		return GetQuantity(protoUnit);
	}

	public virtual int GetQuantity(FProtoUnit protoUnit)
	{
		if(protoUnit == null)
		{
			return 0;
		}
		if(ShouldUseSharedInventory(protoUnit))
		{
			return mSharedInventory.GetQuantity(protoUnit);
		}
		int quantity = 0;
		foreach(FInventoryItem item in mItems)
		{
			if(item.ProtoUnit == protoUnit)
			{
				quantity += item.Quantity;
			}
		}
		return quantity;
	}

	/// <summary>
	/// Unlike GetQuantity, this adds shared and local counts together rather than choosing one.
	/// </summary>
	public virtual int GetQuantityByTag(int tagID)
	{
		int quantity = 0;
		if(HaveSharedInventory)
		{
			quantity += mSharedInventory.GetQuantityByTag(tagID);
		}
		foreach (FInventoryItem item in mItems)
		{
			if (item.ProtoUnit.IsTag(tagID))
			{
				quantity += item.Quantity;
			}
		}
		return quantity;
	}

	public bool HasUnit(FUnit unit)
	{
		foreach(FInventoryItem item in mItems)
		{
			if(item.UnitInstance == unit)
			{
				return true;
			}
		}
		return false;
	}

	public List<FUnit> GetUnitsOfType(string itemName)
	{
		FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(itemName);
		if(protoUnit == null)
		{
			return null;
		}
		return GetUnitsOfType(protoUnit);
	}

	/// <summary>
	/// Returns null, not an empty list, for unknown or non-instanced types.
	/// </summary>
	public List<FUnit> GetUnitsOfType(FProtoUnit protoUnit)
	{
		if(protoUnit == null || !protoUnit.InstancedInventory)
		{
			return null;
		}
		List<FUnit> units = new List<FUnit>();
		foreach(FInventoryItem item in mItems)
		{
			if(item.ProtoUnit == protoUnit)
			{
				units.Add(item.UnitInstance);
			}
		}
		return units;
	}

	/// <summary>
	/// Shared items come first in the returned list, followed by local ones.
	/// </summary>
	public virtual List<FInventoryItem> GetInventoryItems()
	{
		List<FInventoryItem> items = new List<FInventoryItem>();
		if(HaveSharedInventory)
		{
			items.AddRange(mSharedInventory.GetInventoryItems());
		}
		items.AddRange(mItems);
		return items;
	}

	public bool CanAddItem(FUnit unit, FProtoUnit protoUnit, int quantity, bool ignoreInventoryLimit = false)
	{
		if(protoUnit == null)
		{
			return false;
		}
		if(ShouldUseSharedInventory(protoUnit) &&
			protoUnit.StoreInSharedInventory)
		{
			return mSharedInventory.CanAddItem(unit, protoUnit, quantity,
				ignoreInventoryLimit);
		}

		// Check if the item we're adding is money.
		if (protoUnit.IsTag(FSimTagManager.MoneyUnitTagID))
		{
			// No limit on the amount of money that can be picked up.
			// Remainder will be discarded if it goes beyond the limit.
			return true;
		}
		// Hidden items do not count toward the stack limit.
		int inventoryCount = 0;
		foreach(FInventoryItem invItem in mItems)
		{
			if(invItem.ProtoUnit.HiddenInInventory)
			{
				continue;
			}
			++inventoryCount;
		}
		//Item should have a an instance unit if it's instanced, right?
		if(protoUnit.InstancedInventory)
		{
			// An instanced item needs one free slot; a negative limit or ignoreInventoryLimit
			// skips the check.
			if(!ignoreInventoryLimit && MaximumNumberItemStacks >= 0 &&
				inventoryCount >= MaximumNumberItemStacks)
			{
				return false;
			}
			return true;
		}
		
		//Check if this item exists in the inventory with some stack size left over
		int stackItemCount = 0;
		foreach(FInventoryItem sitem in mItems)
		{
			//Simple string check, shouldn't need to do proper unit lookup
			if(sitem.ItemName == protoUnit.Name)
			{
				++stackItemCount;
				if(!sitem.IsFull())
				{
					return true;
				}
			}
		}
		// Reached only when every existing stack of this type is full, so a new stack would be
		// needed.
		if(!ignoreInventoryLimit)
		{
			if(protoUnit.MaxNumberStacks >= 0 && stackItemCount >= protoUnit.MaxNumberStacks)
			{
				return false;
			}
			if(MaximumNumberItemStacks >= 0 && inventoryCount >= MaximumNumberItemStacks)
			{
				return false;
			}
		}
		return true;
	}

	//! Add an item type to the player's inventory.
	public bool AddItem(FUnit unit, FProtoUnit protoUnit, int quantity, bool ignoreInventoryLimit = false,
		bool fromLoad = false)
	{
		if(!CanAddItem(unit, protoUnit, quantity, ignoreInventoryLimit))
		{
			return false;
		}
		if(ShouldUseSharedInventory(protoUnit))
		{
			return mSharedInventory.AddItem(unit, protoUnit, quantity, ignoreInventoryLimit, fromLoad);
		}
		if(protoUnit.InstancedInventory)
		{
			//Does this item already exist in our inventory?
			string unitInventoryName = unit.InventoryName; // could be "Vase vase"
			// Instanced items are unique: any existing entry with this name rejects the add.
			int existingItemCount = GetItemIndex(unitInventoryName) >= 0 ? 1 : 0;
			if(existingItemCount > 0)
			{
				return false; //Can't add instanced unit if it already exists, must be unique
			}
			
			//Add new item in inventory.
			FInventoryItem newInvItem = new FInventoryItem(this, mNextItemID, unit);
			// IDs only grow and are never reused, so RemoveItem can find an exact stack by ID.
			mNextItemID++;
			mItems.Add(newInvItem);
			HandleAddedToInventory(unit);
		}
		else
		{
			//Check if this item exists in the inventory with some stack size left over
			FInventoryItem invItem = null;
			bool addedNewItem = false;
			bool createNewInventoryItem = true;
			foreach(FInventoryItem sitem in mItems)
			{
				//Simple string check, shouldn't need to do proper unit lookup
				if(sitem.ItemName == protoUnit.Name)
				{
					if(!sitem.IsFull())
					{
						invItem = sitem;
						createNewInventoryItem = false;
						break;
					}
				}
			}

			//Check if this item exists in the inventory.
			if(createNewInventoryItem)
			{
				//Add new item in inventory.
				invItem = new FInventoryItem(this, mNextItemID, protoUnit);
				mNextItemID++;
				mItems.Add(invItem);
				addedNewItem = true;
			}

			// Check if the item we're adding is money.
			if (protoUnit.IsTag(FSimTagManager.MoneyUnitTagID))
			{
				// Money is clamped to MaxMoney; e.g. with cap 999, holding 990 and adding 20
				// stores 9. A zero or negative remainder still returns true, and a stack created for
				// this call is removed again.
				int quantityInInventory = GetQuantity("Money");
				int quantityToAdd = quantity;
				if (quantityInInventory + quantityToAdd > FMeta.GameVariables.MaxMoney)
				{
					quantityToAdd = FMeta.GameVariables.MaxMoney - quantityInInventory;
					quantity = quantityToAdd;
				}
				if (quantity <= 0)
				{
					if (addedNewItem)
					{
						mItems.Remove(invItem);
					}
					return true;
				}
			}
			// If the stack is already at its cap the add fails, and a stack created for this call
			// is removed again so no empty entry is left.
			if(invItem.AddQuantity(quantity) == false)
			{
				//Added new item, but couldn't add as many as requested, so remove from inventory.
				if(addedNewItem)
				{
					mItems.Remove(invItem);
				}
				return false;
			}
		}
		// Receives the clamped quantity, so listeners see what was actually stored.
		HandleInventoryChanged(protoUnit, quantity, fromLoad);
		return true;
	}

	//! Check whether an item type can be removed from the player's inventory
	public bool CanRemoveItem(FUnit unit, FProtoUnit protoUnit, int quantity)
	{
		if(protoUnit == null)
		{
			return false;
		}
		if(protoUnit.InstancedInventory)
		{
			//Does this item already exist in our inventory?
			if(unit == null)
			{
				return false;
			}
		}

		if(protoUnit.InstancedInventory)
		{
			//Unit must exist in the inventory.
			if(!HasUnit(unit))
			{
				return false;
			}
		}
		else
		{
			//Non-instanced unit still exists in the inventory in some form.
			if(GetQuantity(protoUnit) <= 0 || GetQuantity(protoUnit) < quantity)
			{
				return false;
			}
		}
		return true;
	}

	//! Reset buffs applied to player based on inventory - buffs that are active for items only if they are in the inventory.
	public void ResyncInventoryBuffs()
	{
		foreach(FInventoryItem item in mItems)
		{
			item.ResyncInventoryBuffs();
		}
	}

	public void OnWorldDestroy()
	{
		foreach(FInventoryItem item in mItems)
		{
			item.OnWorldDestroy();
		}
	}

	/*! Lookup the index of the inventory item that have the given unique id.
	* Returns -1 if not found.
	*/
	public int GetItemIndexByID(int itemID)
	{
		for(int itemIndex = 0; itemIndex < mItems.Count; ++itemIndex)
		{
			if(mItems[itemIndex].ID == itemID)
			{
				return itemIndex;
			}
		}
		return -1;
	}

	/*! Lookup the item index in the inventory for the given item type using the unit instance name.
	* @note The name given is typically the instance name for the item's unit instance. Example: Vase 1
	* Returns -1 if not found.
	*/
	public int GetItemIndex(string name)
	{
		for(int itemIndex = 0; itemIndex < mItems.Count; ++itemIndex)
		{
			if(mItems[itemIndex].ItemName == name)
			{
				return itemIndex;
			}
		}
		return -1;
	}

	/*! Lookup an inventory item by name. This will return the first item it finds that matches.
	 */

	public FInventoryItem GetItem(string name)
	{
		for(int itemIndex = 0; itemIndex < mItems.Count; ++itemIndex)
		{
			if(mItems[itemIndex].ItemName == name)
			{
				return mItems[itemIndex];
			}
		}
		return null;
	}

	public bool RemoveItem(FUnit unit, FProtoUnit protoUnit, int quantity, int itemID = -1)
	{
		if(!CanRemoveItem(unit, protoUnit, quantity))
		{
			return false;
		}

		if(ShouldUseSharedInventory(protoUnit))
		{
			return mSharedInventory.RemoveItem(unit, protoUnit, quantity, itemID);
		}

		//Remove from inventory storage.
		if(protoUnit.InstancedInventory)
		{
			// A non-negative itemID selects a specific stack; otherwise the first stack matching
			// by name is used.
			int itemIndex = -1;
			if(itemID >= 0)
			{
				itemIndex = GetItemIndexByID(itemID);
			}
			else
			{
				itemIndex = GetItemIndex(unit.InventoryName);
			}
			if(itemIndex < 0)
			{
				return false;
			}
			mItems[itemIndex].RemovedFromInventory();
			mItems.RemoveAt(itemIndex);
			unit.HandleRemovedFromInventory();
		}
		else
		{
			int itemIndex = -1;
			if(itemID >= 0)
			{
				itemIndex = GetItemIndexByID(itemID);
			}
			else
			{
				itemIndex = GetItemIndex(protoUnit.Name);
			}
			if(itemIndex < 0)
			{
				return false;
			}
			int remaining = quantity;
			do
			{
				int removeCount = Math.Min(remaining, mItems[itemIndex].Quantity);
				if(!mItems[itemIndex].RemoveQuantity(removeCount))
				{
					return false;
					//@Shouldn't happen since we checked existance in CanRemoveItem() above.
				}
				remaining -= removeCount;
				// Empty stacks are dropped so that name lookups find only stacks that still hold
				// items.
				if(mItems[itemIndex].Quantity <= 0)
				{
					//Remove stack now that we used all the items.
					mItems.RemoveAt(itemIndex);
				}
				itemIndex = GetItemIndex(protoUnit.Name);
			} while(remaining > 0 && itemIndex >= 0);
			quantity -= remaining;
		}
		// Reported as a negative amount of what was actually removed.
		HandleInventoryChanged(protoUnit, -quantity, false);
		return true;
	}

	public void RemoveAll()
	{
		// use remove queue to get around being called during inventory iteration
		foreach (var item in mItems)
		{
			// Units are queued rather than destroyed at once, because this may run while the
			// inventory is being iterated.
			if (item.UnitInstance != null && mWorld != null)
			{
				mWorld.QueueUnitForRemoval(item.UnitInstance);
			}
		}
		mItems.Clear();
	}

	protected virtual void HandleAddedToInventory(FUnit unit)
	{
	}

	protected virtual void HandleInventoryChanged(FProtoUnit item, int amount, bool fromLoad)
	{
		if (FApp.PlayerMeta != null)
		{
			FApp.PlayerMeta.HandleInventoryChanged (this, item, amount, fromLoad);
		}
		if (mWorld != null)
		{
			mWorld.HandleInventoryChanged (null, item, amount);
		}
	}

	//! Retrieve all of the currently active trinkets stored in a list. Returns the list of all currently active trinkets in the inventory.
	// This returns a list of trinket item names.
	public List<string> GetActiveTrinkets()
	{
		List<string> activeTrinkets = new List<string>();
		for(int itemIndex = 0; itemIndex < mItems.Count; ++itemIndex)
		{
			// Each active copy is added once, so a name can appear several times.
			for(int activeIndex = 0; activeIndex < mItems[itemIndex].ActiveQuantity; ++activeIndex)
			{
				activeTrinkets.Add(mItems[itemIndex].ItemName);
			}
		}
		return activeTrinkets;
	}

	#region Savegame

	public virtual void SaveInternal(FSavegameWriter writer)
	{
		FSaveRef.WriteRef(writer, mWorld);
		writer.Write(mNextItemID);
		FSaveRef.WriteRefList(writer, mItems);
	}

	public virtual void LoadInternal(FSavegameReader reader)
	{
		int version = reader.GetVersion(typeof(FInventory));
		mWorld = FSaveRef.ReadRef<FWorld>(reader);
		// Saves older than version 1 have no stored counter and restart it at 0.
		if (version >= 1)
		{
			mNextItemID = reader.ReadInt();
		}
		else
		{
			mNextItemID = 0;
		}
		mItems = FSaveRef.ReadRefList<FInventoryItem>(reader);
	}

	#endregion //Savegame
}
