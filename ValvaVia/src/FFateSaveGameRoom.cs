/*
 * Snapshots one room's name, visibility, power, flicker and alarm state for the save. PopulateFrom
 * reads a live room and DeepCopy duplicates the snapshot. SaveInternal and LoadInternal write and
 * read the fields in one fixed order, and Flickering is read only from version 1 saves onward.
 */
using UnityEngine;

[SaveVersion(1)]
public class FFateSaveGameRoom : FFateSaveGameSection, ISaveRef
{
    #region Properties

    public string RoomName { get; protected set; }
    public bool Revealed { get; protected set; }
    public bool Powered { get; protected set; }
    public bool Flickering { get; protected set; }

    public string AlarmTimerName { get; protected set; }
    public bool AlarmOn { get; protected set; }

    #endregion // Properties

    #region Constructors

    public FFateSaveGameRoom()
    {
    }

    public FFateSaveGameRoom(string roomName)
        : this()
    {
        RoomName = roomName;
    }

    #endregion // Constructors

    #region ISaveRef

    public void PopulateFrom(FRoom room)
    {
        if (room == null)
        {
            return;
        }

        RoomName = room.Name;
        // A room counts as revealed in every state except Hidden.
        Revealed = room.State != FRoom.RoomStates.Hidden;
        Powered = room.IsPowered();
        Flickering = room.IsFlickering();

        AlarmTimerName = room.AlarmTimerName;
        AlarmOn = room.AlarmOn;
    }

    public FFateSaveGameRoom DeepCopy()
    {
        FFateSaveGameRoom room = new FFateSaveGameRoom();

        room.RoomName = RoomName;
        room.Revealed = Revealed;
        room.Powered  = Powered;
        room.Flickering = Flickering;

        room.AlarmTimerName = AlarmTimerName;
        room.AlarmOn = AlarmOn;

        return room;
    }

    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteNullableString(RoomName);

        writer.Write(Revealed);
        writer.Write(Powered);
        writer.Write(Flickering);

        writer.WriteNullableString(AlarmTimerName);
        writer.Write(AlarmOn);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        int version = reader.GetVersion(typeof(FFateSaveGameRoom));

        RoomName = reader.ReadNullableString();
        Revealed = reader.ReadBool();
        Powered = reader.ReadBool();

        // Version 0 saves carry no flicker flag, so Flickering keeps its prior value and the next
        // read is the alarm timer name.
        if (version >= 1)
        {
            Flickering = reader.ReadBool();
        }

        AlarmTimerName = reader.ReadNullableString();
        AlarmOn = reader.ReadBool();
    }

    #endregion // ISaveRef

    #region Utilities

    public override void DebugDump(System.Text.StringBuilder builder, int indentLevel)
    {
    }    

    #endregion // Utilities
}
