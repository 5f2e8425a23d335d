/*
 * Selects units from the world by tag rules parsed from XML. LoadXml turns each Unit child element
 * into a selector and drops those without a Tags attribute. SelectUnits passes the parsed tags, a
 * searching unit and an optional target to the world's query, which writes into the caller's list
 * of sim IDs. The same tags are saved and loaded through the binary reader and writer.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FUnitSelector : ISaveRef, IBinReadWrite
{
    public FTargetTags TargetTags { get; protected set; }

    public static List<FUnitSelector> LoadXml (XmlElement root, int unitsRequired, object parent)
    {
        List<FUnitSelector> list = new List<FUnitSelector>(); 
        foreach (XmlNode node in root.ChildNodes)
        {
            // Comment, text and whitespace nodes are skipped, and elements with other names are
            // ignored.
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement element = node as XmlElement;
            if (element.Name == "Unit")
            {
                FUnitSelector selector = new FUnitSelector();
                if (selector.Parse(element, parent))
                {
                    list.Add(selector);
                }
            }
        }

        return list;
    }

    public FUnitSelector DeepCopy()
    {
        FUnitSelector copy = new FUnitSelector();
        // Only the tags are copied. TargetTags must already be set, as it is after a successful
        // Parse or BinRead.
        copy.TargetTags = TargetTags.DeepCopy();
        return copy;
    }

    protected bool Parse (XmlElement element, object parent)
    {
        string tags = element.GetAttrib("Tags", "");
        if (String.IsNullOrEmpty(tags))
        {
            return false;
        }
        TargetTags = new FTargetTags();
        TargetTags.ParseTags(tags);
        return true;
    }

    public void SelectUnits (FContext context, List<FSimID> resultSimIDs)
    {
        if (context == null)
        {
            return;
        }

        FWorld world = context.World;
        if (world == null)
        {
            return;
        }

        // Resets the tags' current index before every query so that state from an earlier call
        // does not carry over.
        TargetTags.ResetCurrentTagIndex();

        FUnit searcher = context.Source;
        FPlayer searchingPlayer = null;
        FSimID searcherSimID = FSimID.Invalid;
        List<FSimID> searcherSimIDs = null;
        // The target, if there is one, is passed as a one-item pooled list; otherwise null is
        // passed.
        if (context.Target != null)
        {
            searcherSimIDs = FListPool<FSimID>.Get();
            searcherSimIDs.Add(context.Target.SimID);
        }

        // With no source unit, the first control unit acts as searcher. With neither, the query
        // gets an invalid sim ID and a null player.
        if (searcher == null && world.ControlUnits.Count > 0)
        {
            searcher = world.ControlUnits[0];
        }

        if (searcher != null)
        {
            searchingPlayer = searcher.Player;
            searcherSimID = searcher.SimID;
        }

        context.World.GetLogicalSimIDs(context, FRandom.Generic, searcherSimID, searchingPlayer, context.Source, searcherSimIDs, TargetTags, resultSimIDs);

        // Released only when it was taken from the pool above.
        if (searcherSimIDs != null)
        {
            FListPool<FSimID>.Release(searcherSimIDs);
        }
    }

    public override string ToString()
    {
        // Prints null when no tags have been parsed.
        if (TargetTags != null)
        {
            return String.Format("Tags={0}", TargetTags.ToString());
        }
        return "null";
    }

    public bool BinRead(FBinReader reader)
    {
        TargetTags = reader.ReadBinaryObject<FTargetTags>(false);
        return true;
    }

    public void BinWrite(FBinWriter writer)
    {
        writer.Write(TargetTags);
    }

    public void SaveInternal (FSavegameWriter writer)
    {
        BinWrite(writer.BinWriter);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        BinRead(reader.BinReader);
    }
}
