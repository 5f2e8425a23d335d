/*
 * Declares no members, and the empty menu path keeps it out of the Add Component menu.
 */
using UnityEngine;

[AddComponentMenu("")]
public class FUnitPlacementEditorVisual : MonoBehaviour
{
}
