/*
 * Holds the client action records loaded from XML in two dictionaries, one keyed by DBID and one
 * by Name, that are filled together and describe the same set. LoadClientActions empties both and
 * builds an FClientAction for each ClientAction element. It adds a record to both maps only after
 * checking that it is new under both keys. The two lookups then return null for unknown keys.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using Rewired;

public class FClientAnalyticsManager
{
    /// <summary>
    /// ClientActionsByDBID returns this field itself, so callers get the live dictionary and can
    /// change it.
    /// </summary>
    protected Dictionary<int, FClientAction> mClientActionsByDBID = new Dictionary<int, FClientAction>();
    public Dictionary<int, FClientAction> ClientActionsByDBID
    {
        get { return mClientActionsByDBID; }
    }

    protected Dictionary<string, FClientAction> mClientActionsByName = new Dictionary<string, FClientAction>();
    public Dictionary<string, FClientAction> ClientActionsByName
    {
        get { return mClientActionsByName; }
    }

    public FClientAction GetClientActionFromDBID(int _dbid)
    {
        FClientAction clientAction;
        if (!mClientActionsByDBID.TryGetValue(_dbid, out clientAction))
            return null;

        return clientAction;
    }

    public FClientAction GetClientActionFromName(string _name)
    {
        // Null or empty names return null without a lookup, because Dictionary throws on a null
        // key.
        if (string.IsNullOrEmpty(_name))
            return null;

        FClientAction clientAction;
        if (!mClientActionsByName.TryGetValue(_name, out clientAction))
            return null;

        return clientAction;
    }

    /// <summary>
    /// On any failure this returns false at once, and the dictionaries keep the records accepted
    /// before that element.
    /// </summary>
    public bool LoadClientActions(XmlElement root)
    {
        mClientActionsByDBID.Clear();
        mClientActionsByName.Clear();

        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                XmlElement element = child as XmlElement;
                if (child.Name == "ClientAction")
                {
                    FClientAction clientAction = new FClientAction();

                    if (!clientAction.LoadXml(element))
                    {
                        FCoreUtil.Error("ClientAction node failed to load!");
                        return false;
                    }

                    // Both duplicate checks run before either Add, so a rejected record never ends
                    // up in only one dictionary. Names are matched case-sensitively.
                    if (mClientActionsByDBID.ContainsKey(clientAction.DBID))
                    {
                        FCoreUtil.Error("DBID {0} is duplicated across multiple ClientActions in ClientActions.xml", clientAction.DBID);
                        return false;
                    }

                    if (mClientActionsByName.ContainsKey(clientAction.Name))
                    {
                        FCoreUtil.Error("Name {0} is duplicated across multiple ClientActions in ClientActions.xml", clientAction.Name);
                        return false;
                    }

                    mClientActionsByDBID.Add(clientAction.DBID, clientAction);
                    mClientActionsByName.Add(clientAction.Name, clientAction);

                }
            }
        }
        return true;
    }
}
