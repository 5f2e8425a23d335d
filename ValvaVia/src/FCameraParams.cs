/*
 * Inspector-tunable camera settings: default, soft and hard height limits, a separate larger hard
 * cap, look-at bounds at minimum and maximum zoom, and start positions for normal and widescreen.
 * Nothing in this class reads them.
 */
using UnityEngine;

/// <summary>
/// Camera parameters which control movement, etc.
/// </summary>
public class FCameraParams : MonoBehaviour
{
    public float DefaultHeight = 15;

    public float SoftMinHeight = 6f;
    public float SoftMaxHeight = 36f;
    public float HardMinHeight = 6f;
    public float HardMaxHeight = 23f;

    public float HardMaxHeightNoConstraints = 150f;

    public Vector2 MinZoomLookAtMin = new Vector2(1f, 0f);
    public Vector2 MinZoomLookAtMax = new Vector2(9f, 5f);
    public Vector2 MaxZoomLookAtMin = new Vector2(3f, 1f);
    public Vector2 MaxZoomLookAtMax = new Vector2(7f, 5f);
    public Vector3 StartPosition = new Vector3(4.5f, 15.1f, -13.2f);
    public Vector3 StartPositionWidescreen = new Vector3(4.5f, 12.5f, -10.5f);
}
