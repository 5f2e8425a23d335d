/*
 * Implements a scrollbar bound to an FUIScrollList. It is made of a gutter sprite with a draggable
 * thumb, plus up/down (left/right when horizontal) arrow buttons when the mobile style is off.
 * HandleUpdate runs every frame while the node is on stage. It applies held-button and gamepad
 * scrolling, and when the list's scroll position or content size changes, or a refresh is flagged,
 * it dims end buttons and resizes and repositions the thumb. Dragging the thumb works in reverse,
 * turning the thumb position into a scroll percentage, and pressing the gutter beside the thumb
 * pages by one visible height or width. UpdateSize sets the part sizes and lays them out.
 */
using System;
using UnityEngine;

public class FUIScrollbar : FNode
{
	public enum Orientations
	{
		Vertical,
		Horizontal
	}

	private const string cDefaultGutterSprite = "ScrollBarGutter.png";

	private const string cDefaultThumbSprite = "ScrollBarPip.png";

	private const string cDefaultButtonUpSprite = "ScrollArrowUp.png";

	private const string cDefaultButtonDownSprite = "ScrollArrowDown.png";

	private const string cDefaultButtonLeftSprite = "ScrollArrowLeft.png";

	private const string cDefaultButtonRightSprite = "ScrollArrowRight.png";

	private const float cScrollBarFadeInDuration = 0.25f;

	private const float cScrollBarFadeOutDuration = 1f;

	private static readonly Color cDefaultGutterColor = new Color(1f, 1f, 1f, 0.8f);

	/// <summary>
	/// May be null; every handler that scrolls checks it first.
	/// </summary>
	protected FUIScrollList mList;

	protected FUICollider mGutterCollider;

	/// <summary>
	/// Forces the next HandleUpdate to refresh buttons and thumb even if nothing changed. It is set
	/// on entering the stage and after each button scroll step.
	/// </summary>
	protected bool mUpdateButtons;

	protected FUIButton mButtonUp;

	protected FUIButton mButtonDown;

	protected FUIButton mThumb;

	protected FSlicedSprite mGutter;

	/// <summary>
	/// While true, HandleUpdate leaves the thumb where the drag placed it.
	/// </summary>
	protected bool mDragging;

	/// <summary>
	/// Set when an arrow button is tapped and cleared on release or cancel; while set, HandleUpdate
	/// repeats the scroll step every frame.
	/// </summary>
	protected bool mScrollingUp;

	protected bool mScrollingDown;

	protected const float cValueChangeInterval = 0f;

	protected Color mButtonDisabledColor = new Color(0.3f, 0.3f, 0.3f);

	protected Vector2 mSize = Vector2.zero;

	/// <summary>
	/// Snapshot of the list's state from the last refresh, compared in HandleUpdate to skip work
	/// when nothing moved.
	/// </summary>
	protected Vector2 mLastScrollPosition = Vector2.zero;

	protected Vector2 mLastScrollNodeSize = Vector2.zero;

	/// <summary>
	/// Point inside the thumb where the press landed, subtracted during drags so the thumb does not
	/// jump to the pointer.
	/// </summary>
	protected Vector2 mDragOffset = new Vector2(0f, 0f);

	protected DateTime mValueChangeCooldown = DateTime.MinValue;

	/// <summary>
	/// Right-stick values stored by HandleGamepadEvent and read and reset by HandleUpdate each
	/// frame.
	/// </summary>
	protected Vector2 mNav = Vector2.zero;

	public Color ButtonDisabledColor
	{
		get
		{
			return mButtonDisabledColor;
		}
		set
		{
			mButtonDisabledColor = value;
		}
	}

	public Orientations Orientation { get; protected set; }

	public bool IsVertical => Orientation == Orientations.Vertical;

	public bool IsHorizontal => Orientation == Orientations.Horizontal;

	public bool MobileScrollbarStyle { get; protected set; }

	public FUIScrollList List => mList;

	public Vector2 ButtonSize { get; protected set; }

	public Vector2 GutterSize { get; protected set; }

	public Vector2 ThumbSize { get; protected set; }

	public bool AnimateButtonScroll { get; set; }

	public bool ShouldBeVisible { get; set; }

