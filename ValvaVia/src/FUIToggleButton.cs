/*
 * A button whose checked state flips on each completed press, shown by swapping between two
 * foreground sprites in SetToggleVisibility. An optional text label is docked to one side of the
 * button's scaled contents. An extra collider over the label sends touches on it to the same
 * press, move, release and cancel handlers, so tapping the label toggles the button too. Touch
 * release and the gamepad Select button both flip Checked, which raises mHandleCheckedChanged only
 * when the value really changes.
 */
using System;
using System.Linq;
using UnityEngine;

// A toggle button changes its foreground sprite when it is selected.
// It shows the mForeground sprite while checked and the mForegroundUnchecked sprite while unchecked.
// You must set both using SetForeground and SetForegroundUnchecked.

public class FUIToggleButton : FUIButton
{

	public FUIToggleButton () : this("")
	{
		InitLabelCollider();
	}

	public FUIToggleButton (string name) : base (name)
	{
		// New toggles start checked.
		mChecked = true;
		InitLabelCollider();
	}

	protected void InitLabelCollider()
	{
		mLabelCollider = new FUICollider(Name + ".LabelCollider", false);
		mLabelCollider.AddSignalPress (HandleTouchBegin);
		mLabelCollider.AddSignalMove (HandleTouchMove);
		mLabelCollider.AddSignalRelease (HandleTouchRelease);
		mLabelCollider.AddSignalCancel (HandleTouchCancel);
		mLabelCollider.ReleaseActivationDistance = 150;
	}

	public bool Checked { 
		get { return mChecked; } 
		set {
			// Setting the current value again does nothing and raises no event.
			if (mChecked == value) return;
			mChecked = value;
			
			SetToggleVisibility();
			
			if (mHandleCheckedChanged != null) mHandleCheckedChanged(this);
		}
	}
	
	public void SetText(string text, string font, float pointSize, float width, bool labelOnLeft, float offset)
	{
		base.SetText(text, font, pointSize, 3);

		mLabelOnLeft = labelOnLeft;
		mSetTextOffset = offset;
		mSetTextWidth = width;

		UpdateFormatting(mLabelOnLeft, mSetTextOffset, mSetTextWidth);

		// The label collider is reattached to the label and resized to it each time the text is
		// set, so it follows the label's current extent.
		if (mLabelCollider != null)
		{
			mLabelCollider.Unparent();
			mLabelCollider.SetParent (mLabel);
			mLabelCollider.ExpandToFill(mLabel, 0, 0);
		}
	}

	private void UpdateFormatting(bool labelOnLeft, float offset, float width)
	{
		if (labelOnLeft)
		{
            // On the left, the label spans width units and ends offset from the contents' left
            // side. On the right, its near side is offset from the contents' right side and its
            // far side is width + offset from it, so a width of 200 and an offset of 10 cover 10
            // to 210.
            mLabel.DockCustom(mScalableContents, HorizSide.Left, -width + offset, mScalableContents, HorizSide.Left, offset, mScalableContents, VertSide.Top, 0, mScalableContents, VertSide.Bottom, 0);
		}
		else
		{
			mLabel.DockCustom (mScalableContents, HorizSide.Right, offset, mScalableContents, HorizSide.Right, width + offset, mScalableContents, VertSide.Top, 0, mScalableContents, VertSide.Bottom, 0);
		}
	}
	
	public void SetTextColor (Color col)
	{
		mLabel.Color = col;
	}
	public void SetForegroundUnchecked (string foreground)
	{
		if (!string.IsNullOrEmpty (foreground)) {
			if (mForegroundUnchecked == null){
				mForegroundUnchecked = new FSlicedSprite (foreground);
				mForegroundUnchecked.SetParent (mScalableContents);
				mForegroundUnchecked.ExpandToFill (mScalableContents, 0, 0);
			} else {
				mForegroundUnchecked.SetSprite (foreground);
			}
			
			// The unchecked sprite takes the normal foreground color, and its visibility is synced
			// at once to the current state.
			mForegroundUnchecked.Color = ForegroundColorNormal;
			SetToggleVisibility();
		}
	}

	public void SetToggleVisibility()
	{
		if (mChecked)
		{
			if (mForeground != null) mForeground.Visible = true;
			if (mForegroundUnchecked != null) mForegroundUnchecked.Visible = false;
		}
		else
		{
			if (mForeground != null) mForeground.Visible = false;
			if (mForegroundUnchecked != null) mForegroundUnchecked.Visible = true;
		}
	}
	
	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
		if (e == null) return;

		if (!IsCurrentSelectionNodeItem && !Futile.IsFocusNode(this)) return;
		
		// Select toggles the state and then reports a release to listeners, the same as a touch
		// release.
		if (e.ConsumeMatchingGamepadEvent(this, (int)FLogicalButton.Select, true, true))
		{
			Checked = !Checked;
			SetToggleVisibility();
			CheckHandleRelease();
			return;
		}
	}
	
	public override void HandleTouchBegin(FUICollider button, FTouch touch) {
		if (mEnabled) {
			// Any running scale and color tweens are stopped before the pressed tweens start, so
			// two tweens never drive the same property.
			mScalableContents.StopTweenActionsOfProperty("ScaleVector");
			mScalableContents.AddAction(new FEntityActionTweenPropertyToVector2(TweenTime, "ScaleVector", ScalePressed, GoEaseType.Linear));
			
			mScalableContents.StopTweenActionsOfProperty("Color");
			mScalableContents.AddAction(new FEntityActionTweenPropertyToColor(TweenTime, "Color", BackgroundColorPressed, GoEaseType.Linear));
			
			CheckHandleTap(touch);
		}
	}
	
	public override void HandleTouchRelease (FUICollider button, FTouch touch) {
		if (mEnabled) {
			// Every release while enabled flips the state, then tweens the look back to normal.
			Checked = !Checked;
			SetToggleVisibility();
			
			TweenToNormal();
			CheckHandleRelease();
		}
	}
	
	public override void HandleTouchCancel (FUICollider button, FTouch touch) {
		if (mEnabled) {
			// A cancel restores the look without toggling.
			TweenToNormal();
			CheckHandleCancel();
		}
	}
	
	protected override void TweenToNormal() {
		mScalableContents.StopTweenActionsOfProperty("ScaleVector");
		mScalableContents.AddAction(new FEntityActionTweenPropertyToVector2(TweenTime, "ScaleVector", ScaleNormal, GoEaseType.Linear));
		
		mScalableContents.StopTweenActionsOfProperty("Color");
		mScalableContents.AddAction(new FEntityActionTweenPropertyToColor(TweenTime, "Color", BackgroundColorNormal, GoEaseType.Linear));
	}
	
	protected event Action<FUIToggleButton> mHandleCheckedChanged;
	
	protected FSlicedSprite mForegroundUnchecked;
	protected bool mChecked;

	private bool mLabelOnLeft = false;
	private float mSetTextOffset = 0;
	private float mSetTextWidth = 0;
	private FUICollider mLabelCollider;
}
