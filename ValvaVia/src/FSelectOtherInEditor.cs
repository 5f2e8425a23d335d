using UnityEngine;

/// <summary>
/// This script can be attached to any game object and will let you select a different
/// object if you click on this one.  For example, you can attach this to empty game objects
/// that have collision to make selection easier.
/// </summary>
public class FSelectOtherInEditor : MonoBehaviour
{
    /// <summary>
    /// The object to select in the editor when this one is clicked.
    /// </summary>
    public GameObject SelectInstead;
}
