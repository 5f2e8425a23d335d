/*
 * Keeps a registry of named loot tables parsed from XML, and serves as the callback that builds
 * loot nodes and requirements while those tables parse. AddLootTables loads an asset and hands its
 * root to LoadXml, which turns each child element into an FVisLootTable keyed by its name.
 * GetRootNode looks a table up by name and returns its root node, or null. Registered tables stay
 * until Clear empties the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FVisLootTableManager : ILootTableManager<FContext, string>, IRequirementManager<FContext> {
    public Dictionary<string, FVisLootTable> LootTables { get { return mLootTables; } }

    protected Dictionary<string, FVisLootTable> mLootTables = new Dictionary<string, FVisLootTable>();

    public FVisLootTableManager() {
    }
    /// <summary>
    /// Add the loot tables from the filename to the pool of available loot tables.
    /// </summary>
    /// <param name="filename">Filename.</param>
    public bool AddLootTables(string filename) {
		// A null root means the asset could not be loaded; once it loads the method returns true,
		// even when LoadXml reports failed tables.
		XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null) {
            return false;
        }

        LoadXml(root);

        return true;
    }

    public bool LoadXml(XmlElement root) {
        bool ret = true;

        foreach (XmlNode subNode in root.ChildNodes) {
            if (subNode.NodeType == XmlNodeType.Element) {
                FVisLootTable visLootTable = new FVisLootTable();
                if (visLootTable.LoadXml(subNode as XmlElement)) {
                    // The first table loaded under a name wins; a later table with the same name
                    // is dropped silently and is not counted as a failure.
                    if(mLootTables.ContainsKey(visLootTable.Name) == false) {
                        mLootTables.Add(visLootTable.Name, visLootTable);
                    }
                } else {
                    // A table that fails to parse makes the result false, but the sibling tables
                    // after it still load.
                    ret = false;
                }
            }
        }
        return ret;
    }
    
    /// <summary>
    /// Gets the loot table by name.
    /// </summary>
    /// <returns>The loot table, or null if couldn't be found.</returns>
    /// <param name="name">Name.</param>
    public FVisLootTable GetLootTable(string name) {
        FVisLootTable ret = null;
        if(mLootTables.TryGetValue(name, out ret) == true) {
            return ret;
        }
        return null;
    }

    public void Clear() {
        mLootTables.Clear();
    }

    public FLootNode<FContext, string> GetRootNode(string name) {
        FVisLootTable lootTable = GetLootTable(name);
        if(lootTable == null) {
            return null;
        }

        return lootTable.Root;
    }
    public FLootNode<FContext, string> AllocateNodeForXmlElement(XmlElement xmlNode) {
        // setup result node hack
        if(xmlNode.Name == "String") {
            // Every other element goes to the generic FLootNode factory, with this manager passed
            // as its callback.
            return new FLootNodeResult<FContext, string>(this);
        }

        return FLootNode<FContext, string>.AllocateNodeForXmlElement(xmlNode, this);
    }
    
    public string GetResultForXmlElement(XmlElement xmlNode) {
        return xmlNode.GetAttrib("Name");
    }

    public FRequirement<FContext> AllocateRequirementForXmlElement(XmlElement element) {
        // Init runs before LoadXml; null is returned when CreateFromXml yields nothing or when the
        // requirement's XML fails to load.
        FRequirement<FContext> requirement = FRequirement<FContext>.CreateFromXml(element);
        if (requirement != null) {
            requirement.Init();
            if (requirement.LoadXml(element)) {
                return requirement;
            }
        }

        return null;
    }
}
