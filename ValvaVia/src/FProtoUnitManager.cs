/*
 * Keeps a static registry of prototype units, indexed both by position in a list and by name, and
 * filled from XML data files. AddProtoUnits registers a file with the FDataFileList, which is
 * built with LoadXml as its callback. LoadXml walks the child elements of the root and builds one
 * prototype per element, starting from a deep copy of a named parent when one is given. Each
 * prototype's ID is the list count at the time it is built, so IDs match list indices because
 * entries are only appended and Clear empties both indexes together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

public class FProtoUnitManager
{
    public static int NumberProtoUnits
    {
        get
        {
            return FProtoUnitManager.mProtoUnitsByID.Count;
        }
    }

    /// <summary>
    /// The logged number is how much the ID list grew across the AddCanonicalFile call; the method
    /// returns true in every case.
    /// </summary>
    public static bool AddProtoUnits(string filename)
    {
        int count = FProtoUnitManager.mProtoUnitsByID.Count;
        FProtoUnitManager.mDataFiles.AddCanonicalFile(filename);
        FSim.LogFile("FProtoUnitManager::AddProtoUnits: Complete, loaded " + (object)(FProtoUnitManager.mProtoUnitsByID.Count - count) + " ProtoUnits from '" + filename + "'.");
        return true;
    }

    public static bool LoadXml(XmlElement root)
    {
        foreach (XmlNode childNode in root.ChildNodes)
        {
            if (childNode.NodeType == XmlNodeType.Element)
            {
                XmlElement xmlElement = childNode as XmlElement;
                FProtoUnit newPu = null;
                // count is both the ID given to the new prototype and the index it will take in
                // mProtoUnitsByID. Example: with 5 prototypes loaded, the next one gets ID 5 and
                // goes to index 5; if that element is then skipped, the next element is also given
                // 5.
                int count = FProtoUnitManager.mProtoUnitsByID.Count;
                string parentName = xmlElement.GetAttrib("Parent", "");
                // The parent is looked up by name in the registry, so it must have been loaded
                // earlier, from this file or from a file loaded before; a missing parent logs an
                // error and skips this element.
                if (!string.IsNullOrEmpty(parentName))
                {
                    FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(parentName);
                    if (protoUnit == null)
                    {
                        FSim.Error("FProtoUnitManager::LoadXml: Error, '" + xmlElement.GetAttrib("Name") + "' specified non-existent parent '" + parentName + "'.");
                        continue;
                    }

                    // The child starts as a deep copy of the parent under the new ID, and its own
                    // XML is loaded on top of that copy; it also records the parent's BaseTagID
                    // and name.
                    newPu = protoUnit.DeepCopy(count);
                    newPu.ParentTagID = protoUnit.BaseTagID;
                    newPu.ParentName = parentName;
                }

                if (newPu == null)
                {
                    newPu = new FProtoUnit();
                    newPu.Init(count);
                }

                // A failed load skips the element before anything is added, so both indexes stay
                // as they were.
                if (!newPu.LoadXml(xmlElement))
                {
                    FSim.Error("FProtoUnitManager::LoadXml: Error, LoadXml failed on PUID=" + (object)count + ".");
                    continue;
                }

                // A duplicate Name is logged and the entry skipped, so the two indexes stay in step.
                if (FProtoUnitManager.mProtoUnitsByName.ContainsKey(newPu.Name))
                {
                    FSim.Error("FProtoUnitManager::LoadXml: Error, duplicate ProtoUnit name '" + newPu.Name + "'.");
                    continue;
                }

                FProtoUnitManager.mProtoUnitsByID.Add(newPu);
                FProtoUnitManager.mProtoUnitsByName.Add(newPu.Name, newPu);
            }
        }

        // Returns true even when elements were skipped; those problems are only reported through
        // FSim.Error.
        return true;
    }

    /// <summary>
    /// A null or empty name and an unknown name both give null.
    /// </summary>
    public static FProtoUnit GetProtoUnit(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        FProtoUnit value = null;
        if (!FProtoUnitManager.mProtoUnitsByName.TryGetValue(name, out value))
        {
            return null;
        }

        return value;
    }

    /// <summary>
    /// An ID outside 0 to Count - 1 gives null instead of throwing.
    /// </summary>
    public static FProtoUnit GetProtoUnit(int id)
    {
        if (id < 0 || id >= FProtoUnitManager.mProtoUnitsByID.Count)
        {
            return null;
        }

        return FProtoUnitManager.mProtoUnitsByID[id];
    }

    /// <summary>
    /// Tests every prototype in ID order and returns a new array, which is empty if none match.
    /// </summary>
    public static FProtoUnit[] GetProtoUnitsByQuery(Func<FProtoUnit, bool> query)
    {
        return (from protoUnit in FProtoUnitManager.mProtoUnitsByID
                    where query(protoUnit)
                    select protoUnit).ToArray();
    }

    public static FProtoUnit[] GetProtoUnitsByTag(int tagID, bool excludeBase)
    {
        // With excludeBase, prototypes for which IsBase is true are also left out.
        if (excludeBase)
        {
            return FProtoUnitManager.GetProtoUnitsByQuery((FProtoUnit protoUnit) => protoUnit.IsTag(tagID) && !protoUnit.IsBase());
        }

        return FProtoUnitManager.GetProtoUnitsByQuery((FProtoUnit protoUnit) => protoUnit.IsTag(tagID));
    }

    /// <summary>
    /// Empties both indexes together so that IDs again start at 0; the list of registered data
    /// files is not cleared.
    /// </summary>
    public static void Clear()
    {
        FProtoUnitManager.mProtoUnitsByName.Clear();
        FProtoUnitManager.mProtoUnitsByID.Clear();
    }

    public static FDataFileList GetDataFiles()
    {
        return FProtoUnitManager.mDataFiles;
    }

    protected static Dictionary<string, FProtoUnit> mProtoUnitsByName = new Dictionary<string, FProtoUnit>();

    protected static List<FProtoUnit> mProtoUnitsByID = new List<FProtoUnit>();

    /// <summary>
    /// The static initializer binds LoadXml as the callback that parses the root element of each
    /// data file.
    /// </summary>
    protected static FDataFileList mDataFiles = new FDataFileList("FProtoUnitManager", new Func<XmlElement, bool>(FProtoUnitManager.LoadXml));
}
