/*
 * Represents one local notification definition: a positive DBID and a non-empty Name read from
 * XML, from which the localization keys for its title and body are built.
 */
using UnityEngine;
using System.Xml;

public class FProtoLocalNotif
{
    public int DBID { get; protected set; } = -1;
    public string Name { get; protected set; } = "";
	public string TitleLocString
	{
        get
        {
            if (string.IsNullOrEmpty (Name))
            {
                return "";
            }
            // For Name "Daily" this gives "LocalNotif.Daily.Title"; an empty Name gives an empty
            // key.
            return string.Format ("LocalNotif.{0}.Title", Name);
        }
    }
	public string BodyLocString
	{
        get
        {
            if (string.IsNullOrEmpty (Name))
            {
                return "";
            }
            return string.Format ("LocalNotif.{0}.Details", Name);
        }
	}

	public FProtoLocalNotif()
	{
        DBID = -1;
        Name = "";
    }

    public bool LoadXml (XmlElement root)
    {
        this.DBID = root.GetAttrib("DBID", this.DBID);
        // DBID is checked before Name is read, so a bad DBID leaves Name unchanged.
        if (DBID <= 0)
            return false;

        this.Name = root.GetAttrib("Name", this.Name);
        if (string.IsNullOrEmpty(Name))
            return false;

        return true;
    }
}
