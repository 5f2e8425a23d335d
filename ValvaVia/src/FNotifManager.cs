/*
 * Keeps the local notification definitions loaded from XML in a list plus two lookup dictionaries,
 * one by DBID and one by Name; the constructor creates all three empty. LoadXml parses each
 * LocalNotif element and stops with false at the first invalid or duplicate one; otherwise it adds
 * the entry to all three collections. The two GetProtoLocalNotif overloads then look entries up
 * and return null when nothing matches.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using UnityEngine.SceneManagement;

public class FNotifManager
{
    public Dictionary<int, FProtoLocalNotif> LocalNotifsByDBID { get; protected set; }
    public Dictionary<string, FProtoLocalNotif> LocalNotifsByName { get; protected set; }

    public List<FProtoLocalNotif> LocalNotifs { get; protected set; }
    public FNotifManager()
    {
        LocalNotifs = new List<FProtoLocalNotif>();
        LocalNotifsByDBID = new Dictionary<int, FProtoLocalNotif>();
        LocalNotifsByName = new Dictionary<string, FProtoLocalNotif>();
    }

    public bool LoadXml(XmlElement root)
    {
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                XmlElement element = child as XmlElement;
                if (element.Name == "LocalNotif")
                {
                    FProtoLocalNotif protoLocalNotif = new FProtoLocalNotif();
                    if (protoLocalNotif == null)
                        return false;

                    if (!protoLocalNotif.LoadXml(element))
                        return false;

                    // Ensure no duplicate DBIDs or names
                    if (LocalNotifs.FindIndex(x => x.DBID == protoLocalNotif.DBID || x.Name == protoLocalNotif.Name) != -1)
                        return false;

                    LocalNotifs.Add(protoLocalNotif);
                    LocalNotifsByName.Add(protoLocalNotif.Name, protoLocalNotif);
                    LocalNotifsByDBID.Add(protoLocalNotif.DBID, protoLocalNotif);
                }
            }
        }
        return true;
    }

    public FProtoLocalNotif GetProtoLocalNotif(int dbid)
    {
        // A DBID of 0 or below is refused without a lookup, since LoadXml never stores one.
        if (dbid <= 0)
            return null;

        FProtoLocalNotif result = null;
        if (!LocalNotifsByDBID.TryGetValue(dbid, out result))
            return null;

        return result;
    }

    public FProtoLocalNotif GetProtoLocalNotif(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;

        FProtoLocalNotif result = null;
        if (!LocalNotifsByName.TryGetValue(name, out result))
            return null;

        return result;
    }
}
