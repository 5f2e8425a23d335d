/*
 * Holds one world-map marker read from an XML element and decides whether it applies in a given
 * context. LoadXml requires WorldName, reads the optional attributes and builds one requirement
 * per Require child. CheckRequirements passes only when every requirement evaluates true, and an
 * empty list passes.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FWorldMapMarkerInfo
{
    public string WorldName { get; set; } = string.Empty;
    public string UnitName { get; set; } = string.Empty;
    public string Image { get; set; } = string.Empty;
    public Vector2 Offset { get; set; } = Vector2.zero;

    public List<FRequirement<FContext>> Requirements { get; protected set; } = new List<FRequirement<FContext>>();

    public FWorldMapMarkerInfo()
    {
    }

    public bool LoadXml(XmlElement root)
    {
        WorldName = root.GetAttrib("WorldName");
        // Failing here returns before Requirements is cleared, so the list from an earlier load
        // stays.
        if (string.IsNullOrEmpty(WorldName)) return false;

        UnitName = root.GetAttrib("UnitName");
        Image = root.GetAttrib("Image");
        Offset = root.GetAttrib("Offset", Vector2.zero);

        // Clearing first makes a reload replace the requirements instead of appending to them.
        Requirements.Clear();
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            var element = node as XmlElement;
            if (element == null)
            {
                continue;
            }

            // Elements other than Require are skipped. A Require that fails to build or load stops
            // the load with false, leaving the ones added so far in the list.
            if (node.Name == "Require")
            {
                var prerequisite = FRequirement<FContext>.CreateFromXml(element);
                if (prerequisite == null)
                {
                    return false;
                }

                // Init is called before LoadXml on every new requirement.
                prerequisite.Init();
                if (!prerequisite.LoadXml(element))
                {
                    return false;
                }

                Requirements.Add(prerequisite);
            }
        }

        return true;
    }

    public bool CheckRequirements(FContext context)
    {
        var count = Requirements.Count;
        if (count <= 0)
        {
            return true;
        }

        for (var i = 0; i < count; i++)
        {
            if (!Requirements[i].Evaluate(context))
            {
                return false;
            }
        }

        return true;
    }
}
