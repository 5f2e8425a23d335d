/*
 * Reads an input layout from XML into two maps. The first maps each controller name to a list of
 * labelled items with positions, sizes and justification; the second maps an action to a keyboard
 * key. LoadXml empties both maps, then passes each Controller element to LoadControllerItems and
 * each Keyboard element to LoadKeyboardItems. Bad entries are skipped without failing the load,
 * and when a name or action appears twice, the first one wins.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FControllerLayoutManager
{
    protected string mFilename;
    public Dictionary<string, List<ControllerItem>> ControllerElements { get; protected set; } = new Dictionary<string, List<ControllerItem>>();
    public Dictionary<string, string> KeyboardElements { get; protected set; } = new Dictionary<string, string>();

    public FControllerLayoutManager()
    {
    }

    public bool LoadXml(XmlElement root)
    {
        ControllerElements.Clear();
        KeyboardElements.Clear();

        // result is never changed below, so LoadXml returns true whatever the entries contain.
        bool result = true;
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                XmlElement element = (XmlElement)child;

                if (element.Name == "Controller")
                {
                    string controllerName = element.GetAttrib("Name", string.Empty);

                    // This ContainsKey guard matters because LoadControllerItems stores its list
                    // with Dictionary.Add, which throws on a duplicate name.
                    if (!string.IsNullOrEmpty(controllerName)
                        && !ControllerElements.ContainsKey(controllerName))
                    {
                        // The controller-wide DrawLines flag defaults to true and is ANDed into
                        // every item's DrawLine.
                        bool drawLines = element.GetAttrib("DrawLines", true);
                        LoadControllerItems(controllerName, element, drawLines);
                    }
                }
                else if (element.Name == "Keyboard")
                {
                    LoadKeyboardItems(element);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// A direct caller must make sure controllerName is not already a key, or the final Add throws.
    /// Items with no Action, or whose justification does not parse, are left out, and the list is
    /// stored even when it is empty.
    /// </summary>
    public bool LoadControllerItems(string controllerName, XmlElement root, bool drawLines)
    {
        List<ControllerItem> items = new List<ControllerItem>();

        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                XmlElement element = (XmlElement)child;

                if (element.Name == "Item")
                {
                    string action = element.GetAttrib("Action", string.Empty);

                    if (!string.IsNullOrEmpty(action))
                    {
                        // Example: DrawLines="false" on the controller forces every item's
                        // DrawLine to false. With DrawLines true, the item's own DrawLine, which
                        // defaults to true, decides.
                        bool drawLine = element.GetAttrib("DrawLine", true) && drawLines;
                        Vector2 controllerPos = element.GetAttrib("ControllerPos", Vector2.zero);
                        Vector2 endPos = element.GetAttrib("EndPos", Vector2.zero);
                        Vector2 labelSize = new Vector2(320f, 64f);
                        // An item with no LabelSize attribute keeps the 320 by 64 default set on
                        // the line above.
                        labelSize = element.GetAttrib("LabelSize", labelSize);
                        FNode.Sides justX = FNode.Sides.Center;
                        FNode.Sides justY = FNode.Sides.Middle;
                        string justXString = element.GetAttrib("JustificationX", string.Empty);
                        string justYString = element.GetAttrib("JustificationY", string.Empty);
                        // Both justifications must parse or the whole item is dropped. Because of
                        // &&, JustificationY is not parsed at all when JustificationX fails.
                        if (FEnum.TryParse(justXString, ref justX) && FEnum.TryParse(justYString, ref justY))
                        {
                            ControllerItem axis = new ControllerItem();
                            axis.Action = action;
                            axis.DrawLine = drawLine;
                            axis.ControllerPos = controllerPos;
                            axis.EndPos = endPos;
                            axis.LabelSize = labelSize;
                            axis.JustificationX = justX;
                            axis.JustificationY = justY;

                            items.Add(axis);
                        }
                    }
                }                
            }
        }

        ControllerElements.Add(controllerName, items);
        return true;
    }

    /// <summary>
    /// A keyboard item needs both Action and Key. Several Keyboard elements merge into one map, and
    /// the first key given for an action is kept.
    /// </summary>
    public void LoadKeyboardItems(XmlElement root)
    {
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                XmlElement element = (XmlElement)child;

                if (element.Name == "Item")
                {
                    string action = element.GetAttrib("Action", string.Empty);
                    string key = element.GetAttrib("Key", string.Empty);

                    if (!string.IsNullOrEmpty(action) && !string.IsNullOrEmpty(key)
                        && !KeyboardElements.ContainsKey(action))
                        KeyboardElements.Add(action, key);
                }
            }
        }
    }
}
