/*
 * A short-lived message near the bottom of the screen: a sliced-sprite dialog with a centered
 * label that fades in, holds, fades out and removes itself. Show lays out, sets alpha to zero and
 * queues one action sequence whose last step unparents the node. The caller only needs to attach
 * the toast and call Show.
 */
using UnityEngine;

internal class FNodeToast : FNode
{
	public static readonly Vector2 cDialogSize = new Vector2(386, 86);
	public static readonly Vector2 cDialogOffset = new Vector2(0, 32);

	protected static readonly Vector2 cToastTextSize = new Vector2(356, 32);
	protected static readonly Vector2 cToastTextOffset = new Vector2(0, 0);

	protected static readonly float cInTime = 0.5f;
	protected static readonly float cOutTime = 0.5f;
	protected static readonly float cLifespan = 2.0f;

	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FLabel mLabel;

	public FNodeToast(string text) : base("PageToast")
	{
		mDialog = new FNode("DialogRoot");
		mDialog.SetParent(this);

		mBackground = new FSlicedSprite("Background", "Dialog002.png");
		mBackground.SetParent(mDialog);

		mLabel = new FLabel("DefaultStyle", "", 24.0f, true, true, false);
		// The label's parent is the toast rather than the dialog node, but Layout docks it inside
		// the dialog so it sits centered over the background.
		mLabel.SetParent(this);

		mLabel.Text = text;
		mLabel.Justify(Sides.Center, Sides.Middle);
	}

	public void Layout()
	{
		mDialog.DockInside(this, InnerDock.Bottom, cDialogSize, cDialogOffset);
		mBackground.DockInside(mDialog, InnerDock.Bottom, cDialogSize, Vector2.zero);
		mLabel.DockInside(mDialog, InnerDock.Center, cToastTextSize, cToastTextOffset);
	}

	public void Show()
	{
		Layout();

		Alpha = 0.0f;

		// The toast stays visible for 0.5 s of fade-in, 2 s of hold and 0.5 s of fade-out, 3 s in
		// all, before the node unparents itself.
		FEntityActionSequence sequence = new FEntityActionSequence(
			new FEntityActionTweenPropertyToFloat(cInTime, "Alpha", 1.0f, GoEaseType.SineIn),
			new FEntityActionDelay(cLifespan, true),
			new FEntityActionTweenPropertyToFloat(cInTime, "Alpha", 0.0f, GoEaseType.SineOut),
			new FEntityActionCallMethod(delegate ()
			{
				Unparent();
			}, false
		    )
		);

		AddAction(sequence);
	}
}
