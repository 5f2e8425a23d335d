/*
 * Holds a player's name, resource amounts, control unit HP and three quest id lists, and converts
 * them to and from XML through helper methods on XmlElement. SaveXml nests everything in a new
 * PlayerSaveData child, while LoadXml reads the element it is given, so loading must be passed
 * that child.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class FPlayerSaveData
{
    public String Name { get; set; }
    public Dictionary<String, int> PlayerResources { get; set; }

    public float ControlUnitHP { get; set; }

    // Quest Values
    public List<int> UnlockedQuests { get; set; }
    public List<int> CurrentQuests { get; set; }
    public List<int> CompletedQuests { get; set; }

    /// <summary>
    /// Starts with an empty name, zero HP and empty collections, so no field is null before LoadXml
    /// runs.
    /// </summary>
    public FPlayerSaveData()
    {
        Name = "";
        PlayerResources = new Dictionary<string, int>();

        ControlUnitHP = 0;
        // Quest Values
        UnlockedQuests = new List<int>();
        CurrentQuests = new List<int>();
        CompletedQuests = new List<int>();
    }

    /// <summary>
    /// Name and ControlUnitHP fall back to their current values when the attribute is absent, while
    /// the dictionary and lists are replaced by whatever the helpers return. Always returns true.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        Name = root.GetAttrib("Name", Name);
        PlayerResources = root.GetChildDictInt("PlayerResources", "Key", "Value", false);
        ControlUnitHP = root.GetAttrib("ControlUnitHP", ControlUnitHP);

        // Quest Values
        UnlockedQuests = root.GetChildListInt("UnlockedQuests", false);
        CurrentQuests = root.GetChildListInt("CurrentQuests", false);
        CompletedQuests = root.GetChildListInt("CompletedQuests", false);

        return true;
    }

    public void SaveXml(XmlElement root)
    {
        XmlElement e = root.AddChild("PlayerSaveData");
        e.AddAttribute("Name", Name);
        e.AddChildDict("PlayerResources", PlayerResources, "Key", "Value", "Entry");
        e.AddAttribute("ControlUnitHP", ControlUnitHP);

        // Quest Values
        e.AddChildList("UnlockedQuests", (IEnumerable<int>)UnlockedQuests, "Entry");
        e.AddChildList("CurrentQuests", (IEnumerable<int>)CurrentQuests, "Entry");
        e.AddChildList("CompletedQuests", (IEnumerable<int>)CompletedQuests, "Entry");
    }
}
