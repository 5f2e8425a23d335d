/*
 * Resolves named input actions to Unity KeyCodes. Default bindings come from Action elements in an
 * XML asset, and per-user overrides come from FUserOptions.UserKeymapping. CreateFromXmlFile or
 * LoadXml must run first to fill the default table. GetKey and GetKeys then check the user table
 * before the defaults, and IsKeyMapped reports whether a key is in effective use through either
 * table.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using TorneVik;

public class FKeymapper
{
    /// <summary>
    /// Maps each action name to its default key. Only LoadXml fills it, and user choices are never
    /// written here.
    /// </summary>
    protected Dictionary<string, KeyCode> mDefaultKeymapping = new Dictionary<string, KeyCode>();


    public Dictionary<string, KeyCode> DefaultKeymapping
    {
        get
        {
            return mDefaultKeymapping;
        }
    }


    public int NumMappedKeys
    {
        get
        {
            if (mDefaultKeymapping == null)
            {
                return 0;
            }

            return mDefaultKeymapping.Count;
        }
    }


    public static FKeymapper CreateFromXmlFile(string filename)
    {
        FKeymapper loader = new FKeymapper();
        loader.LoadXml(filename);
        return loader;
    }


    public bool LoadXml(string filename)
    {
        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null)
        {
            return false;
        }

        return LoadXml(root);
    }


    public bool LoadXml(XmlElement root)
    {
        // Reloading replaces the whole default table. Non-Action elements are ignored and the
        // first Action with a given Name wins. An Action whose DefaultKey fails Valid() or
        // FEnum.TryParse is skipped silently, so GetKey falls back to KeyCode.None for it.
        mDefaultKeymapping.Clear();
        bool success = true;

        foreach (XmlNode n in root.ChildNodes)
        {
            XmlElement e = n as XmlElement;
            if (e != null && n.Name == "Action")
            {
                string actionName = e.GetAttrib("Name", "");
                string defaultKeyStr = e.GetAttrib("DefaultKey", "");

                if (actionName.Valid() && !mDefaultKeymapping.ContainsKey(actionName))
                {
                    if (defaultKeyStr.Valid())
                    {
                        KeyCode defaultKey = KeyCode.None;
                        if (FEnum.TryParse<KeyCode>(defaultKeyStr, ref defaultKey))
                        {
                            mDefaultKeymapping.Add(actionName, defaultKey);            
                        }
                    }
                }
            }
        }

        return success;
    }


    public List<KeyCode> GetKeys(List<string> actions)
    {
        List<KeyCode> keyCodes = new List<KeyCode>();
        foreach (string actionName in actions)
        {
            keyCodes.Add(GetKey(actionName));
        }
        return keyCodes;
    }


    public KeyCode GetKey(string action)
    {
        // A user override beats the default: with Jump defaulting to Space and the user choosing
        // W, this returns W.
        if (FUserOptions.UserKeymapping.ContainsKey(action))
        {
            return FUserOptions.UserKeymapping[action];
        }
        else if (mDefaultKeymapping.ContainsKey(action))
        {
            return mDefaultKeymapping[action];
        }
        return KeyCode.None;
    }


    public bool IsKeyMapped(KeyCode code)
    {
        if (FUserOptions.UserKeymapping.ContainsValue(code))
        {
            return true;
        }
        else if (mDefaultKeymapping.ContainsValue(code))
        {
            // A default binding counts only while its action has no user override. If Jump
            // defaults to Space but is overridden to W, Space is unmapped unless another action
            // still keeps it as its default.
            foreach (KeyValuePair<string, KeyCode> kvp in mDefaultKeymapping)
            {
                if (kvp.Value == code)
                {
                    if (!FUserOptions.UserKeymapping.ContainsKey(kvp.Key))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

}