	public FUIScrollbar(string name, Orientations orientation, FUIScrollList list)
		: base(name)
	{
		Orientation = orientation;
		mList = list;
		// Set to false just above, so the constructor always builds the gutter collider and both
		// arrow buttons.
		MobileScrollbarStyle = false;
		mGutter = new FSlicedSprite("ScrollBarGutter.png");
		mGutter.SetParent(this);
		mGutter.Color = cDefaultGutterColor;
		if (!MobileScrollbarStyle)
		{
			mGutterCollider = new FUICollider("GutterCollider", false);
			mGutterCollider.SetParent(mGutter);
			mGutterCollider.AddSignalPress(HandleGutterPress);
			mGutterCollider.ExpandToFill(mGutter);
		}
		AnimateButtonScroll = true;
		if (!MobileScrollbarStyle)
		{
			// For a horizontal bar the "up" button scrolls left and the "down" button scrolls
			// right.
			mButtonUp = new FUIButton(base.Name + "ButtonUp");
			mButtonUp.SetParent(this);
			if (IsVertical)
			{
				mButtonUp.SetBackground("ScrollArrowUp.png");
			}
			else
			{
				mButtonUp.SetBackground("ScrollArrowLeft.png");
			}
			mButtonUp.AddHandleTap(HandleButtonUp);
			mButtonDown = new FUIButton(base.Name + "ButtonDown");
			mButtonDown.SetParent(this);
			if (IsVertical)
			{
				mButtonDown.SetBackground("ScrollArrowDown.png");
			}
			else
			{
				mButtonDown.SetBackground("ScrollArrowRight.png");
			}
			mButtonDown.AddHandleTap(HandleButtonDown);
			mButtonUp.AddHandleRelease(HandleButtonRelease);
			mButtonUp.AddHandleCancel(HandleButtonCancel);
			mButtonDown.AddHandleRelease(HandleButtonRelease);
			mButtonDown.AddHandleCancel(HandleButtonCancel);
		}
		mThumb = new FUIButton(base.Name + "Thumb");
		// Equal pressed and normal scales keep the thumb the same size while it is grabbed.
		mThumb.ScalePressed = Vector2.one;
		mThumb.ScaleNormal = Vector2.one;
		// The thumb is a child of the gutter, so it is docked and moved within the gutter's
		// bounds.
		mThumb.SetParent(mGutter);
		mThumb.SetBackground("ScrollBarPip.png");
		mThumb.AddHandleTap(HandleThumbTap);
		mThumb.AddHandleMove(HandleThumbMove);
		mThumb.AddHandleRelease(HandleThumbRelease);
		mThumb.AddHandleCancel(HandleThumbCancel);
		if (MobileScrollbarStyle)
		{
			mThumb.Collider.Enabled = false;
		}
		mThumb.DisableRenderLayerSharingRecursive();
	}

	public void UpdateSize(Vector2 size)
	{
		mSize = size;
		if (MobileScrollbarStyle)
		{
			if (IsVertical)
			{
				// In the mobile style a vertical button is twice as tall as it is wide, and the
				// gutter takes the whole size.
				ButtonSize = new Vector2(mSize.x, mSize.x * 2f);
			}
			else
			{
				ButtonSize = new Vector2(mSize.y, mSize.y);
			}
			GutterSize = new Vector2(mSize.x, mSize.y);
			ShouldBeVisible = false;
		}
		else
		{
			if (IsVertical)
			{
				ButtonSize = new Vector2(mSize.x, mSize.x);
				// Buttons are squares of the bar's width and the gutter gets the rest, e.g. a
				// 20x300 bar gives 20x20 buttons and a 20x260 gutter. The thumb starts at the
				// button size until HandleUpdate resizes it.
				GutterSize = new Vector2(mSize.x, mSize.y - ButtonSize.y * 2f);
			}
			else
			{
				ButtonSize = new Vector2(mSize.y, mSize.y);
				GutterSize = new Vector2(mSize.x - ButtonSize.x * 2f, mSize.y);
			}
			ShouldBeVisible = true;
		}
		ThumbSize = ButtonSize;
		Layout();
	}

