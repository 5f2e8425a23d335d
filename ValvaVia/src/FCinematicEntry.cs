/*
 * Describes a cinematic loaded from an XML text asset. ParseXml reads its name, timeline file and
 * Require children. CheckRequirements decides whether it may play by evaluating every requirement
 * against a fresh world context.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FCinematicEntry
{
    public string Name = "";
    public string TimelineFile = "";
    public string FilePath = "";

    public List<FRequirement<FContext>> Requirements { get; set; }

    public FCinematicEntry()
    {
    }

    public bool ParseXml(TextAsset textAsset)
    {
        XmlElement root = FUtil.ParseXmlAsset(textAsset);
        if (root == null)
        {
            return false;
        }

        // Attributes missing from the XML keep the field's current value.
        Name = root.GetAttrib("Name", Name);
        TimelineFile = root.GetAttrib("TimelineFile", TimelineFile);

        foreach (XmlNode node in root.ChildNodes)
        {
            XmlElement element = node as XmlElement;
            if (element != null && element.Name == "Require")
            {
                FRequirement<FContext> requirement = FRequirement<FContext>.CreateFromXml(element);
                // A requirement that fails to create or load is left out rather than failing the
                // whole parse.
                if (requirement != null && requirement.LoadXml(element))
                {
                    // The list is made on first use, so it stays null when there are no
                    // requirements.
                    if (Requirements == null)
                    {
                        Requirements = new List<FRequirement<FContext>>();
                    }
                    Requirements.Add(requirement);
                }
            }
        }

        return true;
    }

    public bool CheckRequirements()
    {
        // With no world the check fails; with no requirements it passes.
        if (FApp.World == null)
        {
            return false;
        }

        FContext context = FApp.World.CreateContext();
        if (context == null)
        {
            return false;
        }

        if (Requirements != null)
        {
            int count = Requirements.Count;
            for (int i = 0; i < count; ++i)
            {
                if (!Requirements[i].Evaluate(context))
                {
                    return false;
                }
            }
        }

        return true;
    }
}
