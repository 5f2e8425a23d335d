/*
 * Map marker record of three strings: a name, an icon and a game object name. It is filled either
 * from XML attributes or from a savegame stream, and it writes itself back to the stream.
 */
using System.Xml;
using UnityEngine;

[SaveVersion(0)]
public class FMapMarker : ISaveRef
{
    public string Name
    {
        get; protected set;
    }

    public string Icon
    {
        get; protected set;
    }

    public string GameObject
    {
        get; protected set;
    }

    public FMapMarker() : base()
    {
        Name = "";
        Icon = "";
        GameObject = "";
    }

    //====================================================================
    //	Loading & Saving
    //====================================================================

    public bool LoadXML(XmlElement root)
    {
        // The current value is passed as the default, so a missing attribute keeps the empty
        // string set by the constructor.
        Name = root.GetAttrib("Name", Name);
        Icon = root.GetAttrib("Icon", Icon);
        GameObject = root.GetAttrib("GameObject", GameObject);

        return true;
    }

    public void SaveInternal(FSavegameWriter writer)
    {
        // The write order must match the read order in LoadInternal.
        writer.WriteNullableString(Name);
        writer.WriteNullableString(Icon);
        writer.WriteNullableString(GameObject);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        // Unlike the XML path, these reads can restore null values.
        Name = reader.ReadNullableString();
        Icon = reader.ReadNullableString();
        GameObject = reader.ReadNullableString();
    }
}