	public void Layout()
	{
		if (mGutter != null)
		{
			mGutter.DockInside(this, InnerDock.Middle_Center, GutterSize);
		}
		if (IsVertical)
		{
			if (mButtonUp != null)
			{
				mButtonUp.DockInside(this, InnerDock.Top_Center, ButtonSize);
			}
			if (mButtonDown != null)
			{
				mButtonDown.DockInside(this, InnerDock.Bottom_Center, ButtonSize);
			}
		}
		else
		{
			if (mButtonUp != null)
			{
				mButtonUp.DockInside(this, InnerDock.Middle_Left, ButtonSize);
			}
			if (mButtonDown != null)
			{
				mButtonDown.DockInside(this, InnerDock.Middle_Right, ButtonSize);
			}
		}
		if (mThumb != null)
		{
			mThumb.DockInside(mGutter, InnerDock.Middle_Center, ThumbSize);
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Removing first keeps the handler from being registered twice when the node is added to
		// the stage again.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);
		mUpdateButtons = true;
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}

	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
		// One match stores the stick value on that axis; the other match resets that axis to zero.
		if (e.ConsumeMatchingGamepadEvent(this, FGamepadInput.RightStickX, true, false))
		{
			mNav.x = e.Val;
		}
		else if (e.ConsumeMatchingGamepadEvent(this, FGamepadInput.RightStickX, false, true))
		{
			mNav.x = 0f;
		}
		else if (e.ConsumeMatchingGamepadEvent(this, FGamepadInput.RightStickY, true, false))
		{
			mNav.y = e.Val;
		}
		else if (e.ConsumeMatchingGamepadEvent(this, FGamepadInput.RightStickY, false, true))
		{
			mNav.y = 0f;
		}
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (mList == null)
		{
			return;
		}
		if (MobileScrollbarStyle)
		{
			if (ShouldBeVisible && base.Alpha < 1f)
			{
				// Fades in over 0.25 seconds and out over 1 second, by adding deltaTime divided by
				// the duration and clamping to 0..1.
				float alpha = Mathf.Min(base.Alpha + Time.deltaTime / 0.25f, 1f);
				base.Alpha = alpha;
			}
			else if (!ShouldBeVisible && base.Alpha > 0f)
			{
				float alpha2 = Mathf.Max(base.Alpha - Time.deltaTime / 1f, 0f);
				base.Alpha = alpha2;
			}
		}
		if (FInputManager.GamepadMode)
		{
			// Only the sign of the filtered axis is used, after a radial dead zone of 0.25.
			// Positive values call the up/left step and negative values call the down/right step,
			// once per frame.
			Vector2 vector = FInputManager.RadialDeadzoneFilter(mNav, 0.25f);
			if (!FUtil.Approximately(vector, Vector2.zero))
			{
				bool flag = IsVertical ? (vector.y > 0f) : (vector.x > 0f);
				bool flag2 = IsVertical ? (vector.y < 0f) : (vector.x < 0f);
				if (flag)
				{
					DoHandleButtonUp();
				}
				else if (flag2)
				{
					DoHandleButtonDown();
				}
			}
		}
		// Cleared every frame, so the stick keeps scrolling only while gamepad events keep setting
		// it.
		mNav = Vector2.zero;
		if (mScrollingUp)
		{
			DoHandleButtonUp();
		}
		else if (mScrollingDown)
		{
			DoHandleButtonDown();
		}
		// Only the axis matching the orientation is compared; if neither position nor content size
		// moved by more than Epsilon, the refresh is skipped.
		if (!mUpdateButtons)
		{
			if (IsVertical)
			{
				if (Mathf.Abs(mLastScrollPosition.y - mList.ScrollPosition.y) < Mathf.Epsilon && Mathf.Abs(mLastScrollNodeSize.y - mList.ScrollNodeHeight) < Mathf.Epsilon)
				{
					return;
				}
			}
			else if (Mathf.Abs(mLastScrollPosition.x - mList.ScrollPosition.x) < Mathf.Epsilon && Mathf.Abs(mLastScrollNodeSize.x - mList.ScrollNodeWidth) < Mathf.Epsilon)
			{
				return;
			}
		}
		mLastScrollPosition = mList.ScrollPosition;
		mLastScrollNodeSize.x = mList.ScrollNodeWidth;
		mLastScrollNodeSize.y = mList.ScrollNodeHeight;
		mUpdateButtons = false;
		if (mButtonUp != null)
		{
			// Arrow buttons are dimmed with ButtonDisabledColor when the list is already at that
			// end, and reset to white otherwise.
			if (IsVertical && mList.IsAtTop())
			{
				mButtonUp.Color = mButtonDisabledColor;
			}
			else if (IsHorizontal && mList.IsAtLeft())
			{
				mButtonUp.Color = mButtonDisabledColor;
			}
			else
			{
				mButtonUp.Color = Color.white;
			}
		}
		if (mButtonDown != null)
		{
			if (IsVertical && mList.IsAtBottom())
			{
				mButtonDown.Color = mButtonDisabledColor;
			}
			else if (IsHorizontal && mList.IsAtRight())
			{
				mButtonDown.Color = mButtonDisabledColor;
			}
			else
			{
				mButtonDown.Color = Color.white;
			}
		}
		if (IsVertical)
		{
			if (mThumb != null && mList.ScrollNodeHeight > 0f && !mDragging)
			{
				// The visible-to-content ratio decides the thumb. At 1 or more everything fits, so
				// the thumb fills the gutter and the bar hides. Otherwise the thumb length is the
				// ratio times the gutter length, but never shorter than the gutter is wide. For
				// example, Height 100, content 400 and gutter 260 give a 65-long thumb.
				float num = mList.Height / mList.ScrollNodeHeight;
				if (num >= 1f)
				{
					ThumbSize = new Vector2(ThumbSize.x, GutterSize.y);
					mThumb.DockInside(mGutter, InnerDock.Middle_Center, ThumbSize);
					base.Visible = false;
				}
				else
				{
					base.Visible = true;
					ThumbSize = new Vector2(ThumbSize.x, Mathf.Max(num * GutterSize.y, GutterSize.x));
					// Converts the clamped scroll position to a distance from the gutter top. With
					// the numbers above, num2 is -150. A scroll y of -150 gives 0 (thumb at top),
					// and 150 gives 300/400*260 = 195, so the thumb's bottom reaches 260.
					float num2 = (0f - (mList.ScrollNodeHeight - mList.Height)) / 2f;
					float num3 = (Mathf.Clamp(mList.ScrollPosition.y, mList.GetMinScrollY(), mList.GetMaxScrollY()) - num2) / mList.ScrollNodeHeight * GutterSize.y;
					mThumb.DockInside(mGutter, InnerDock.Top_Center, ThumbSize, 0f, 0f - num3);
				}
			}
		}
		else if (mThumb != null && mList.ScrollNodeWidth > 0f && !mDragging)
		{
			float num4 = mList.Width / mList.ScrollNodeWidth;
			if (num4 >= 1f)
			{
				ThumbSize = new Vector2(GutterSize.x, ThumbSize.y);
				mThumb.DockInside(mGutter, InnerDock.Middle_Center, ThumbSize);
				base.Visible = false;
			}
			else
			{
				base.Visible = true;
				// Mirrors the vertical case, but the offset is measured from the gutter's right
				// edge.
				ThumbSize = new Vector2(Mathf.Max(num4 * GutterSize.x, GutterSize.y), ThumbSize.y);
				float num5 = (0f - (mList.ScrollNodeWidth - mList.Width)) / 2f;
				float num6 = (Mathf.Clamp(mList.ScrollPosition.x, mList.GetMinScrollX(), mList.GetMaxScrollX()) - num5) / mList.ScrollNodeWidth * GutterSize.x;
				mThumb.DockInside(mGutter, InnerDock.Middle_Right, ThumbSize, 0f - num6);
			}
		}
		MarkDirtyRecursive();
	}

