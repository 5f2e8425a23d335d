using System.Collections.Generic;
using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// FPaintingLayer indicate a PaintingLayer that can be relied upon to work on computer just like a device
/// </summary>
public static class FPaintingLayerManager
{
    #region MEMBERS

    /// <summary>
    /// Map: paintLayerName->FPaintingLayer
    /// </summary>
    public static Dictionary<string, FPaintingLayer> PaintingLayersByName { get; private set; } = new Dictionary<string, FPaintingLayer>();

    /// <summary>
    /// Map: order->FPaintingLayer
    /// </summary>
    public static Dictionary<int, FPaintingLayer> PaintingLayersByOrder { get; private set; } = new Dictionary<int, FPaintingLayer>();

    /// <summary>
    /// Map: DBID->FPaintingLayer
    /// </summary>
    public static Dictionary<int, FPaintingLayer> PaintingLayersByDBID { get; private set; } = new Dictionary<int, FPaintingLayer>();

    /// <summary>
    /// Map: Alias->FPaintingLayer
    /// </summary>
    public static Dictionary<string, FPaintingLayer> Aliases { get; private set; } = new Dictionary<string, FPaintingLayer>();

    /// <summary>
    /// All FPaintingLayers sorted by increasing order
    /// </summary>
    public static List<FPaintingLayer> OrderedPaintingLayers { get; private set; } = new List<FPaintingLayer> { };

    /// <summary>
    /// Names of all non-dummy painting layers.
    /// </summary>
    public static List<string> PaintingLayers { get; private set; } = null;

    /// <summary>
    /// Array of non-dummy painting layer names with a "Auto" painting layer on the end.
    /// </summary>
    /// <value>The painting layers with auto.</value>
    public static string[] PaintingLayersWithAuto { get; private set; } = null;

    /// <summary>
    /// The default (starting) painting layer.
    /// </summary>
    public static FPaintingLayer Default { get; private set; } = null;

    public static FPaintingLayer Auto { get; private set; }
    public static int AutoIndex { get; private set; }

    private static FDataFileList mDataFiles = new FDataFileList("FPaintingLayerManager", LoadXml);

    #endregion
    #region RESOURCES
    /// <summary>
    /// Several files can be added in turn; each load adds to the same static maps, so the logged
    /// count is only the layers this file contributed.
    /// </summary>
    public static bool AddPaintingLayers(string filename)
    {
        int before = PaintingLayersByOrder.Count;
        mDataFiles.AddCanonicalFile(filename);
        FSim.LogFile($"FPaintingLayerManager::AddPaintingLayers: Complete, loaded {PaintingLayersByOrder.Count - before} PaintingLayers from '{filename}'.");

        return true;
    }

