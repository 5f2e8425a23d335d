using UnityEngine;

/// <summary>
/// A zone as placed in the level editor: a named set of tiles on a scene object. The world turns
/// each one into an FZone when the level loads.
/// </summary>
[ExecuteInEditMode]
public class FZoneInfo : MonoBehaviour
{
    public string ZoneName = string.Empty;

    // Facing given to units spawned in this zone.
    public FAnim2DEntry.AnimFacing SpawnFacing = FAnim2DEntry.AnimFacing.Down;

    // Tiles of the zone, in absolute tile coordinates.
    public FSerializeableBitGrid Tiles = new FSerializeableBitGrid();

    // The runtime zone built from this info; set by the world while loading.
    [System.NonSerialized]
    public FZone Zone;
}
