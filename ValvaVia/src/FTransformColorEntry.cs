using UnityEngine;

//----------------------------------------------------------------------------------------------

// convenience class for passing transform colors for replacement while spawning

public class FTransformColorEntry
{
    /// <summary>
    /// Slot index; the spawn code maps indices to shader properties such as _Xform1 and _Xform2.
    /// </summary>
    public int TransformIndex;
    public Color TransformColor;
    public GameObject Root;

    public FTransformColorEntry( int transformIndex, Color transformColor, GameObject root )
    {
        TransformIndex = transformIndex;
        TransformColor = transformColor;
        Root = root;
    }
}
