/*
 * Loads the list of resource types from an XML asset and answers lookups by name or by ID. Each
 * element child of the root becomes an FResourceType. Its ID is its position among the types that
 * loaded, and a name dictionary is kept next to the list. An element without a Name is skipped and
 * makes the load return false. Reloading from a file is skipped when the asset's hash matches the
 * one stored on the previous file load.
 */
using TorneVik;
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

#region FResourceType
public class FResourceType
{
    public int ID
    {
        set;
        get;
    }

    public string Name
    {
        set;
        get;
    }

    public string VisibleName
    {
        set;
        get;
    }

    public string Icon
    {
        set;
        get;
    }

	public Color FlyoffTextColor
	{
		set;
		get;
	}
	
    public bool ShowInHUD
    {
        set;
        get;
    }

    public bool IncrementFlash
    {
        set;
        get;
    }

    public bool MoneyFormat
    {
        set;
        get;
    }

    public int DisplayMax
    {
        set;
        get;
    }

    /// <summary>
    /// The Name attribute is required. The visible name comes from the localisation key
    /// "Resource.&lt;Name&gt;.VisibleName". An icon without ".png" in it has the extension
    /// appended, so "coin" becomes "coin.png".
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        Name = root.GetAttribute("Name");
        if (string.IsNullOrEmpty(Name))
        {
            return false;
        }

        VisibleName = FLoc.GetString("Resource." + Name + ".VisibleName", true);

        Icon = root.GetAttribute("Icon");
        if(!Icon.Contains(".png"))
        {
            Icon += ".png";
        }

        ShowInHUD = root.GetAttrib("ShowInHUD", true);
        IncrementFlash = root.GetAttrib("IncrementFlash", false);
        MoneyFormat = root.GetAttrib("MoneyFormat", false);
        DisplayMax = root.GetAttrib("DisplayMax", -1);

        return true;
    }
};
#endregion

public class FResourceManager
{
    protected List<FResourceType> mResources;
    protected Dictionary<string, FResourceType> mResourcesDictionary;

    /// <summary>
    /// Advanced only when a type loads, so the IDs stay consecutive from 0 with no gaps.
    /// </summary>
    protected int mNextID = 0;

    #region Properties
    public int NumberResources
    {
        get
        {
            return mResources.Count;
        }
    }

    public List<FResourceType> ResourceTypes
    {
        get
        {
            return mResources;
        }
    }

    #endregion
    protected string mFilename;

    /// <summary>
    /// Public fields; the hash arrays are compared in LoadXml(string) to decide whether a reload is
    /// needed.
    /// </summary>
    public string mCurrentXmlData;
    public byte[] mXmlHash;
    public byte[] mCanonicalXmlHash;

    #region Factory
    public static FResourceManager CreateFromXmlFile(string filename)
    {
        FResourceManager rm = new FResourceManager();

        rm.LoadXml(filename);

        return rm;
    }

    protected void Clear()
    {
        mResources = null;
        mResourcesDictionary = null;
        mNextID = 0;
    }
    #endregion

    #region Serialization
    public bool LoadXml(string filename)
    {
        // The asset's hash is written into mCanonicalXmlHash through the ref argument.
        XmlElement root = FUtil.LoadXmlAsset(filename, ref mCanonicalXmlHash);
        if (root == null)
        {
            return false;
        }

        // On the first load there is no stored hash, so the file is always parsed.
        if(mXmlHash != null)
        {
            if (FCoreUtil.CompareByteArrays(mCanonicalXmlHash, mXmlHash))
            {
                return true;
            }
        }

        mFilename = filename;

        // Stores a reference to the same array, so both fields point at one hash until the next
        // load.
        mXmlHash = mCanonicalXmlHash;

        return LoadXml(root);
    }

    public bool LoadXml(XmlElement root)
    {
        // Throws away the previous list and dictionary, so a reload replaces every type and
        // renumbers the IDs from 0.
        Clear();

        mResources = new List<FResourceType>();
        mResourcesDictionary = new Dictionary<string, FResourceType>();

        mNextID = 0;

        // Load Resources
        bool ret = true;
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            FResourceType r = new FResourceType();

            if (r != null)
            {
                r.ID = mNextID;

                if (r.LoadXml(node as XmlElement))
                {
                    mResources.Add(r);
                    // Names are dictionary keys, so a second element with the same Name makes Add
                    // throw after the type was already put in the list.
                    mResourcesDictionary.Add(r.Name, r);
                    mNextID++;
                }
                else if (r != null)
                {
                    ret = false;
                }
            }
        }

        return ret;
    }

    #endregion

    #region Queries
    public FResourceType GetType(string name)
    {
        FResourceType rs;
        // Exact, case-sensitive match on Name; an unknown name gives null.
        if (mResourcesDictionary.TryGetValue(name, out rs))
        {
            return rs;
        }

        return null;
    }

    public FResourceType GetType(int id)
    {
        // Because IDs equal list positions, the ID is used directly as the index.
        if (id < 0 || id >= mResources.Count)
        {
            return null;
        }
        return mResources[id];
    }

    public int GetID(string name)
    {
        FResourceType rs = null;
        if (mResourcesDictionary.TryGetValue(name, out rs))
        {
            return rs.ID;
        }

        // -1 for an unknown name, the same value FResourceEntry.ID gives when it has no type.
        return -1;
    }
    #endregion
};
