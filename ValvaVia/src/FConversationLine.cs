/*
 * Builds and walks a branching conversation tree loaded from XML. Each line holds a text key, a
 * speaker, flow attributes, optional requirements and effects, and child lines parsed from nested
 * Line elements. LoadXml builds the tree recursively, and GetNextLines filters children through
 * CheckRequirements against a context. Execute counts plays; that count is the progress state that
 * SaveProgress, ResetProgress, TryGetLineByName and ExhaustedAllLines all walk depth-first over
 * the same child list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class FConversationLine
{
    public string Name { get; set; }
    public string Speaker { get; set; }
    public string StringID { get; set; }
    public bool End { get; set; }
    public string GoTo { get; set; }
    public string GoToAfter { get; set; }
    public bool Fallback { get; set; }
    public List<FRequirement<FContext>> Requirements { get; set; }
    /// <summary>
    /// Number of times Execute has run; zero or less means never played, which SaveProgress and
    /// ExhaustedAllLines treat as unplayed.
    /// </summary>
    public int ExecuteCount { get; set; }

    public List<FConversationLine> NextLines
    {
        get
        {
            return mNextLines;
        }
    }

    public FEffectList EffectList { get; protected set; } = new FEffectList();

    protected List<FConversationLine> mNextLines = new List<FConversationLine>();

    public FConversationLine()
    {
    }

    public bool LoadXml(string conversationName, XmlElement root)
    {
        // A StringID already containing "Conv." is kept as-is; otherwise it is qualified, e.g.
        // "Guard.Hello" in conversation "Intro" becomes "Conv.Intro.Guard.Hello".
        string stringID = root.GetAttrib("StringID", "");

        if (stringID.Contains("Conv."))
        {
            StringID = stringID;
        }
        else
        {
            StringID = "Conv." + conversationName + "." + stringID;
        }

        // Name and Speaker default from the unqualified attribute, so "Guard.Hello" gives Name
        // "Guard.Hello" and Speaker "Guard"; with no StringID attribute Split returns one empty
        // part and Speaker ends up empty.
        Name = root.GetAttrib("Name", Name);
        if (string.IsNullOrEmpty(Name))
        {
            Name = stringID;
        }

        Speaker = root.GetAttrib("Speaker", Speaker);
        if (string.IsNullOrEmpty(Speaker))
        {
            string[] stringIDParts = stringID.Split('.');
            if (stringIDParts.Length > 0)
            {
                Speaker = stringIDParts[0];
            }
        }

        End = root.GetAttrib("End", End);
        GoTo = root.GetAttrib("GoTo", GoTo);
        GoToAfter = root.GetAttrib("GoToAfter", GoToAfter);
        Fallback = root.GetAttrib("Fallback", Fallback);

        // Load the EffectList
        EffectList.LoadXml(root);

        // Load any requirements
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement element = node as XmlElement;

            if (element.Name == "Require")
            {
                FRequirement<FContext> condition = FRequirement<FContext>.CreateFromXml(element);
                if (condition != null && condition.LoadXml(element))
                {
                    // Requirements stays null until the first valid Require element, and
                    // CheckRequirements reads null as having no conditions.
                    if (Requirements == null)
                    {
                        Requirements = new List<FRequirement<FContext>>();
                    }
                    Requirements.Add(condition);
                }
            }
            else if (node.Name == "Line")
            {
                FConversationLine line = new FConversationLine();
                // Child lines receive the same conversation name so their StringIDs get the same
                // prefix; one failing child aborts the whole load.
                if (!line.LoadXml(conversationName, element))
                {
                    return false;
                }

                mNextLines.Add(line);
            }
        }

        return true;
    }

    public void SaveProgress(string setName, HashSet<string> saveSet)
    {
        // Recursion stops at an unexecuted line, so its descendants are never saved even if they
        // have counts.
        if (ExecuteCount <= 0)
        {
            return;
        }

        // Entry format is set|name|count, e.g. "Intro|Greeting|2", which
        // FConversationManager.LoadSaveData splits back into exactly three parts.
        string saveString = setName + "|" + Name + "|" + ExecuteCount.ToString();
        saveSet.Add(saveString);

        foreach (FConversationLine line in mNextLines)
        {
            line.SaveProgress(setName, saveSet);
        }
    }

    public bool CheckRequirements(FContext context)
    {
        // If no requirements, return true
        if (Requirements == null)
        {
            return true;
        }

        // If we have requirements and no context, then fail
        if (context == null)
        {
            return false;
        }

        // Return if we pass all our requirements
        for (int i = 0; i < Requirements.Count; i++)
        {
            // Requirements are evaluated in order and the first failure skips the rest.
            if (!Requirements[i].Evaluate(context))
            {
                return false;
            }
        }

        return true;
    }

    public void Execute()
    {
        ExecuteCount++;
    }

    public void ResetProgress()
    {
        ExecuteCount = 0;

        foreach (FConversationLine line in mNextLines)
        {
            line.ResetProgress();
        }
    }

    public bool ApplyEffects(FContext context)
    {
        // Only the context is supplied; the other three Apply arguments are passed as null.
        return EffectList.Apply(context, null, null, null);
    }

    public void GetNextLines(FContext context, List<FConversationLine> results)
    {
        // Return the next lines that pass the Check on its Requirements
        foreach (FConversationLine line in mNextLines)
        {
            if (line.CheckRequirements(context))
            {
                // Matches are appended without clearing results, so callers must clear the list
                // between calls.
                results.Add(line);
            }
        }
    }

    public bool TryGetLineByName(string name, out FConversationLine line)
    {
        // Preorder depth-first search: this line is checked before its children, and the first
        // match in child order wins.
        if (Name == name)
        {
            line = this;
            return true;
        }

        line = null;
        bool foundLine = false;

        foreach (FConversationLine nextLine in mNextLines)
        {
            // Each failed child search writes null into line, so a miss leaves line null.
            foundLine = nextLine.TryGetLineByName(name, out line);
            if (foundLine)
            {
                break;
            }
        }

        return foundLine;
    }

    /// <summary>
    /// True only when this line and every descendant have ExecuteCount above zero; a leaf executed
    /// once returns true, a leaf never executed returns false.
    /// </summary>
    public bool ExhaustedAllLines()
    {
        foreach (FConversationLine line in mNextLines)
        {
            if (!line.ExhaustedAllLines())
            {
                return false;
            }
        }

        if (ExecuteCount <= 0)
        {
            return false;
        }

        return true;
    }
}
