/*
 * Converts an inventory into a list of saveable records, each holding a proto unit name and a
 * quantity. Starting items and items without a named proto unit are left out. Each record copies,
 * sorts and serializes itself as a nullable name followed by the quantity.
 */
using System;
using System.Collections.Generic;
using System.Text;

[SaveVersion(0)]
public class FFateSaveGameInventoryItem : FFateSaveGameSection, ISaveRef, IComparable<FFateSaveGameInventoryItem>
{
    // Saving inventory (should only save keys and valuables, not starting inventory or abilities)
    public string ProtoUnitName { get; protected set; }
    public int Quantity { get; protected set; }

    public static List<FFateSaveGameInventoryItem> ListFrom(FInventory inventory, List<string> startingItems)
    {
        List<FFateSaveGameInventoryItem> result = new List<FFateSaveGameInventoryItem>();

        if (inventory != null)
        {
            foreach (FInventoryItem item in inventory.Items)
            {
                // Items whose proto name appears in startingItems are skipped, and a null list
                // skips nothing. For example, startingItems {"Sword"} with Sword x1 and Key x2
                // gives a single record, Key x2.
                if(item.ProtoUnit != null && startingItems != null && startingItems.Contains(item.ProtoUnit.Name))
                {
                    continue;
                }

                FFateSaveGameInventoryItem saveItem = new FFateSaveGameInventoryItem();
                // Items that PopulateFrom rejects are dropped instead of being added as empty
                // records.
                if (saveItem.PopulateFrom(item))
                {
                    result.Add(saveItem);
                }
            }
        }

        return result;
    }

    // Construction/Destruction

    public FFateSaveGameInventoryItem() { }

    // IComparable (for sorting in collections)
    public int CompareTo(FFateSaveGameInventoryItem other)
    {
        // Sorts records by proto unit name using string.CompareTo.
        return ProtoUnitName.CompareTo(other.ProtoUnitName);
    }

    // Collation/Population
    public bool PopulateFrom(FInventoryItem item)
    {
        if (item == null)
            return false;

        // Crash fix
        FProtoUnit protoUnit = item.ProtoUnit;
        // Rejecting null or empty names means every record built here has a usable name.
        if (protoUnit == null || string.IsNullOrEmpty(protoUnit.Name))
            return false;

        ProtoUnitName = protoUnit.Name;
        Quantity = item.Quantity;

        return true;
    }

    public FFateSaveGameInventoryItem DeepCopy()
    {
        FFateSaveGameInventoryItem result = new FFateSaveGameInventoryItem();

        result.ProtoUnitName = ProtoUnitName;
        result.Quantity = Quantity;

        return result;
    }

    // Loading and saving
    public void LoadInternal(FSavegameReader reader)
    {
        // Reads name then quantity, the same order SaveInternal writes them.
        ProtoUnitName = reader.ReadNullableString();
        Quantity = reader.ReadInt();
    }

    public void SaveInternal(FSavegameWriter writer)
    {
        // Both branches go through WriteNullableString, so a null name is written as a null string
        // and read back as null.
        if (ProtoUnitName != null)
        {
            writer.WriteNullableString(ProtoUnitName);
        }
        else
        {
            writer.WriteNullableString(null);
        }

        writer.Write(Quantity);
    }

    // Debugging
    public override void DebugDump(StringBuilder builder, int indentLevel)
    {
    }
}
