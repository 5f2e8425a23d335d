/*
 * Loads gib loot tables from XML and evaluates them for a player into a list of gib prefabs. The
 * manager reads a file's root element, builds one FGibLootTable for each child element, and stores
 * each table under its Name attribute. A table's root is an AND node that appends its results to
 * the list it is given. The manager also serves as the factory that the generic loot nodes call:
 * Prefab elements become result nodes, GetResultForXmlElement resolves an element to the asset its
 * Name attribute names, and requirements are passed on to FVisPlayerRequirement.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;



public abstract class FGibLootNode : FLootNode<FPlayer, GameObject>
{
    private FGibLootNode(FGibLootTableManager manager) : base(manager)
    {
    }
}


public class FGibLootTable
{
    public string Name;

    /// <summary>
    /// The root node is bound to whatever FApp.GibLootTableManager holds when the table is
    /// constructed, so the manager must be registered there first.
    /// </summary>
    public FLootNode<FPlayer, GameObject> Root = new FLootNodeAnd<FPlayer, GameObject>(FApp.GibLootTableManager);


    public void Evaluate(FPlayer visWorld, List<GameObject> resultItems, FRandom random)
    {
        Root.Evaluate(visWorld, resultItems, random);
    }

    public bool LoadXml(XmlElement xmlRoot)
    {
        Name = xmlRoot.GetAttribute("Name");
        return Root.LoadXml(xmlRoot);
    }
}

public class FGibLootTableManager : ILootTableManager<FPlayer, GameObject>, IRequirementManager<FPlayer>
{
    protected Dictionary<string, FGibLootTable> mLootTables = new Dictionary<string, FGibLootTable>();

    public Dictionary<string, FGibLootTable> LootTables { get { return mLootTables; } }


    public bool AddLootTables(string filename)
    {
        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null)
        {
            return false;
        }

        // Returns false only when the asset fails to load; tables that fail to parse do not change
        // this result.
        LoadXml(root);
        return true;
    }

    public bool LoadXml(XmlElement root)
    {
        bool success = true;

        foreach (XmlNode xmlNode in root.ChildNodes)
        {
            // Comments, text and whitespace nodes are skipped, so only elements become tables.
            if (xmlNode.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            var table = new FGibLootTable();
            if (table.LoadXml(xmlNode as XmlElement))
            {
                // When names repeat, the first table loaded is kept and later ones are dropped
                // without counting as failures.
                if (!mLootTables.ContainsKey(table.Name))
                {
                    mLootTables.Add(table.Name, table);
                }
            }
            else
            {
                success = false;
            }
        }

        return success;
    }
    
    public FGibLootTable GetLootTable(string name)
    {
        FGibLootTable table = null;
        // Unknown names give null, which callers such as FGibInfo take as having no loot table.
        if (mLootTables.TryGetValue(name, out table))
        {
            return table;
        }

        return null;
    }

    public void Clear()
    {
        mLootTables.Clear();
    }

    public FLootNode<FPlayer, GameObject> GetRootNode(string name)
    {
        FGibLootTable lootTable = GetLootTable(name);
        if (lootTable == null)
        {
            return null;
        }

        return lootTable.Root;
    }

    public FLootNode<FPlayer, GameObject> AllocateNodeForXmlElement(XmlElement xmlNode)
    {
        // Only Prefab elements are handled here; all other element names fall through to the
        // generic allocator.
        if (xmlNode.Name == "Prefab")
        {
            return new FLootNodeResult<FPlayer, GameObject>(this);
        }

        return FLootNode<FPlayer, GameObject>.AllocateNodeForXmlElement(xmlNode, this);
    }

    public GameObject GetResultForXmlElement(XmlElement xmlNode)
    {
        return FAssetBundleManager.Get<GameObject>(xmlNode.GetAttrib("Name"));
    }

    public FRequirement<FPlayer> AllocateRequirementForXmlElement(XmlElement element)
    {
        return FVisPlayerRequirement.AllocateRequirementForXmlElement(element);
    }
}
