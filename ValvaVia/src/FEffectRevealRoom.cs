/*
 * Reveals a named room in the context's world. The name is read from XML and resolved with
 * `GetRoomByName` on each apply. `Apply` fails when the name is empty or no room matches.
 */
using System.Xml;
using UnityEngine;

public class FEffectRevealRoom : FEffect<FContext>
{
    public string RoomName
    {
        get;
        protected set;
    }

    public FEffectRevealRoom()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml( root ))
        {
            return false;
        }

        // An absent attribute keeps the current value, null on a fresh instance.
        RoomName = root.GetAttrib( "RoomName", RoomName );

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
        FEffectRevealRoom casted = (FEffectRevealRoom)effect;
        casted.RoomName = RoomName;
    }

    public override bool Apply(FContext context)
    {
        if ((context == null) || (context.World == null)) { return false; }

        // Checked before the lookup, so an empty name never reaches `GetRoomByName`.
        if (string.IsNullOrEmpty( RoomName ))
        {
            return false;
        }

        FRoom room = context.World.GetRoomByName( RoomName );
        if (room == null)
        {
            return false;
        }

        // Revealing is left entirely to the room.
        room.RevealRoom();

        return true;
    }
}
