/*
 * Static registry of damage types loaded from XML data files, indexed by list position, ID and
 * name. LoadXml is the callback handed to the FDataFileList. It builds one FDamageType per child
 * element and registers the valid ones. It then resolves the default type and the fixed Normal,
 * Electric, Chem and Fire IDs by name. The other lookups convert between names and IDs, returning
 * null or -1 for negative, empty or unknown input.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class FDamageTypeManager
{
    /// <summary>
    /// Readonly data
    /// </summary>
    public static string DefaultDamageTypeName { get; protected set; } = null;
    /// <summary>
    /// Each ID stays -1 until LoadXml resolves it, and a name missing from the data leaves its ID
    /// at -1.
    /// </summary>
    public static int DefaultDamageTypeID { get; protected set; } = -1;
    public static int NormalDamageTypeID { get; protected set; } = -1;
    public static int ElectricDamageTypeID { get; protected set; } = -1;
    public static int ChemDamageTypeID { get; protected set; } = -1;
    public static int FireDamageTypeID { get; protected set; } = -1;

    /// <summary>
    /// Accessible properties
    /// </summary>
    public static List<FDamageType> DamageTypes { get; protected set; } = new List<FDamageType>();

    /// <summary>
    /// Private data
    /// </summary>
    private static Dictionary<int, FDamageType> mDamageTypesByID = new Dictionary<int, FDamageType>();
    private static Dictionary<string, FDamageType> mDamageTypesByName = new Dictionary<string, FDamageType>();

    // Data file support
    private static FDataFileList mDataFiles = new FDataFileList("FDamageTypeManager", LoadXml);

    public static bool AddDamageTypes(string filename)
    {
        // Counted before loading so the log reports how many types this file added.
        int origCount = DamageTypes.Count;

        // Get the contents
        mDataFiles.AddCanonicalFile(filename);

        FSim.LogFile(String.Format("FProtoUnitManager::AddProtoUnits: Complete, loaded {0} ProtoUnits from '{1}'.", DamageTypes.Count - origCount, filename));
        return true;
    }

    public static bool LoadXml(XmlElement root)
    {
        foreach (XmlNode node in root.ChildNodes)
        {
            XmlElement element = node as XmlElement;
            if (element == null)
            {
                continue;
            }

            // The ID is the list count at creation, and rejected types do not grow the list, so
            // each registered type's ID equals its index in DamageTypes; e.g. if the second
            // element has no Name, the third still gets ID 1.
            FDamageType damageType = new FDamageType(DamageTypes.Count);
            if (damageType.LoadXml(element))
            {
                AddDamageType(damageType);
            }
        }

        // Parse our "DefaultDamageType"
        DefaultDamageTypeName = root.GetAttrib("DefaultDamageType", "Normal");
        {
            FDamageType newDamageType = GetDamageTypeByName(DefaultDamageTypeName);
            if (newDamageType == null)
            {
                // An unknown default returns false before any of the fixed IDs or
                // DefaultDamageTypeID are updated.
                return false;
            }

            // Pick of define damage types we need to be flavor-specific about or three default types
            NormalDamageTypeID = FDamageTypeManager.GetDamageTypeIDFromName("Normal");
            ElectricDamageTypeID = FDamageTypeManager.GetDamageTypeIDFromName("Electric");
            ChemDamageTypeID = FDamageTypeManager.GetDamageTypeIDFromName("Chem");
            FireDamageTypeID = FDamageTypeManager.GetDamageTypeIDFromName("Fire");

            // Copy the new ID
            DefaultDamageTypeID = newDamageType.ID;
        }

        return true;
    }

    private static void AddDamageType(FDamageType newDamageType)
    {
        // Make sure the damage type is added
        if (newDamageType == null)
        {
            return;
        }

        // Make sure we have a name
        if (string.IsNullOrEmpty(newDamageType.Name))
        {
            return;
        }

        // Save the reference by a few different ways
        if (mDamageTypesByName.ContainsKey(newDamageType.Name))
        {
            return;
        }

        if (mDamageTypesByID.ContainsKey(newDamageType.ID))
        {
            return;
        }

        DamageTypes.Add(newDamageType);
        mDamageTypesByID.Add(newDamageType.ID, newDamageType);
        mDamageTypesByName.Add(newDamageType.Name, newDamageType);
    }

    public static void Clear()
    {
        DamageTypes.Clear();

        mDamageTypesByID.Clear();
        mDamageTypesByName.Clear();

        DefaultDamageTypeID = -1;
        DefaultDamageTypeName = null;
    }

    public static FDamageType GetDamageTypeByID(int id)
    {
        FDamageType damageType = null;
        // Negative IDs, including the -1 used for unresolved types, skip the lookup and give null.
        if (id >= 0)
        {
            damageType = mDamageTypesByID.Get(id);
        }

        return damageType;
    }

    public static FDamageType GetDamageTypeByName(string name)
    {
        FDamageType damageType = null;
        if (!string.IsNullOrEmpty(name))
        {
            damageType = mDamageTypesByName.Get(name);
        }

        return damageType;
    }

    public static int GetDamageTypeIDFromName(string name)
    {
        int id = -1;

        FDamageType damageType = GetDamageTypeByName(name);
        if (damageType != null)
        {
            id = damageType.ID;
        }

        return id;
    }

    public static string GetDamageTypeNameFromID(int id)
    {
        string name = null;

        FDamageType damageType = GetDamageTypeByID(id);
        if (damageType != null)
        {
            name = damageType.Name;
        }

        return name;
    }

    public static FDataFileList GetDataFiles()
    {
        return mDataFiles;
    }
}
