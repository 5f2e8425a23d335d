using System;
using System.Collections.Generic;
using UnityEngine;


//! Item instance that exists in the Inventory. Has a quantity that represents a stack of the item (Example: where the stack size is 5 and you ahve 3 in your inventory)
[SaveVersion(1)]
public class FInventoryItem : ISaveRef
{
	public int ID { get; protected set; } = -1;
	protected FProtoUnit mProtoUnit;
	public FProtoUnit ProtoUnit
	{
		get { return mProtoUnit; }
	}
	protected int mQuantity = 0;
	/// <summary>
	/// The setter runs OnNewQuantity only when the value actually changes.
	/// </summary>
	public int Quantity
	{
		get { return mQuantity; }
		set
		{
			if (value != mQuantity)
			{
				mQuantity = value;
				OnNewQuantity();
			}
		}
	}
	public int ActiveQuantity { get; protected set; } = 0;

	public FUnit UnitInstance { get { return mUnitInstance; } }

	protected FUnit mUnitInstance;
	public FInventory Inventory { get; protected set; }

	//! Maximum number in a stack of this item
	public int MaxQuantity
	{
		// Instanced items always stack to 1; -1 means no limit, and also results from a missing
		// proto unit.
		get
		{
			if (mProtoUnit == null)
			{
				return -1;
			}
			if (mProtoUnit.InstancedInventory)
			{
				return 1;
			}
			if (mProtoUnit.MaxStackSize >= 0)
			{
				return mProtoUnit.MaxStackSize;
			}
			return -1;
		}
	}

	public string ItemName
	{
		get
		{
			if (mProtoUnit == null)
			{
				return "null";
			}
			// Instanced items are named after their unit, so two instances of the same type do not
			// match each other in name lookups.
			if (mProtoUnit.InstancedInventory)
			{
				if (mUnitInstance != null)
				{
					return mUnitInstance.LogName;
				}
				else
				{
					return "NULL" + ":" + mProtoUnit.Name;
				}
			}
			return mProtoUnit.Name;
		}
	}

	// In-inventory buff instances associated with one or more unit in this inventory instance.
	protected List<FBuffInstance> mInInventoryBuffInstances = new List<FBuffInstance>();

	public FInventoryItem()
	{
	}

	public FInventoryItem(FInventory inventory, int newID)
	{
		Inventory = inventory;
		ID = newID;
	}

	public FInventoryItem(FInventory inventory, int newID, FProtoUnit protoUnit) : this(inventory, newID)
	{
		mProtoUnit = protoUnit;
	}

	public FInventoryItem(FInventory inventory, int newID, FUnit unitInstance) : this(inventory, newID)
	{
		if(unitInstance == null)
		{
			return;
		}
		mProtoUnit = unitInstance.ProtoUnit;
		Quantity = 1;
		mUnitInstance = unitInstance;
	}


	public override string ToString()
	{
		return string.Format("InventoryItem:{0}:{1}", ItemName, Quantity);
	}

	public bool IsFull()
	{
		int maxStackSize = MaxQuantity;
		if(maxStackSize >= 0 && Quantity >= maxStackSize)
		{
			return true;
		}
		return false;
	}

	//! Add more of this item type to the inventory, returns true on success.
	public bool AddQuantity(int amount)
	{
		if(amount < 0)
		{
			return false;
		}
		// Clamped to the cap; false when nothing could be added, for example because the stack is
		// already full.
		int newQuantity = Quantity + amount;
		int maxStackSize = MaxQuantity;
		if(maxStackSize >= 0 && newQuantity > maxStackSize)
		{
			newQuantity = MaxQuantity;
		}
		if(newQuantity == Quantity)
		{
			return false; //Didn't actually add anything for some reason - used for when inventory is full.
		}
		else
		{
			Quantity = newQuantity;
		}
		return true;
	}

	//! Remove some items - goes to 0 if you remove more than you have. Returns true as long as it was able to remove something.
	public bool RemoveQuantity(int amount)
	{
		if(amount < 0)
		{
			return false;
		}
		// Removing more than is held clamps to 0 and still counts as success if anything was
		// removed.
		int newQuantity = Quantity - amount;
		if(newQuantity < 0)
		{
			newQuantity = 0;
		}
		if(newQuantity == Quantity)
		{
			return false; //Didn't actually remove anything for some reason.
		}
		else
		{
			Quantity = newQuantity;
		}

		//Check if we crossed over an active item threshold and update active trinkets.
		if(Quantity < ActiveQuantity)
		{
			ActiveQuantity = Quantity;
			SyncInInventoryBuffs();
		}
		return true;
	}

