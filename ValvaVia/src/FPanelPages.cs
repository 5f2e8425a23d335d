/*
 * Holds a horizontal page stack. Each Layout call empties the stack, sets a 16-unit gap between
 * items and centres the stack at the given size.
 */
using UnityEngine;

public class FPanelPages : FNode
{
	protected FNodeStack mPageStack;

	protected UnityEngine.Vector2 mSize;

	public UnityEngine.Vector2 Size { get { return mSize; } }

	public FPanelPages()
		: base("PanelPages")
	{
		mPageStack = new FNodeStack(
			Name + ".PageStack",
			FNodeStack.Modes.Horizontal,
			0
			);
		mPageStack.SetParent(this);
	}

	public void Layout(Vector2 size)
	{
		mSize = size;

		mPageStack.ClearStack(false);
		mPageStack.BetweenItemDefaultMargin = 16;

		mPageStack.DockInside(this, InnerDock.Center, size, 0, 0);
	}
}
