/*
 * A plain record of per-instance data: the spawned base objects, the source prefab, the anchor
 * offset, animation definitions and a canonical size.
 */
using UnityEngine;

//----------------------------------------------------------------------------------------------

public class FGOTreeInstance
{
    public GameObject Base { get; set; }
    public GameObject NonHolderBase { get; set; }
    public GameObject BasePrefab { get; set; }
    public Vector3 AnchorOffset { get; set; }
    public Vector3 CanonicalSize { get { return mCanonicalSize; } set { mCanonicalSize = value; } }

    public FAnimDef AnimDef { get; set; }
    public FAnim2DDef Anim2DDef { get; set; }

    /// <summary>
    /// Starts at (1,1,1), and the CanonicalSize property reads and writes this same public field.
    /// </summary>
    public Vector3 mCanonicalSize = new Vector3( 1.0f, 1.0f, 1.0f );
}
