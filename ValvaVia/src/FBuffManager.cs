/*
 * Keeps a process-wide table of buff definitions by name, filled from XML elements and read with
 * GetBuff. Each load adds to the same static table, so several files can be loaded in turn.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Registry of buff definitions loaded from XML.
/// </summary>
public class FBuffManager
{
    protected static Dictionary<string, FBuff> mBuffs = new Dictionary<string, FBuff>();

    public static bool LoadXml(string name)
    {
        return LoadXml(FUtil.LoadXmlAsset(name));
    }

    public static bool LoadXml(XmlElement root)
    {
        if (root == null)
        {
            return false;
        }

        foreach (XmlElement element in root.Elements())
        {
            // buff def
            FBuff buff = FBuff.CreateFromXml(element);
            if (buff != null && !string.IsNullOrEmpty(buff.Name))
            {
                // The first definition with a given name wins; later elements with the same name
                // are skipped.
                if (mBuffs.Get(buff.Name, null) == null)
                {
                    mBuffs[buff.Name] = buff;
                }
            }
        }

        return true;
    }

    public static FBuff GetBuff(string name)
    {
        return mBuffs.Get(name, null);
    }
}
