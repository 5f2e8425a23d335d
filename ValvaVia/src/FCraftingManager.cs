/*
 * Loads the list of craft definitions from XML and relays crafted notifications to static
 * listeners. LoadXml empties Crafts and passes each Craft element to LoadCraftXml, which appends
 * the craft only when its own parse succeeds. HandleCrafted fires the static OnCraftedAction
 * event, which is shared by every instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using System.Xml;

public class FCraftingManager
{
    protected string mFilename;
    public List<ValvaVia.FCraft> Crafts { get; protected set; } = new List<ValvaVia.FCraft>();

    protected static event Action<FProtoUnit> mOnCraftedAction;
    public static event Action<FProtoUnit> OnCraftedAction
    {
        add
        {
            // Removing the handler before adding it makes subscription idempotent: if the same
            // handler is added twice, it still runs once per HandleCrafted call.
            mOnCraftedAction -= value;
            mOnCraftedAction += value;
        }
        remove
        {
            mOnCraftedAction -= value;
        }
    }

    public FCraftingManager()
    {
    }

    public bool LoadXml(XmlElement root)
    {
        Crafts.Clear();

        bool result = true;
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                XmlElement element = (XmlElement)child;
                if (element.Name == "Craft")
                {
                    if (LoadCraftXml(element) == null)
                    {
                        result = false;
                        break;
                    }
                }        
            }
        }

        return result;
    }
    public ValvaVia.FCraft LoadCraftXml(XmlElement child)
    {
        ValvaVia.FCraft fCraft = new ValvaVia.FCraft();
        if (fCraft == null)
            return null;

        if(fCraft.LoadXml(child))
            Crafts.Add(fCraft);
        else
            FCoreUtil.Error("Error loading Craft name '" + fCraft.Name + "'.");

        return fCraft;
    }

    public static void HandleCrafted(FProtoUnit protoUnit)
    {
        // With no subscribers, the null-conditional makes this call a no-op.
        mOnCraftedAction?.Invoke(protoUnit);
    }

}
