/*
 * Defines one damage type loaded from an XML element: its name, critical-strike and
 * damage-over-time settings, tint colour and tag-based bonus multipliers. FDamageTypeBonus
 * resolves its tag name to a tag ID once, when LoadXml builds it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class FDamageTypeBonus
{
    public string TagName { get; set; }
    public int TagID { get; set; } = -1;

    public float Modifier { get; set; } = 1.0f;

    public FDamageTypeBonus(string tagName, float modifier)
    {
        TagName = tagName;
        // The tag ID is resolved once here, so later lookups use the stored ID.
        TagID = FSimTagManager.GetOrCreateTagID(TagName, false);
        Modifier = modifier;
    }
}

public class FDamageType
{
    /// <summary>
    /// Readonly data
    /// </summary>
    public string Name { get; protected set; }
    public int ID { get; protected set; }

    public string VisibleName
    {
        get
        {
            // The localization key is built from Name, e.g. "DamageType.VisibleName.Fire".
            return FLoc.GetString("DamageType.VisibleName." + Name, false);
        }
    }

    public string DeathParams { get; protected set; }

    // Critical strikes
    public float CriticalChance { get; protected set; }
    /// <summary>
    /// LoadXml passes these initial values as the defaults for their attributes.
    /// </summary>
    public float CriticalModifier { get; protected set; } = 2.0f;

    // Damage over time
    public float DOTPercentage { get; protected set; }
    public float DOTDuration { get; protected set; } = 5.0f;
    public float DOTPeriod { get; protected set; } = 1.0f;

    public List<FDamageTypeBonus> DamageBonuses { get; protected set; } = new List<FDamageTypeBonus>();

    // UI data
    public Color TintColor { get; protected set; } = new Color(1.0f, 1.0f, 1.0f);

    public FDamageType(int id)
    {
        ID = id;
    }

    public bool LoadXml(XmlElement root)
    {
        // Name falls back to null here, and FDamageTypeManager.AddDamageType later rejects a type
        // with no name.
        Name = root.GetAttrib("Name", (string)null);
        DeathParams = root.GetAttrib("DeathParams", (string)null);

        CriticalChance = root.GetAttrib("CriticalChance", CriticalChance);
        CriticalModifier = root.GetAttrib("CriticalModifier", CriticalModifier);

        DOTPercentage = root.GetAttrib("DOTPercentage", DOTPercentage);
        DOTDuration = root.GetAttrib("DOTDuration", DOTDuration);
        DOTPeriod = root.GetAttrib("DOTPeriod", DOTPeriod);

        string tintColorStr = root.GetAttrib("TintColor");
        // Blank or whitespace-only values keep the white default tint.
        if (!string.IsNullOrEmpty(tintColorStr) && tintColorStr.Trim().Length > 0)
        {
            TintColor = FUtil.ColorFromHex(tintColorStr);
        }

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement element = node as XmlElement;

            // Parse out damage bonuses based on GameObject tags
            if (element.Name == "BonusDamage")
            {
                string tag = element.GetAttrib("Tag", "");
                if (!string.IsNullOrEmpty(tag))
                {
                    // Parse the modifier
                    float modifier = element.GetAttrib("Modifier", (float)1);

                    // Copy the data
                    FDamageTypeBonus bonus = new FDamageTypeBonus(tag, modifier);
                    DamageBonuses.Add(bonus);
                }
            }
        }

        return true;
    }

    public bool HasDOT()
    {
        // All three values must be positive; DOTPercentage starts at 0, so damage over time is off
        // unless the XML sets it.
        return (DOTPercentage > 0.0f && DOTDuration > 0.0f && DOTPeriod > 0.0f);
    }
}
