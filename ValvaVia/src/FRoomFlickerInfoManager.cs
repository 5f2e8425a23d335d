/*
 * Reads named light-flicker timing settings from XML into one static lookup table, and hands out
 * entries by name. The data file list is built with LoadXml as its loader. AddRoomFlickerInfo logs
 * how much the table grew across the AddCanonicalFile call. Entries stay until Clear, and Clear
 * empties only the table.
 */
using System.Xml;
using System.Collections.Generic;

public class FRoomFlickerInfoManager
{
    public static bool AddRoomFlickerInfo(string filename)
    {
        // The count difference logged below assumes nothing else changes the table during the
        // call. The method returns true whatever the file held.
        int older = mRoomFlickerInfoByName.Count;
        mDataFiles.AddCanonicalFile(filename);
        FSim.LogFile(string.Format("FRoomFlickerInfoManager::AddRoomFlickerInfo: Complete, loaded {0} RoomFlickerInfos from '{1}'.", mRoomFlickerInfoByName.Count - older, filename));
        return true;
    }

    public static bool LoadXml(XmlElement root)
    {
        foreach (XmlNode node in root.ChildNodes) 
        {
            XmlElement element = node as XmlElement;
            if (element == null)
            {
                continue;
            }
            
            // An element without a Name, or with a name already in the table, stops the load and
            // returns false. Entries from earlier elements in the same root stay in the table.
            string name = element.GetAttrib("Name", (string)null);
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            if (GetRoomFlickerInfoByName(name) != null)
            {
                return false;
            }

            // Any missing attribute falls back to 0 (0.0 for times, 0 for pulse counts).
            float longOnMin = element.GetAttrib("LongOnMin", 0.0f);
            float longOnMax = element.GetAttrib("LongOnMax", 0.0f);
            int minShortPulses = element.GetAttrib("MinShortPulses", 0);
            int maxShortPulses = element.GetAttrib("MaxShortPulses", 0);
            float shortOffMin = element.GetAttrib("ShortOffMin", 0.0f);
            float shortOffMax = element.GetAttrib("ShortOffMax", 0.0f);
            float shortOnMin = element.GetAttrib("ShortOnMin", 0.0f);
            float shortOnMax = element.GetAttrib("ShortOnMax", 0.0f);
            float longOffMin = element.GetAttrib("LongOffMin", 0.0f);
            float longOffMax = element.GetAttrib("LongOffMax", 0.0f);

            FRoomFlickerInfo info = FRoomFlickerInfo.CreateRoomFlickerInfo(name, longOnMin, longOnMax, minShortPulses, maxShortPulses, shortOffMin, shortOffMax, shortOnMin, shortOnMax, longOffMin, longOffMax);
            // If CreateRoomFlickerInfo returns null, the element is skipped silently and loading
            // goes on.
            if (info != null)
            {
                mRoomFlickerInfoByName.Add(name, info);
            }
        }

        return true;
    }

    public static void Clear()
    {
        mRoomFlickerInfoByName.Clear();
    }

    public static FRoomFlickerInfo GetRoomFlickerInfoByName(string name)
    {
        FRoomFlickerInfo info = null;
        // A null or empty name returns null without a lookup.
        if (!string.IsNullOrEmpty(name))
        {
            info = mRoomFlickerInfoByName.Get(name, null);
        }
        return info;
    }

    public static FDataFileList GetDataFiles()
    {
        return mDataFiles;
    }

    static Dictionary<string, FRoomFlickerInfo> mRoomFlickerInfoByName = new Dictionary<string, FRoomFlickerInfo>();

    static FDataFileList mDataFiles = new FDataFileList("FRoomFlickerInfoManager", LoadXml);
}
