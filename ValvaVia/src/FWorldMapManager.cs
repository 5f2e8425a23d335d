using UnityEngine;
using System.Collections.Generic;

using System.Xml;

/// <summary>
/// Loads world map locations from Location elements into a list, and keeps the pending return point
/// for a random encounter. LoadXml empties the list and appends each location whose own parse
/// succeeds. SetRandomEncounter records the map and start parameters to use after the encounter and
/// sets InRandomEncounter; ClearRandomEncounter resets all three.
/// </summary>
public class FWorldMapManager
{
    protected string mFilename;
    public List<ValvaVia.FProtoWorldMapLocation> WorldMapLocations { get; protected set; } = new List<ValvaVia.FProtoWorldMapLocation>();

    public string AfterEncounterMapName { get; protected set; } = string.Empty;
    public FPlayerStartParams AfterEncounterStartParams { get; protected set; }

    public bool InRandomEncounter { get; protected set; }

    public FWorldMapManager()
    {
    }

    public bool LoadXml(XmlElement root)
    {
        WorldMapLocations.Clear();

        bool result = true;
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                XmlElement element = (XmlElement)child;
                if (element.Name == "Location")
                {
                    if (LoadWorldMapXml(element) == null)
                    {
                        result = false;
                        break;
                    }
                }
            }
        }

        return result;
    }
    public ValvaVia.FProtoWorldMapLocation LoadWorldMapXml(XmlElement child)
    {
        ValvaVia.FProtoWorldMapLocation worldMapLocation = new ValvaVia.FProtoWorldMapLocation();
        if (worldMapLocation == null)
            return null;

        if (worldMapLocation.LoadXml(child))
            WorldMapLocations.Add(worldMapLocation);
        else
            FCoreUtil.Error("Error loading Player Character name '" + worldMapLocation.Name + "'.");

        return worldMapLocation;
    }

    public void SetRandomEncounter(string nextMapName, FPlayerStartParams nextStartParams)
    {
        // An empty map name is ignored and leaves any earlier encounter state as it was.
        // nextStartParams is stored as given, null included.
        if (string.IsNullOrEmpty(nextMapName))
            return;

        AfterEncounterMapName = nextMapName;
        AfterEncounterStartParams = nextStartParams;
        InRandomEncounter = true;
    }

    /// <summary>
    /// Resets to the same values a new instance starts with: an empty name, null start parameters
    /// and a false flag.
    /// </summary>
    public void ClearRandomEncounter()
    {
        AfterEncounterMapName = string.Empty;
        AfterEncounterStartParams = null;
        InRandomEncounter = false;
    }
}