	#region Savegame

	public void SaveInternal(FSavegameWriter writer)
	{
		writer.Write(ID);
		// Throws when the proto unit is null; only its name is stored, and it is looked up again
		// on load.
		writer.WriteNullableString(mProtoUnit.Name);
		FSaveRef.WriteRef(writer, mUnitInstance);
	}


	public void LoadInternal(FSavegameReader reader)
	{
		int version = reader.GetVersion(typeof(FInventoryItem));
		if (version >= 1)
		{
			ID = reader.ReadInt();
		}
		else
		{
			ID = -1;
		}

		string protoUnitName = reader.ReadNullableString();
		mProtoUnit = FProtoUnitManager.GetProtoUnit(protoUnitName);
		mUnitInstance = FSaveRef.ReadRef<FUnit>(reader);
	}

	#endregion //Savegame

	//! An inventory item was removed from our inventory storage, update buffs and limits.
	public void RemovedFromInventory()
	{
		RemoveInInventoryBuffs();
	}

	//! Make any necessary updates for a new quantity.
	protected void OnNewQuantity()
	{
	}

	//! Update equipped buffs based on having active items in the inventory rules, some have buffs only while they are in the inventory.
	protected void SyncInInventoryBuffs()
	{
		// Adds or removes buffs one at a time until there is one buff per active item.
		int currentQuantity = mInInventoryBuffInstances.Count;
		int desiredQuantity = ActiveQuantity;
		if(desiredQuantity < currentQuantity)
		{
			int numberItemsToRemove = currentQuantity - desiredQuantity;
			for(int removeIndex = 0; removeIndex < numberItemsToRemove; ++removeIndex)
			{
				RemoveInInventoryBuff();
			}
		}
		else if(desiredQuantity > currentQuantity)
		{
			int numberItemsToRemove = desiredQuantity - currentQuantity;
			for(int removeIndex = 0; removeIndex < numberItemsToRemove; ++removeIndex)
			{
				AddInInventoryBuff();
			}
		}
	}

	protected void AddInInventoryBuff()
	{
		// Nothing is applied without a world or buff; the count may then stay below
		// ActiveQuantity.
		if(FApp.World == null || ProtoUnit == null || ProtoUnit.InInventoryBuff == null)
		{
			return;
		}
		FSimID ownerID = Inventory.Owner;
		FBuffInstance binst = ProtoUnit.InInventoryBuff.CreateAndApply(ownerID);
		if(binst != null)
		{
			mInInventoryBuffInstances.Add(binst);
		}

	}

	protected void RemoveInInventoryBuff()
	{
		if(mInInventoryBuffInstances.Count <= 0)
		{
			return;
		}
		// Removes the most recently added buff first.
		mInInventoryBuffInstances[mInInventoryBuffInstances.Count - 1].Unapply();
		mInInventoryBuffInstances.RemoveAt(mInInventoryBuffInstances.Count - 1);
	}

	//! Make sure our in inventory bufss are removed from the player.
	public void RemoveInInventoryBuffs()
	{
		for(int removeIndex = 0; removeIndex < mInInventoryBuffInstances.Count; ++removeIndex)
		{
			mInInventoryBuffInstances[removeIndex].Unapply();
		}
		mInInventoryBuffInstances.Clear();
	}

	//! Update our equipped active trinkets based on current data.
	public void ResyncInventoryBuffs()
	{
		//Update equipped active trinkets now that we have successfully equipped an item, sync it with the meta item about how many to equip.
		if(mProtoUnit == null || mProtoUnit.InInventoryBuff == null)
		{
			return;
		}
		// Clears every buff before rebuilding, so a repeated resync never leaves duplicates.
		RemoveInInventoryBuffs();
		if(FApp.PlayerMeta != null)
		{
			//Have to get meta item as it may not be the same in savegame.
			ActiveQuantity = FApp.PlayerMeta.GetActiveTrinketCount(mProtoUnit.Name);
		}
		SyncInInventoryBuffs();
	}

	public void OnWorldDestroy()
	{
		RemoveInInventoryBuffs();
	}
}
