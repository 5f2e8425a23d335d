/*
 * Holds one stacked node with the size and offset that FNodeStack's layout methods use to dock it.
 */
using UnityEngine;

public class FStackEntry
{
	public FNode Node;
	public FNode.Sides Alignment;
	public Vector2 Size;
	public Vector2 Offset;

	public FStackEntry(FNode node, FNode.Sides alignment, Vector2 size, Vector2 offset)
	{
		Node = node;
		Alignment = alignment;
		Size = size;
		Offset = offset;
	}
}
