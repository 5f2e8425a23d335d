/*
 * Loads fast-forward chapter data from the Chapter elements of an XML root into a list kept in
 * ascending ID order. LoadXml empties the list and parses each chapter through LoadFastForwardXml,
 * which appends only chapters whose own parse succeeds. It sorts the list once, at the end.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FFastForwardManager
{
    protected string mFilename;
    public List<ValvaVia.FProtoFastForwardData> FastForwardData { get; protected set; } = new List<ValvaVia.FProtoFastForwardData>();

    public FFastForwardManager()
    {
    }

    public bool LoadXml(XmlElement root)
    {
        FastForwardData.Clear();

        bool result = true;
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                XmlElement element = (XmlElement)child;
                if (element.Name == "Chapter")
                {
                    if (LoadFastForwardXml(element) == null)
                    {
                        result = false;
                        break;
                    }
                }
            }
        }
        if(result)
            FastForwardData.Sort(SortByInt);
        return result;
    }
    /// <summary>
    /// Orders by ID ascending; for example, IDs 3, 1, 2 end up as 1, 2, 3.
    /// </summary>
    public int SortByInt(ValvaVia.FProtoFastForwardData a, ValvaVia.FProtoFastForwardData b)
    {
        return a.ID.CompareTo(b.ID);
    }
    public ValvaVia.FProtoFastForwardData LoadFastForwardXml(XmlElement child)
    {
        ValvaVia.FProtoFastForwardData fastForwardData = new ValvaVia.FProtoFastForwardData();
        if (fastForwardData == null)
            return null;

        if (fastForwardData.LoadXml(child))
            FastForwardData.Add(fastForwardData);
        else
            FCoreUtil.Error("Error loading Fast Forward Chapter '" + fastForwardData.ID + "'.");

        return fastForwardData;
    }

}
