/*
 * Arranges scroll list items in one top-down column that scrolls only along y, with an optional
 * vertical scrollbar docked to the right edge. LayoutListContents stacks each item under the
 * previous one inside the scrolled node. GetScrollToItemY repeats the same stacking sum to find an
 * item's span, so both must agree on margins and per-item sizes. ScrollToIndex jumps to that
 * position and clears drag, glide and velocity state so no leftover momentum moves the list
 * afterwards.
 */
using System.Linq;
using UnityEngine;

public class FUIScrollListVertical : FUIScrollList
{
    public FUIScrollListVertical (string name, Vector2 defaultListSize, float defaultItemHeight, bool allocateScrollBar = true)
        : base(name, defaultListSize, new Vector2(defaultListSize.x, defaultItemHeight))
    {
        ItemMargin = Vector2.zero;
		ClipToExtents = true;
        // Only y scrolling is enabled, which is why the left and right button handlers below are
        // empty.
        CanScrollX = false;
        CanScrollY = true;

        if (allocateScrollBar)
        {
            mScrollbar = new FUIScrollbar(name + ".scrollbar", FUIScrollbar.Orientations.Vertical, this);
            mScrollbar.SetParent(this);
            // The scrollbar spans the list's full height, and its right side is aligned to the
            // list's right side.
            mScrollbar.DockCustom(this, HorizSide.Right, 0, this, HorizSide.Right, 0, this, VertSide.Top, 0, this, VertSide.Bottom, 0);
        }
    }

    protected override void HandleUpdate ()
	{
		base.HandleUpdate ();
        // In the mobile style the bar shows only while dragging or while gliding faster than the
        // fade-out threshold; in any other style it is always shown.
        if (mScrollbar != null) mScrollbar.ShouldBeVisible = !mScrollbar.MobileScrollbarStyle || (mDragging || Mathf.Abs(mVelocity.y) > cBeginFadeoutMinGlideVelocity);

		MarkDirtyRecursive();
	}

	public override void HandleScrollWheelEvent(float deltaTime, FScrollWheelEvent e)
	{
		if (e == null) return;

		// Wheel events are consumed only when the pointer is over this list's collider, so events
		// elsewhere stay free for other nodes. Each call consumes at most one direction and
		// scrolls a fixed 20 units.
		bool touching = FInputManager.Instance.TestColliderTouchAtCurrentMousePosition(mCollider, false);

		// Scroll up
		if (touching && e.ConsumeMatchingScrollWheelEvent(this, FScrollWheelEvent.Dir.Up))
		{
			ScrollUp(20);
			return;
		}
		
		// Scroll down
		else if (touching && e.ConsumeMatchingScrollWheelEvent(this, FScrollWheelEvent.Dir.Down))
		{
			ScrollDown(20);
			return;
		}
	}

    public override void UpdateSizes(Vector2 listSize, Vector2 defaultItemSize, Vector2 scrollbarSize)
    {
        base.UpdateSizes(listSize, defaultItemSize, scrollbarSize);
        if (mScrollbar != null)
        {
            mScrollbar.UpdateSize(scrollbarSize);
        }
    }

    public override void LayoutListContents(bool layoutItems = true, bool layoutInColums = false)
    {
        // position collider but only use it for scrollwheel testing and menu navigation
        mCollider.ExpandToFill(this, 0, 0);

        // Update component physical sizes.
        mNodeToScroll.Position = Vector2.zero;
        
        // Running offset: for items 40 and 60 tall with a y margin of 10, item 0 sits at 0 and
        // item 1 at -50, and y ends at 110.
        float y = 0;
        for (int i = 0; i < mListItems.Count; ++i)
        {
            if (i > 0) y += ItemMargin.y; 

            FUIScrollListItem item = mListItems[i];
            Vector2 curItemSize = item.HasCustomItemSize ? item.ItemSize : mDefaultListItemSize;
            item.DockInside(mNodeToScroll, FNode.InnerDock.TopLeft, curItemSize, 0, -y);
            y += curItemSize.y;
        }
        // The scrolled node is never shorter than the list, so with the sizes above and a list
        // height of 300 it stays 300 tall.
        mNodeToScroll.DockInside(this, FNode.InnerDock.TopLeft, mDefaultListSize.x, Mathf.Max(mDefaultListSize.y, y), 0, 0);

        if (mScrollbar != null)
        {
            mScrollbar.Layout();
            mScrollbar.DockInside(this, FNode.InnerDock.Right, mScrollbarSize, 0, 0);
        }

		MarkDirtyRecursive();
    }

    public float GetScrollToItemY(int index, bool centerItem)
    {
        float topY = 0;
        float localY = 0;
        float bottomY = 0;
        float scrollToY = 0;

        Vector2 itemSize = mDefaultListItemSize;
        // With no item at this index all offsets stay 0, and the result is 0 clamped to the scroll
        // range.
        if (GetItem(index) != null)
        {
            float localPosition = 0;
            int count = mListItems.Count;
            if (index >= 0 && index < count)
            {
                // Same stacking sum as LayoutListContents: with heights 40 and 60 and a margin of
                // 10, index 1 gives top 50, bottom 110 and midpoint 80.
                for (int i = 0; i < count; ++i)
                {
                    if (i > 0) localPosition += ItemMargin.y; 
            
                    FUIScrollListItem item = mListItems[i];
                    itemSize = item.HasCustomItemSize ? item.ItemSize : mDefaultListItemSize;
                    if (i == index)
                    {
                        topY = localPosition;
                        bottomY = localPosition + itemSize.y;
                        localY = (topY + bottomY) / 2f;
                        break;
                    }
                    localPosition += itemSize.y;
                }
            }

            // Both cases subtract half of ScrollNodeHeight. With a height of 200, centering gives
            // 80 - 100 = -20, and the non-centered case uses the bottom edge to give 110 - 100 =
            // 10.
            float localHeight = ScrollNodeHeight / 2f;

            // Y should center the item in view
            if (centerItem)
            {
                scrollToY = localY - localHeight;
            }
            // Y should scroll just far enough so that the item is in view
            else
            {
                scrollToY = bottomY - localHeight;
            }
        }
        // Clamping keeps items near either end from asking for a position past the list's scroll
        // limits.
        return Mathf.Clamp(scrollToY, GetMinScrollY(), GetMaxScrollY());
    }

    public override void ScrollToIndex(int index, bool center = true)
    {
        if (GetItem(index) != null)
        {
            float scrollToY = GetScrollToItemY(index, center);
            SetScrollPosition(ScrollPosition.x, scrollToY);
            // Clearing motion stops a running glide from carrying the list away from the position
            // it just jumped to.
            mGliding = false;
            mDragging = false;
            mVelocityEntries.Clear();
            mVelocity.Set(0, 0);
        }
    }

    public override void ScrollUpButton(bool animate)
    {
        // Button steps are half the default item height, for example 30 units when the default
        // height is 60.
        ScrollUp(mDefaultListItemSize.y / 2, animate);
    }
    public override void ScrollDownButton (bool animate)
    {
        ScrollDown(mDefaultListItemSize.y / 2, animate);
    }

    public override void ScrollLeftButton(bool animate)
    {
    }
    public override void ScrollRightButton(bool animate)
    {
    }

    private FUIScrollbar mScrollbar;
}
