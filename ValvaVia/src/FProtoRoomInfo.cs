using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Contains per-zone (and thus room)specific properties to save.  Attaches to the GOs which represent each room
///  in the level editor.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(FZoneInfo))]
public class FProtoRoomInfo : FSignalEndpoint
{
    public string RoomName;
    public bool HiddenUntilVisited = true;
    public bool InitPoweredOn = true;
    public string PowerOffLootTable = string.Empty;
    public bool OverallRoom;
    public bool FlickerLightsOn;
    public bool InitFlickering;
    public string RoomFlickerInfo = string.Empty;

    public float AlarmDuration;
    [HideInInspector]
    public FZoneInfo Zone;

    [HideInInspector]
    public GameObject TileParent;

    public void Awake()
    {
        if (Zone == null)
        {
            Zone = gameObject.GetComponent<FZoneInfo>();
        }

        // Synchronize the RoomName with the GO's name, except in the game.
        if (!Application.isPlaying )
        {
            SyncGOName();
        }

        // Create a child GO to contain all our tiles in, so that we don't cause each individual cell to redraw.
        //  This also serves as an anchor for creating new tiles
        if ( TileParent == null )
        {
            TileParent = new GameObject("TileParent");
            TileParent.transform.parent = transform;
        }
    }

    public void SyncGOName()
    {
        string expectedName = "Room: " + RoomName;
        if (name != expectedName)
        {
            name = expectedName;
        }
    }

    public bool ContainsTile(int x, int y)
    {
        return Zone.Tiles.IsBitSet(x, y);
    }
}
