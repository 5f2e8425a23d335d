/*
 * Reads the Steam achievement identifier from an XML attribute and fails when it is not valid.
 */
using System.Xml;

public class FAchievementPlatformIDSteam : FAchievementPlatformID {

    public string ID { get; protected set; }

    public override bool LoadXml(XmlElement root)
    {
        ID = root.GetAttrib("SteamAchievementID");
        if (ID.Valid() == false) return false;

        return true;
    }

}
