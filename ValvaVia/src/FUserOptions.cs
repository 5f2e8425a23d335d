/*
 * Keeps a static map from action names to Unity key codes and persists it as XML in the
 * PlayerOptions.xml save file. Init creates the save file object and loads any stored map, so it
 * must run before ChangeUserKeymapping or ClearUserKeymapping, whose Save call writes through that
 * object. Every change rewrites the whole map as one Keymap element under an Options root.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using UnityEngine;

// Singleton class of user options.
// Holds things like keystate toggles for things like tooltips 'on' or 'off'
// Allow a mechanism for the user to set preferences.

public class FUserOptions {
    protected const string sProfilesFilename = "PlayerOptions.xml";
    protected static FSaveFile sSaveFile = null;

    /// <summary>
    /// UserKeymapping hands out this live dictionary, so edits made through it change the map in
    /// memory but are not written until the next Save.
    /// </summary>
    protected static Dictionary<string, KeyCode> mUserKeymapping = new Dictionary<string, KeyCode>();
    public static Dictionary<string, KeyCode> UserKeymapping {
        get { return mUserKeymapping; }
    }

    private FUserOptions() {
    }

    public static void Init() {
        // Attempt to load data from the save file.
        sSaveFile = new FSaveFile(sProfilesFilename, true, true, true, true, true, null, null);
        sSaveFile.Load();

        string strSaveFileData = sSaveFile.DataAsUTF8String;

        if (null != strSaveFileData) {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the stored text are not
            // fetched.
            xmlDoc.XmlResolver = null;

            // Any parse or load exception is swallowed, leaving the map as it already was in
            // memory.
            try {
                xmlDoc.LoadXml(strSaveFileData);

                XmlElement root = xmlDoc.DocumentElement;
                if (null != root) {
                    Load(root);
                }
            } catch (Exception) {}
        }
    }

    public static void ChangeUserKeymapping(Dictionary<string, KeyCode> mapping ) {
        if ( mapping != null ) {
            // The caller's dictionary is kept by reference, so later edits to it change the stored
            // map too.
            mUserKeymapping = mapping;
            Save();
        }
    }

    public static void ClearUserKeymapping() {
        mUserKeymapping.Clear();

        Save();
    }

    public static bool IsActionDefinedByUser(string action ) {
        if (!FCoreUtil.Valid(action)) {
            return false;
        }
        // An action mapped to KeyCode.None counts as not defined by the user.
        if ( UserKeymapping == null || !UserKeymapping.ContainsKey( action ) || UserKeymapping[ action ] == KeyCode.None ) {
            return false;
        }
        return true;
    }

    protected static void Save() {
        XmlElement root = FCoreUtil.CreateXmlDoc("Options");

        // Save options state.
        root.AppendChild(SaveKeymap(root.OwnerDocument));

        sSaveFile.Save(root);
    }

    protected static void Load(XmlElement root) {
        foreach (XmlNode xmlNode in root.ChildNodes) {
            XmlElement xmlChild = xmlNode as XmlElement;
            if (null != xmlChild && "Keymap" == xmlNode.Name) {
                LoadKeymap(xmlChild);
            }
        }
    }

    protected static void LoadKeymap(XmlElement root) {
        // Clearing here means that if a root holds several Keymap elements, only the last one's
        // entries survive.
        mUserKeymapping.Clear();

        foreach (XmlNode xmlNode in root.ChildNodes) {
            XmlElement xmlChild = xmlNode as XmlElement;
            if (null != xmlChild && "Action" == xmlNode.Name) {
                string action = xmlChild.GetAttrib("Name", "");
                string strKey = xmlChild.GetAttrib("Key", "");

                // The first entry for an action wins, so Jump=Space followed by Jump=J keeps
                // Space; entries whose key text fails to parse as a KeyCode are dropped.
                if (FCoreUtil.Valid(action) && !mUserKeymapping.ContainsKey(action) && FCoreUtil.Valid(strKey)) {
                    KeyCode key = KeyCode.None;
                    if (FEnum.TryParse<KeyCode>(strKey, ref key)) {
                        mUserKeymapping.Add(action, key);
                    }
                }
            }
        }
    }

    public static XmlElement SaveKeymap(XmlDocument doc) {
        XmlElement xmlKeymapping = doc.CreateElement("Keymap");

        foreach (KeyValuePair<string, KeyCode> kvp in mUserKeymapping) {
            xmlKeymapping.AddChild("Action", "", "Name", kvp.Key, "Key", kvp.Value);
        }

        return xmlKeymapping;
    }
}
