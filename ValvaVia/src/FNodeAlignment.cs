/*
 * Plain holder for a node's size, offset and dock side, used to override a dialog button's default
 * placement.
 */
using UnityEngine;

public class FNodeAlignment {
	public Vector2 Size;
	public Vector2 Offset;
	public FNode.InnerDock Dock;
}
