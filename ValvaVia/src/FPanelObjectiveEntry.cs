/*
 * One row for a single objective state: an icon, a progress label, and a done badge. The row takes
 * its size from Layout. Each Update call re-reads the state's progress text and values. The badge
 * is created unattached and is attached only when Update finds that the end value has been
 * reached.
 */
using System;
using UnityEngine;

public class FPanelObjectiveEntry : FNode
{
	protected FSlicedSprite mBackground;
	protected FSprite mIcon;
	protected FSprite mDoneIcon;
	protected FLabel mProgress;

	protected FMapObjectiveState mState;

	public Vector2 Size { get; protected set; }

	public FPanelObjectiveEntry(string name, FMapObjectiveState state)
		: base(name)
	{
		mState = state;
		mBackground = new FSlicedSprite(Name + ".Background", "BlackSquare.png");
		mBackground.SetParent(this);

		mIcon = new FSprite(Name + ".Icon", state.Icon);
		mIcon.SetParent(this);

		// Not attached here; Update attaches it once the objective is complete.
		mDoneIcon = new FSprite(Name + ".DoneIcon", "BlackSquare.png");

		mProgress = new FLabel(
			Name + ".Progress",
			"DefaultStyle",
			state.Progress,
			28.0f
			);
		mProgress.Color = FColorNames.Get("UI.Detail");
		mProgress.Justify(Sides.Center, Sides.Bottom);
		mProgress.SetParent(this);
	}

	public void Layout(Vector2 size)
	{
		Size = size;

		// The icon is a square with the row's height. For the 170x72 size used by
		// FPanelObjectives, the icon is 72x72, the progress label is 98x72, and the background is
		// 170x64.
		Vector2 iconSize = new Vector2(size.y, size.y);
		Vector2 doneIconSize = new Vector2(48, 48);
		Vector2 progressSize = new Vector2(size.x - iconSize.x, size.y);

		mBackground.DockInside(this, InnerDock.Center, new Vector2(size.x, size.y - 8), 0, 0);
		mIcon.DockInside(this, InnerDock.Left, iconSize, 0, 0);
		mDoneIcon.DockInside(mIcon, InnerDock.BottomRight, doneIconSize, 0, 0);
		mProgress.DockOutside(mIcon, OuterDock.Right, progressSize, 0, 0);
	}

	public void Update()
	{
		mProgress.Text = mState.Progress;
		int currentValue = mState.CurrentValue;
		int endValue = mState.EndValue;

		// The value counts toward the end value from the initial one, up or down, so the check
		// holds once the current value has reached the end value from that side.
		if (mState.InitialValue <= endValue ? currentValue >= endValue : currentValue <= endValue)
		{
			// Once attached, the badge is never removed here, even if the value later moves back.
			mDoneIcon.SetParent(this);
		}
	}
}
