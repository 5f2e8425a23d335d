/*
 * Snapshots one unit for a save: proto name, hitpoints as a fraction of maximum, energy, inventory
 * and position. PopulateFrom reads a live unit, DeepCopy duplicates it along with each inventory
 * item, and SaveInternal and LoadInternal write and read the fields in one order. LoadInternal
 * converts older formats, turning absolute hitpoints from before version 3 into a fraction. It
 * also turns tile positions from before version 2 into a sim position. Units compare by proto name
 * so lists of them can be sorted.
 */
using UnityEngine;
using System.Collections.Generic;

[SaveVersion(3)]
public class FFateSaveGameUnit : FFateSaveGameSection, ISaveRef, System.IComparable<FFateSaveGameUnit>
{
    #region Properties

    public string ProtoUnitName { get; protected set; }
    public float HitpointPercentage { get; protected set; }
    public int Energy { get; protected set; }

    public List<FFateSaveGameInventoryItem> InventoryItems { get; protected set; }

    /// <summary>
    /// Filled only from a live unit or an old save; SaveInternal never writes it.
    /// </summary>
    protected FPoint2 TilePosition { get; set; }

    public Vector3 SimPosition { get; protected set; }
    #endregion

    #region Constructors

    public FFateSaveGameUnit()
    {
    }

    public FProtoUnit GetProtoUnit()
    {
        return FProtoUnitManager.GetProtoUnit(ProtoUnitName);
    }

    #endregion

    #region Operators and such

    /// <summary>
    /// Ordering uses string.CompareTo, which compares proto names with the current culture's rules.
    /// </summary>
    public int CompareTo(FFateSaveGameUnit other)
    {
        return this.ProtoUnitName.CompareTo(other.ProtoUnitName);
    }

    #endregion

    #region ISaveRef

    public void PopulateFrom(FUnit unit)
    {
        if (unit != null)
        {
            FProtoUnit protoUnit = unit.ProtoUnit;
            if (protoUnit != null)
            {
                this.ProtoUnitName = protoUnit.Name;
            }
            this.HitpointPercentage = unit.HitpointPercentage;
            this.Energy = unit.Energy;

            // Starting gear names are collected from the values of the proto's StartingGearNames
            // and passed to ListFrom along with the inventory. When the proto has no starting
            // gear, null is passed instead.
            List<string> startingItemNames = null;
            if (unit.ProtoUnit != null && unit.ProtoUnit.StartingGearNames != null && unit.ProtoUnit.StartingGearNames.Count > 0)
            {
                startingItemNames = new List<string>();
                foreach (string startingGear in unit.ProtoUnit.StartingGearNames.Values)
                {
                    startingItemNames.Add(startingGear);
                }
            }

            this.InventoryItems = FFateSaveGameInventoryItem.ListFrom(unit.Inventory, startingItemNames);
            this.TilePosition = unit.TilePosition;
            this.SimPosition = unit.SimPosition;
        }
        else
        {
            // A null unit clears name, hitpoints, energy and inventory, but leaves both positions
            // as they were.
            this.ProtoUnitName = null;
            this.HitpointPercentage = 0;
            this.Energy = 0;
            this.InventoryItems = null;
        }
    }

    public FFateSaveGameUnit DeepCopy()
    {
        FFateSaveGameUnit unit = new FFateSaveGameUnit();

        unit.ProtoUnitName = ProtoUnitName;
        unit.HitpointPercentage = HitpointPercentage;
        unit.Energy = Energy;

        unit.TilePosition = TilePosition;
        unit.SimPosition = SimPosition;

        // Each item is duplicated through its own DeepCopy, and a null inventory stays null in the
        // copy.
        if (InventoryItems != null)
        {
            unit.InventoryItems = new List<FFateSaveGameInventoryItem>();

            foreach (FFateSaveGameInventoryItem item in InventoryItems)
            {
                unit.InventoryItems.Add(item.DeepCopy());
            }
        }

        return unit;
    }

    /// <summary>
    /// The write order must match LoadInternal. Only SimPosition is written; TilePosition is not.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteNullableString(ProtoUnitName);
        writer.Write(HitpointPercentage);
        writer.Write(Energy);
        writer.WriteRefList(InventoryItems);      
        writer.Write(SimPosition);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        int version = reader.GetVersion(typeof(FFateSaveGameUnit));

        ProtoUnitName = reader.ReadNullableString();

        if (version >= 3)
        {
            HitpointPercentage = reader.ReadFloat();
        }
        else
        {
            // Before version 3 the stored value was absolute hitpoints. Dividing by the proto's
            // maximum gives the fraction, so 50 of 200 becomes 0.25. The lookup needs
            // ProtoUnitName, read just above. With no proto, or a maximum below Mathf.Epsilon, the
            // result falls back to 1.0.
            float hitpointPercentAsFloat = reader.ReadFloat();
            FProtoUnit unit = this.GetProtoUnit();
            if (unit == null || unit.MaximumHitpoints < Mathf.Epsilon)
            {
                HitpointPercentage = 1.0f;
            }
            else
            {
                HitpointPercentage = hitpointPercentAsFloat / unit.MaximumHitpoints;
            }
        }

        // Version 0 saves have no energy value, so Energy keeps its prior value.
        if (version >= 1)
        {
            Energy = reader.ReadInt();
        }

        InventoryItems = reader.ReadRefList<FFateSaveGameInventoryItem>();

        // Saves before version 2 stored a tile instead of a sim position. Its x and z become the
        // sim position at height 0, so tile (3, 7) gives (3, 0, 7).
        if (version < 2)
        {
            TilePosition = reader.ReadFPoint2();
            SimPosition = new Vector3(TilePosition.x, 0f, TilePosition.z);
        }

        if (version >= 2)
        {
            SimPosition = reader.ReadVector3();
        }
    }

    #endregion // ISaveRef

    #region Utilities

    public override void DebugDump(System.Text.StringBuilder builder, int indentLevel)
    {
        if (InventoryItems != null && InventoryItems.Count > 0)
        {
            foreach (FFateSaveGameInventoryItem item in InventoryItems)
            {
            }
        }
    }

    #endregion
}