    /// <summary>
    /// Reads every element child of root as one layer; elements that fail to parse are logged and
    /// skipped, not fatal.
    /// </summary>
    public static bool LoadXml(XmlElement root)
    {
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                XmlElement element = node as XmlElement;
                FPaintingLayer pl = new FPaintingLayer();
                if (!pl.LoadXml(element))
                {
                    FCoreUtil.Error($"FPaintingLayerManager::LoadXml: Error, LoadXml failed on {pl}");
                    continue;
                }

                // check for duplicates
                FPaintingLayer existing;
                // These lookups discard their results, so duplicates are not rejected here; a
                // repeated Order, Name, DBID or alias makes the Add calls below throw.
                PaintingLayersByDBID.TryGetValue(pl.DBID, out existing);
                PaintingLayersByName.TryGetValue(pl.Name, out existing);
                PaintingLayersByOrder.TryGetValue(pl.Order, out existing);
                Aliases.TryGetValue(pl.Name, out existing);

                // Order, Name and DBID must each be unique across every loaded file, and aliases
                // must be unique among themselves.
                PaintingLayersByOrder.Add(pl.Order, pl);
                PaintingLayersByName.Add(pl.Name, pl);
                PaintingLayersByDBID.Add(pl.DBID, pl);
                foreach (string alias in pl.Aliases)
                {
                    Aliases.Add(alias, pl);
                }
            }
        }

        // Rebuilt from scratch on each LoadXml call so layers from earlier files are listed once.
        OrderedPaintingLayers.Clear();
        foreach (int order in FDictionaryExtensions.GetSortedKeys(PaintingLayersByOrder))
        {
            OrderedPaintingLayers.Add(PaintingLayersByOrder[order]);
        }

        // the auto one must be after all the other ones in the order
        Auto = FPaintingLayer.CreateAuto();
        // Auto sits one slot past the last real layer; with 5 layers AutoIndex is 5 and
        // PaintingLayersWithAuto has 6 entries.
        AutoIndex = OrderedPaintingLayers.Count; // ugly..assumes we don't modify OrderedPaintingLayers after this point
        PaintingLayersWithAuto = new string[AutoIndex + 1];
        PaintingLayers = new List<string>();
        for (int plIdx = 0; plIdx < AutoIndex; plIdx++)
        {
            PaintingLayersWithAuto[plIdx] = OrderedPaintingLayers[plIdx].Name;
            PaintingLayers.Add(OrderedPaintingLayers[plIdx].Name);
        }
        PaintingLayersWithAuto[AutoIndex] = Auto.Name;

        // Check for Default only at the very end after any aliasing or auto generation
        string defaultName = root.GetAttrib("Default", "");
        if(PaintingLayersByName.TryGetValue(defaultName, out FPaintingLayer defPL))
        {
            Default = defPL;
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// True only for the slot just past the real layers; after Clear AutoIndex is -1, so no index
    /// matches.
    /// </summary>
    public static bool IsAuto(int index)
    {
        return index == AutoIndex;
    }

    public static bool LayerExists(string name, bool includeAliases)
    {
        bool exists = PaintingLayersByName.ContainsKey(name);
        if (!exists && includeAliases)
        {
            exists = Aliases.ContainsKey(name);
        }

        return exists;
    }


    /// <summary>
    /// Returns the name unchanged when it is already canonical, the aliased layer's name for an
    /// alias, otherwise null.
    /// </summary>
    public static string GetCanonicalName(string paintLayerName)
    {
        if (PaintingLayersByName.ContainsKey(paintLayerName))
        {
            return paintLayerName;
        }

        if (Aliases.TryGetValue(paintLayerName, out FPaintingLayer pl))
        {
            return pl.Name;
        }

        return null;
    }

    public static FPaintingLayer GetPaintingLayer(string name)
    {
        // Null or empty names return null before the lookup, which would throw on a null key.
        if(String.IsNullOrEmpty(name))
            return null;

        FPaintingLayer pl;
        PaintingLayersByName.TryGetValue(name, out pl);
        if (pl != null)
            return pl;

        pl = Aliases.Get(name);
        return pl;
    }

    public static FPaintingLayer GetPaintingLayerByDBID(int dbid)
    {
        FPaintingLayer paintLayer;
        PaintingLayersByDBID.TryGetValue(dbid, out paintLayer);
        return paintLayer;
    }

    /// <summary>
    /// Index is a position in OrderedPaintingLayers, not an Order value; an out-of-range index,
    /// including AutoIndex, throws.
    /// </summary>
    public static FPaintingLayer GetPaintingLayerByIndex(int index)
    {
        return OrderedPaintingLayers[index];
    }

    public static FPaintingLayer GetPaintingLayerByOrder(int order)
    {
        FPaintingLayer paintLayer;
        PaintingLayersByOrder.TryGetValue(order, out paintLayer);
        return paintLayer;
    }

    /// <summary>
    /// Restores the unloaded state; PaintingLayers and PaintingLayersWithAuto are null until the
    /// next LoadXml.
    /// </summary>
    public static void Clear()
    {
        PaintingLayersByDBID.Clear();
        PaintingLayersByName.Clear();
        PaintingLayersByOrder.Clear();
        OrderedPaintingLayers.Clear();
        Aliases.Clear();

        PaintingLayers = null;
        PaintingLayersWithAuto = null;
        Default = null;
        Auto = null;
        AutoIndex = -1;
    }

    public static FDataFileList GetDataFiles()
    {
        return mDataFiles;
    }

    #endregion
    #region UNITY_INTERACTION
    #endregion
}