	protected void HandleButtonUp(FUIButton button, Vector2 localOffset)
	{
		mScrollingUp = true;
		DoHandleButtonUp();
	}

	protected void DoHandleButtonUp()
	{
		if (IsVertical)
		{
			if (mList != null && !mList.IsAtTop())
			{
				// Scrolls only when not already at that end; it plays the button sound and flags a
				// refresh.
				FApp.SoundManager.PlaySoundSet("UIButton");
				mList.ScrollUpButton(AnimateButtonScroll);
				mUpdateButtons = true;
			}
		}
		else if (mList != null && !mList.IsAtLeft())
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			mList.ScrollLeftButton(AnimateButtonScroll);
			mUpdateButtons = true;
		}
	}

	protected void HandleButtonDown(FUIButton button, Vector2 localOffset)
	{
		mScrollingDown = true;
		DoHandleButtonDown();
	}

	protected void DoHandleButtonDown()
	{
		if (IsVertical)
		{
			if (mList != null && !mList.IsAtBottom())
			{
				FApp.SoundManager.PlaySoundSet("UIButton");
				mList.ScrollDownButton(AnimateButtonScroll);
				mUpdateButtons = true;
			}
		}
		else if (mList != null && !mList.IsAtRight())
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			mList.ScrollRightButton(AnimateButtonScroll);
			mUpdateButtons = true;
		}
	}

	protected void HandleButtonRelease(FUIButton button)
	{
		mScrollingUp = false;
		mScrollingDown = false;
	}

	protected void HandleButtonCancel(FUIButton button)
	{
		mScrollingUp = false;
		mScrollingDown = false;
	}

	protected void HandleThumbTap(FUIButton button, Vector2 localOffset)
	{
		if (mList == null || mThumb == null)
		{
			return;
		}
		mDragOffset = localOffset;
		mDragging = true;
	}

	public void PageRight()
	{
		if (mList != null && !mList.IsAtRight())
		{
			// Pages by the list's full visible width (or height, for PageUp and PageDown).
			mList.ScrollRight(mList.Width, AnimateButtonScroll);
		}
	}

	public void PageLeft()
	{
		if (mList != null && !mList.IsAtLeft())
		{
			mList.ScrollLeft(mList.Width, AnimateButtonScroll);
		}
	}

	public void PageUp()
	{
		if (mList != null && !mList.IsAtTop())
		{
			mList.ScrollUp(mList.Height, AnimateButtonScroll);
		}
	}

	public void PageDown()
	{
		if (mList != null && !mList.IsAtBottom())
		{
			mList.ScrollDown(mList.Height, AnimateButtonScroll);
		}
	}

	protected void HandleGutterPress(FUICollider collider, FTouch touch)
	{
		if (!(mThumb != null))
		{
			return;
		}
		// The touch is taken into this node's local space and compared with the thumb's extents.
		// Above or right of the thumb pages up or right, below or left pages down or left, and on
		// the thumb it does nothing.
		Vector2 vector = GlobalToLocal(touch.Position);
		if (IsVertical)
		{
			if (vector.y > mThumb.Extents.yMax)
			{
				PageUp();
			}
			else if (vector.y < mThumb.Extents.yMin)
			{
				PageDown();
			}
		}
		else if (vector.x > mThumb.Extents.xMax)
		{
			PageRight();
		}
		else if (vector.x < mThumb.Extents.xMin)
		{
			PageLeft();
		}
	}

	protected void HandleThumbMove(FUIButton button, Vector2 localOffset)
	{
		if (mList == null || mThumb == null)
		{
			return;
		}
		if (!mDragging)
		{
			return;
		}
		if (IsVertical)
		{
			if (GutterSize.y < Mathf.Epsilon)
			{
				return;
			}
			// A minimum scroll of exactly 0 is treated as nothing to scroll and ends the drag.
			if (mList.GetMinScrollY() == 0f)
			{
				mDragging = false;
				return;
			}
		}
		else
		{
			if (GutterSize.x < Mathf.Epsilon)
			{
				return;
			}
			if (mList.GetMinScrollX() == 0f)
			{
				mDragging = false;
				return;
			}
		}
		// Pointer position in this node's space, less the grab offset.
		Vector2 vector = GlobalToLocal(button.LocalToGlobal(localOffset)) - mDragOffset;
		if (IsVertical)
		{
			// The thumb center is clamped so the thumb stays inside the gutter, e.g. gutter 260
			// and thumb 65 give a range of -97.5 to 97.5. The percentage is 0 at the top and 1 at
			// the bottom. The thumb is then docked from the top with offset y - num, which is 0 or
			// below.
			float num = GutterSize.y / 2f - ThumbSize.y / 2f;
			float num2 = 0f - GutterSize.y / 2f + ThumbSize.y / 2f;
			vector.x = 0f;
			vector.y = Mathf.Clamp(vector.y, num2, num);
			float num3 = 1f - (vector.y - num2) / (num - num2);
			mList.ScrollToPercentageY(num3);
			float yPos = vector.y - num;
			mThumb.DockInside(mGutter, InnerDock.Top_Center, ThumbSize, 0f, yPos);
		}
		else
		{
			float num4 = GutterSize.x / 2f - ThumbSize.x / 2f;
			float num5 = 0f - GutterSize.x / 2f + ThumbSize.x / 2f;
			vector.x = Mathf.Clamp(vector.x, num5, num4);
			vector.y = 0f;
			// Horizontally the left end maps to 0 and the right end to 1, and the thumb is docked
			// from the gutter's left edge.
			float num6 = (vector.x - num5) / (num4 - num5);
			mList.ScrollToPercentageX(num6);
			float xPos = vector.x - num5;
			mThumb.DockInside(mGutter, InnerDock.Middle_Left, ThumbSize, xPos);
		}
	}

	protected void HandleThumbRelease(FUIButton button)
	{
		mDragging = false;
	}

	protected void HandleThumbCancel(FUIButton button)
	{
		mDragging = false;
	}

	/// <summary>
	/// These overrides do nothing and do not call the base, so root-motion setup leaves this
	/// scrollbar and its children untouched.
	/// </summary>
	public override void SetRootMotionRecursive()
	{
	}

	public override void SetRootMotionRecursive(FNode refMotion)
	{
	}

	public override void SetRootMotionRecursiveThisAsRoot()
	{
	}
}
