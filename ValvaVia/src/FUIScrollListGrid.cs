/*
 * Arranges scroll-list items in a grid that scrolls along one axis, optionally split into
 * fixed-size pages. LayoutListContents does the core work. It docks each item at a computed offset
 * inside the scrolled node, records those offsets and the origin of each page, sizes the scrolled
 * node, and derives MaxItemsPerRow. Page scrolling, index scrolling and directional navigation all
 * read that recorded state, so they give empty or stale results until a layout has run. Pagination
 * also drives memory use: items on the current page are allocated on demand, neighbouring pages
 * are preloaded one item at a time, and distant pages are released.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Content coordinates grow rightward in x and downward as decreasing y, with the first item's
/// top-left at ItemInitPositionOffset.
/// </summary>
public class FUIScrollListGrid : FUIScrollList
{
    public enum Orientations
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// Fixed by the constructor. It chooses the scroll axis, where new pages are placed (below for
    /// vertical, to the right for horizontal) and which side the scrollbar docks to.
    /// </summary>
    public Orientations Orientation { get; protected set; }

    public bool IsVertical
    {
        get
        {
            return Orientation == Orientations.Vertical;
        }
    }

    public bool IsHorizontal
    {
        get
        {
            return Orientation == Orientations.Horizontal;
        }
    }

    protected FUIScrollbar mScrollbar;
    public FUIScrollbar Scrollbar
    {
        get
        {
            return mScrollbar;
        }
    }
    /// <summary>
    /// Top-left offset of each item from the last layout, in the same order as the item list, with
    /// y decreasing going down.
    /// </summary>
    protected List<Vector2> mLayoutOffsets = new List<Vector2>();
    /// <summary>
    /// Origin of each page. Index 0 is ItemInitPositionOffset, and later pages start at whole
    /// multiples of the default list size. Entries beyond the first are added only when paginated
    /// layout overflows a page.
    /// </summary>
    protected List<Vector2> mPageOffsets = new List<Vector2>();
    /// <summary>
    /// Item indices after which layout forces a new row, or a new column in column mode. They
    /// survive relayouts until ClearLineBreaks.
    /// </summary>
    protected List<int> mLineBreaks = new List<int>();
    /// <summary>
    /// Starting position of the first item. It applies only to page 0, since new pages reset to
    /// multiples of the list size.
    /// </summary>
    public Vector2 ItemInitPositionOffset = Vector2.zero;
    /// <summary>
    /// Set by UpdateSizes and never cleared here.
    /// </summary>
    protected bool mSizesSet;
    public bool SizesSet
    {
        get
        {
            return mSizesSet;
        }
    }
    /// <summary>
    /// One-shot callbacks: each is invoked on the next matching wheel event over the list and then
    /// cleared.
    /// </summary>
    public System.Action ScrollUpAction { get; set; }
    public System.Action ScrollDownAction { get; set; }

    /// <summary>
    /// Starts unpaginated with a zero list size; real sizes arrive through UpdateSizes. Scrolling
    /// is locked to the orientation's axis, and the optional scrollbar is a child node named after
    /// the list.
    /// </summary>
    public FUIScrollListGrid(string name, Orientations orientation, bool allocateScrollbar = true) : base(name, Vector2.zero, Vector2.zero)
    {
        Orientation = orientation;
        mPaginated = false;
        NumberPages = 0;
        CurrentPage = 0;
        PageSize = Vector2.zero;
        ClipToExtents = true;
        if (Orientation == Orientations.Vertical)
        {
            CanScrollX = false;
            CanScrollY = true;
        }
        else
        {
            CanScrollX = true;
            CanScrollY = false;
        }
        if (allocateScrollbar)
        {
            if (Orientation == Orientations.Vertical)
            {
                mScrollbar = new FUIScrollbar(name + ".Scrollbar", FUIScrollbar.Orientations.Vertical, this);
                mScrollbar.SetParent(this);
            }
            else
            {
                mScrollbar = new FUIScrollbar(name + ".Scrollbar", FUIScrollbar.Orientations.Horizontal, this);
                mScrollbar.SetParent(this);
            }
        }
    }

    /// <summary>
    /// Marks the most recently added item as the end of its row, so call it right after adding that
    /// item. With no items it records -1, which layout never matches.
    /// </summary>
    public void AddLineBreak()
    {
        mLineBreaks.Add(NumberItems - 1);
    }

    public void ClearLineBreaks()
    {
        mLineBreaks.Clear();
    }

    protected bool mPaginated;
    public bool Paginated
    {
        get
        {
            return mPaginated;
        }
        set
        {
            SetPaginated(value, false);
        }
    }

    /// <summary>
    /// Paginated lists disable free dragging, and swiping between pages is enabled only when both
    /// arguments are true. Page boundaries are recomputed only by the next LayoutListContents.
    /// </summary>
    public void SetPaginated(bool v, bool scrollToChangePage = false)
    {
        mPaginated = v;
        mAllowDragging = !mPaginated;
        mScrollToChangePage = mPaginated && scrollToChangePage;
    }
    public int NumberPages { get; protected set; }
    /// <summary>
    /// Largest count of consecutive items sharing a row, computed at the end of layout; it is 0
    /// until then.
    /// </summary>
    public int MaxItemsPerRow { get; protected set; }
    public int CurrentPage { get; protected set; }

    /// <summary>
    /// Returns the outer size needed for an exact grid, with margins only between cells, plus the
    /// scrollbar's button thickness across the scroll axis. Example for a vertical list without a
    /// scrollbar, 3 columns of 100 with margin 10: 3*100 + 2*10 = 320 wide. Non-positive counts
    /// return zero.
    /// </summary>
    public Vector2 CreateSize(int numberRows, int numberColumns, Vector2 itemSize, Vector2 itemMargin)
    {
        if (numberRows <= 0 || numberColumns <= 0)
        {
            return Vector2.zero;
        }
        Vector2 re = Vector2.zero;
        re.x = numberColumns * itemSize.x + (numberColumns - 1) * itemMargin.x;
        re.y = numberRows * itemSize.y + (numberRows - 1) * itemMargin.y;
        if (mScrollbar != null)
        {
            if (Orientation == Orientations.Vertical)
            {
                re.x += mScrollbar.ButtonSize.x;
            }
            else
            {
                re.y += mScrollbar.ButtonSize.y;
            }
        }
        return re;
    }

    /// <summary>
    /// Shrinks a maximum size to whole cells. The scrollbar thickness is taken off, cells are added
    /// while the running size plus one cell (both floored) fits, a margin goes before every cell
    /// but the first, and the thickness is added back. Example without a scrollbar, maximum 330,
    /// cell 100, margin 10: 100, 210, 320, then the 420 check fails, giving 320.
    /// </summary>
    public Vector2 CreateSize(Vector2 maximumSize, Vector2 itemSize, Vector2 itemMargin)
    {
        if (mScrollbar != null)
        {
            if (Orientation == Orientations.Vertical)
            {
                maximumSize.x -= mScrollbar.ButtonSize.x;
            }
            else
            {
                maximumSize.y -= mScrollbar.ButtonSize.y;
            }
        }
        Vector2 re = Vector2.zero;
        while (Mathf.FloorToInt(re.x + itemSize.x) <= Mathf.FloorToInt(maximumSize.x))
        {
            if (re.x > Mathf.Epsilon)
            {
                re.x += itemMargin.x;
            }
            re.x += itemSize.x;
        }
        while (Mathf.FloorToInt(re.y + itemSize.y) <= Mathf.FloorToInt(maximumSize.y))
        {
            if (re.y > Mathf.Epsilon)
            {
                re.y += itemMargin.y;
            }
            re.y += itemSize.y;
        }
        if (mScrollbar != null)
        {
            if (Orientation == Orientations.Vertical)
            {
                re.x += mScrollbar.ButtonSize.x;
            }
            else
            {
                re.y += mScrollbar.ButtonSize.y;
            }
        }
        return re;
    }

    /// <summary>
    /// Converts a direction into an index delta for moving the selection, treating index i as
    /// column i % MaxItemsPerRow of row i / MaxItemsPerRow. Horizontal parts step by one within the
    /// row and vertical parts by a whole row. Diagonals combine both, and a blocked part
    /// contributes nothing. Returns 0 before any layout, while MaxItemsPerRow is 0.
    /// </summary>
    public int GetDeltaIndexForInputDir(FInputManager.InputDir dir, int currentIndex)
    {
        int re = 0;
        if (MaxItemsPerRow > 0)
        {
            int currentColumn = currentIndex % MaxItemsPerRow;
            // Number of items in a partial last row, or 0 when the last row is full.
            int leftoverItems = (ListItems.Count % MaxItemsPerRow);

            bool isUp = (dir == FInputManager.InputDir.Up || dir == FInputManager.InputDir.UpRight || dir == FInputManager.InputDir.UpLeft);
            bool isDown = (dir == FInputManager.InputDir.Down || dir == FInputManager.InputDir.DownLeft || dir == FInputManager.InputDir.DownRight);
            bool isLeft = (dir == FInputManager.InputDir.Left || dir == FInputManager.InputDir.UpLeft || dir == FInputManager.InputDir.DownLeft);
            bool isRight = (dir == FInputManager.InputDir.Right || dir == FInputManager.InputDir.UpRight || dir == FInputManager.InputDir.DownRight);

            if (isLeft && currentColumn > 0)
            {
                re--;
            }
            else if (isRight && currentColumn < MaxItemsPerRow - 1)
            {
                re++;
            }

            if (isUp && currentIndex >= MaxItemsPerRow)
            {
                re -= MaxItemsPerRow;
            }
            else if (isDown && currentIndex < ListItems.Count - MaxItemsPerRow)
            {
                re += MaxItemsPerRow;
            }
            else if (isDown && leftoverItems > 0 && currentIndex < ListItems.Count - leftoverItems)
            {
                re += MaxItemsPerRow;
            }
        }
        return re;
    }

    /// <summary>
    /// Records that sizes have been supplied, lets the base store them, then resizes the scrollbar
    /// to the new scrollbar size.
    /// </summary>
    public override void UpdateSizes(Vector2 listSize, Vector2 defaultItemSize, Vector2 scrollbarSize)
    {
        mSizesSet = true;
        base.UpdateSizes(listSize, defaultItemSize, scrollbarSize);
        if (mScrollbar != null)
        {
            mScrollbar.UpdateSize(scrollbarSize);
        }
    }

    /// <summary>
    /// Layout the items in the list and calculate their positions relative to each other.
    /// </summary>
    public override void LayoutListContents(bool layoutItems = true, bool layoutInColums = false)
    {
        mCollider.ExpandToFill(this);
        InitScrollPosition();

        //layout the children
        if (layoutItems)
        {
            // Items lay themselves out before being positioned; pass false when only their
            // positions need to change.
            for (int i = 0; i < mListItems.Count; ++i)
            {
                mListItems[i].Layout();
            }
        }

        //calculate layout
        //defined how much space each item takes up, and where it should be positioned relative to its container
        mLayoutOffsets.Clear();
        mPageOffsets.Clear();

        //positions we will assign to the items
        float nextYMax = 0.0f;
        float nextXMax = 0.0f;
        Vector2 pos = ItemInitPositionOffset;
        // Extent of the content found so far. x grows rightward, and in row mode y tracks the
        // lowest (most negative) bottom edge.
        Vector2 size = Vector2.zero;

        // Each layout starts over with a single page whose origin is the initial offset. Items
        // receive the page count minus one, so page numbers start at 0.
        PageSize = mDefaultListSize;
        NumberPages = 1;
        CurrentPage = 0;
        mPageOffsets.Add(pos);
        // Column mode fills each column downward before moving right; the default mode fills rows
        // left to right before moving down.
        if (layoutInColums)
        {
            for (int i = 0; i < mListItems.Count; ++i)
            {
                //position the item
                FUIScrollListItem item = mListItems[i];
                Vector2 myItemSize = item.ItemSize;
                item.DockInside(mNodeToScroll, InnerDock.TopLeft, myItemSize, pos);
                item.PageNumber = NumberPages - 1;

                mLayoutOffsets.Add(pos);

                // pos.y now sits at the bottom of this item, so only the margin is subtracted
                // later to reach the next item's top.
                pos.y -= myItemSize.y;
                if (pos.y > size.y)
                {
                    size.y = pos.y;
                }
                if (myItemSize.x > nextXMax)
                {
                    nextXMax = myItemSize.x;
                }

                if (pos.x + nextXMax > size.x)
                {
                    size.x = pos.x + nextXMax;
                }

                //calculate next offset
                if (i < mListItems.Count - 1)
                {
                    float nextItemWidth = mListItems[i + 1].ItemSize.x;
                    float nextItemHeight = mListItems[i + 1].ItemSize.y;
                    float pageOffsetX = mPageOffsets[NumberPages - 1].x;
                    float pageOffsetY = mPageOffsets[NumberPages - 1].y;
                    // The next item would cross the bottom of the current page area, so this
                    // column ends.
                    if (pos.y - ItemMargin.y - nextItemHeight < pageOffsetY - mDefaultListSize.y)
                    {
                        if (Orientation == Orientations.Vertical)
                        {
                            // A vertical paginated list opens a new page below the last one when
                            // the next column would not fit within the list width. Page k starts
                            // at x 0, y = -k * list height.
                            if (Paginated && pos.x + myItemSize.x + ItemMargin.x + nextItemWidth > mDefaultListSize.x)
                            {
                                NumberPages++;
                                pos.x = 0.0f;
                                pos.y = -mDefaultListSize.y * (NumberPages - 1);
                                mPageOffsets.Add(pos);
                                pageOffsetX = pos.x;
                                nextXMax = 0.0f;
                            }
                            else
                            {
                                // The next column starts at the page top, one column width to the
                                // right, with no margin.
                                pos.x += nextXMax;
                                pos.y = pageOffsetY;
                                nextXMax = 0.0f;
                            }
                        }
                        else
                        {
                            if (Paginated)
                            {
                                // Horizontal pages sit side by side, with page k at x = k * list
                                // width.
                                if (pos.x + myItemSize.x + ItemMargin.x + nextItemWidth > pageOffsetX + mDefaultListSize.x)
                                {
                                    NumberPages++;
                                    pos.x = mDefaultListSize.x * (NumberPages - 1);
                                    pos.y = 0.0f;
                                    mPageOffsets.Add(pos);
                                    pageOffsetX = pos.x;
                                    nextXMax = 0.0f;
                                }
                                else
                                {
                                    pos.x += nextXMax;
                                    pos.y = 0.0f;
                                    nextXMax = 0.0f;
                                }
                            }
                            else if (mLineBreaks.Contains(i))
                            {
                                pos.x += nextXMax;
                                pos.y = 0.0f;
                                nextXMax = 0.0f;
                            }
                            else
                            {
                                // Unpaginated horizontal columns are separated by the margin,
                                // except after a line break.
                                pos.x += ItemMargin.x + nextXMax;
                                pos.y = 0.0f;
                                nextXMax = 0.0f;
                            }
                        }
                    }
                    else
                    {
                        if (mLineBreaks.Contains(i))
                        {
                            pos.x = 0.0f;
                            pos.y -= ItemMargin.y + nextYMax;
                            nextYMax = 0.0f;
                        }
                        else
                        {
                            // The next item sits one margin below this one.
                            pos.y -= ItemMargin.y;
                        }
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < mListItems.Count; ++i)
            {
                //position the item
                FUIScrollListItem item = mListItems[i];
                Vector2 myItemSize = item.ItemSize;
                item.DockInside(mNodeToScroll, InnerDock.TopLeft, myItemSize, pos);
                item.PageNumber = NumberPages - 1;

                mLayoutOffsets.Add(pos);

                // pos.x is now this item's right edge. The row's right edge widens size.x, and the
                // tallest item so far sets how far the next row drops.
                pos.x += myItemSize.x;
                if (pos.x > size.x)
                {
                    size.x = pos.x;
                }
                if (myItemSize.y > nextYMax)
                {
                    nextYMax = myItemSize.y;
                }
                if (pos.y - nextYMax < size.y)
                {
                    size.y = pos.y - nextYMax;
                }

                //calculate next offset
                if (i < mListItems.Count - 1)
                {
                    float nextItemWidth = mListItems[i + 1].ItemSize.x;
                    float nextItemHeight = mListItems[i + 1].ItemSize.y;
                    float pageOffsetX = mPageOffsets[NumberPages - 1].x;
                    float pageOffsetY = mPageOffsets[NumberPages - 1].y;

                    // Wrap when the next item, after a margin, would pass the right edge of the
                    // current page.
                    if (pos.x + ItemMargin.x + nextItemWidth > pageOffsetX + mDefaultListSize.x)
                    {
                        if (Orientation == Orientations.Vertical)
                        {
                            // maxY is where the bottom of a following row would land, relative to
                            // this page's top. Example with page height 300, items 100 high and
                            // margin 10: from the first row (y 0) maxY is -210 and the row fits.
                            // From the second row (y -110) it is -320, so the third row starts a
                            // new page.
                            float maxY = (pos.y - pageOffsetY);
                            maxY -= myItemSize.y + ItemMargin.y + nextItemHeight;
                            if (Paginated && maxY < -mDefaultListSize.y)
                            {
                                NumberPages++;
                                pos.x = 0.0f;
                                pos.y = -mDefaultListSize.y * (NumberPages - 1);
                                mPageOffsets.Add(pos);
                                pageOffsetX = pos.x;
                                nextYMax = 0.0f;
                            }
                            else
                            {
                                // Wrap to the page's left edge and drop by the margin plus the
                                // tallest item of the finished row.
                                pos.x = pageOffsetX;
                                pos.y -= ItemMargin.y + nextYMax;
                                nextYMax = 0.0f;
                            }
                        }
                        else
                        {
                            if (Paginated)
                            {
                                // A paginated horizontal list opens a new page to the right once
                                // another row would not fit the list height; otherwise it wraps
                                // within the page.
                                if (pos.y - myItemSize.y - ItemMargin.y - nextItemHeight < -mDefaultListSize.y)
                                {
                                    NumberPages++;
                                    pos.x = mDefaultListSize.x * (NumberPages - 1);
                                    pos.y = 0.0f;
                                    mPageOffsets.Add(pos);
                                    pageOffsetX = pos.x;
                                    nextYMax = 0.0f;
                                }
                                else
                                {
                                    pos.x = pageOffsetX;
                                    pos.y -= ItemMargin.y + nextYMax;
                                    nextYMax = 0.0f;
                                }
                            }
                            else if (mLineBreaks.Contains(i))
                            {
                                pos.x = 0.0f;
                                pos.y -= ItemMargin.y + nextYMax;
                                nextYMax = 0.0f;
                            }
                            else
                            {
                                // Unpaginated horizontal rows never wrap on width: items continue
                                // to the right, and only a line break starts a new row.
                                pos.x += ItemMargin.x;
                            }
                        }
                    }
                    else
                    {
                        // The next item fits on this row. A line break still forces a new row at x
                        // 0; otherwise the margin separates the items.
                        if (mLineBreaks.Contains(i))
                        {
                            pos.x = 0.0f;
                            pos.y -= ItemMargin.y + nextYMax;
                            nextYMax = 0.0f;
                        }
                        else
                        {
                            pos.x += ItemMargin.x;
                        }
                    }
                }
            }

        }

        //size the visible area appropriately

        if (Orientation == Orientations.Vertical)
        {
            // Paginated content spans whole pages along the scroll axis. The margin term evaluates
            // as ItemMargin.y * NumberPages - 1, so 3 pages of 300 with margin 10 give 900 + 29 =
            // 929.
            if (Paginated)
            {
                size.x = mDefaultListSize.x;
                size.y = NumberPages * mDefaultListSize.y + (ItemMargin.y * NumberPages - 1.0f);
            }
            else
            {
                // Unpaginated vertical height is the distance from the top to the bottom of the
                // last row.
                size.y = -(pos.y - nextYMax);
                if (size.x < mDefaultListSize.x)
                {
                    // Content smaller than the view is stretched to the view size. It keeps its
                    // measured size only when scrolling is allowed while it fits and scrolling
                    // against tension is not.
                    if (CanScrollWhenWidthFits == false || CanScrollAgainstTensionWhenWidthFits == true)
                    {
                        size.x = mDefaultListSize.x;
                    }
                }
                if (size.y < mDefaultListSize.y)
                {
                    if (CanScrollWhenHeightFits == false || CanScrollAgainstTensionWhenHeightFits == true)
                    {
                        size.y = mDefaultListSize.y;
                    }
                }
            }
        }
        else
        {
            if (Paginated)
            {
                // Mirrors the vertical paginated case, with the pages laid out along x.
                size.x = NumberPages * mDefaultListSize.x + (ItemMargin.x * NumberPages - 1.0f);
                size.y = mDefaultListSize.y;
            }
            else
            {
                if (size.x < mDefaultListSize.x)
                {
                    if (CanScrollWhenWidthFits == false || CanScrollAgainstTensionWhenWidthFits == true)
                    {
                        size.x = mDefaultListSize.x;
                    }
                }
                if (size.y < mDefaultListSize.y)
                {
                    if (CanScrollWhenHeightFits == false || CanScrollAgainstTensionWhenHeightFits == true)
                    {
                        size.y = mDefaultListSize.y;
                    }
                }
            }
        }
        //Calculate maximum number of items per row
        MaxItemsPerRow = 0;
        float lastY = 0.0f;
        int itemPerRow = 0;
        for (int i = 0; i < NumberItems; ++i)
        {
            if (UnityEngine.Mathf.Approximately(mLayoutOffsets[i].y, lastY) == false)
            {
                itemPerRow = 0;
                lastY = mLayoutOffsets[i].y;
            }
            itemPerRow += 1;
            if (itemPerRow > MaxItemsPerRow)
            {
                MaxItemsPerRow = itemPerRow;
            }
        }

        //layout our container
        mNodeToScroll.DockInside(this, InnerDock.TopLeft, size, 0, 0);
        if (mScrollbar != null)
        {
            mScrollbar.Layout();
            if (IsVertical)
            {
                mScrollbar.DockInside(this, InnerDock.Right, mScrollbarSize, 0.0f, 0.0f);
            }
            else
            {
                mScrollbar.DockInside(this, InnerDock.Bottom, mScrollbarSize, 0.0f, 0.0f);
            }
        }

        this.MarkDirtyRecursive();
    }

    /// <summary>
    /// Linear scan for the lowest index carrying the page number; returns -1 when no item carries
    /// it.
    /// </summary>
    public int GetFirstItemIndexOnPage(int pageNumber)
    {
        for (int i = 0; i < mListItems.Count; ++i)
        {
            if (mListItems[i].PageNumber == pageNumber)
            {
                return i;
            }
        }
        return -1;
    }


    /// <summary>
    /// Gives an item's top-left (min) and bottom-right (max) from the last layout, with max.y below
    /// min.y since y decreases downward. Returns false, with both vectors zero, when the index is
    /// outside the laid-out range.
    /// </summary>
    protected bool GetMinMaxItemIndex(int index, out Vector2 min, out Vector2 max)
    {
        min = Vector2.zero;
        max = Vector2.zero;
        if (index < 0 || index >= mLayoutOffsets.Count || index >= mListItems.Count)
        {
            return false;
        }

        min.x = mLayoutOffsets[index].x;
        max.x = min.x + mListItems[index].ItemSize.x;
        min.y = mLayoutOffsets[index].y;
        max.y = min.y - mListItems[index].ItemSize.y;
        return true;
    }

    /// <summary>
    /// Scrolls horizontally so the item's left edge is at the view's start, with vertical scroll at
    /// its minimum. Movement is stopped before and after so no leftover glide moves the view, and
    /// the scrolled node's constraints are refreshed before the limits are read. A missing item
    /// falls back to ScrollToPage(0), which does nothing on an unpaginated list.
    /// </summary>
    public void ScrollIndexToLeft(int index)
    {
        StopMovement();
        mNodeToScroll.ResizeConstraintsInGraph();
        if (GetItem(index) == null)
        {
            ScrollToPage(0, false);
            return;
        }
        Vector2 min;
        Vector2 max;
        if (!GetMinMaxItemIndex(index, out min, out max))
        {
            return;
        }
        float x = (GetMinScrollX() + min.x);

        SetScrollPositionInternal(-x, GetMinScrollY());
        StopMovement();
    }

    /// <summary>
    /// Paginated lists jump to the item's page; others scroll to the item's box. The box is
    /// converted to positive-down y and offset by half the scrolled node's size, the same transform
    /// ScrollToPage applies before ScrollToBox.
    /// </summary>
    public override void ScrollToIndex(int index, bool animate = true)
    {
        if (mNodeToScroll == null)
        {
            return;
        }
        FUIScrollListItem item = GetItem(index);
        if (item == null)
        {
            ScrollToPage(0, animate);
            return;
        }
        if (Paginated && item.PageNumber >= 0)
        {
            ScrollToPage(item.PageNumber, animate);
            return;
        }

        Vector2 min;
        Vector2 max;
        if (!GetMinMaxItemIndex(index, out min, out max))
        {
            return;
        }
        min.y = -min.y;
        max.y = -max.y;
        Vector2 adjust = new Vector2(mNodeToScroll.Width * 0.5f, mNodeToScroll.Height * 0.5f);
        min -= adjust;
        max -= adjust;

        ScrollToBox(min, max, animate);
    }

    /// <summary>
    /// Ignored unless the list is paginated, the page is in range and the scrolled node exists.
    /// CurrentPage is set first, since preloading and deallocation measure distance from it.
    /// </summary>
    public void ScrollToPage(int pageNumber, bool animate)
    {
        if (Paginated == false)
        {
            return;
        }

        if (pageNumber < 0 || pageNumber >= NumberPages)
        {
            return;
        }

        if (mNodeToScroll == null)
        {
            return;
        }

        CurrentPage = pageNumber;
        Vector2 min = mPageOffsets[pageNumber];
        // The page box spans PageSize from the page origin, with y still negative downward before
        // the flip.
        Vector2 max = new Vector2(min.x + PageSize.x, min.y - PageSize.y);
        min.y = -min.y;
        max.y = -max.y;
        Vector2 adjust = new Vector2(mNodeToScroll.Width * 0.5f, mNodeToScroll.Height * 0.5f);
        min -= adjust;
        max -= adjust;
        ScrollToBox(min, max, animate);

        //allocate just this page
        for (int i = 0; i < mListItems.Count; ++i)
        {
            if (mListItems[i].PageNumber == CurrentPage && mListItems[i].IsAllocated == false)
            {
                mListItems[i].Allocate();
                mListItems[i].Layout();
                mListItems[i].MarkDirtyRecursive();

                if( ItemsUseScrollNodeAsRootMotionParent )
                {
                    mListItems[i].SetRootMotionRecursive( mNodeToScroll );
                }
                else
                {
                    mListItems[i].SetRootMotionRecursiveThisAsRoot();
                }
            }
        }
        mNodeToScroll.SetMatrixDirty();
    }

    protected override void DoOnePreload()
    {
        // Allocates at most one item per call, taken from pages exactly one away from the current
        // page, and primes its atlas before it is shown. Items never laid out have page -1, which
        // counts as adjacent to page 0.
        int nAdjacentPages = 1;

        for (int i = 0; i < mListItems.Count; ++i)
        {
            if ( mListItems[i].PageNumber != CurrentPage && mListItems[i].IsAllocated == false && Mathf.Abs(mListItems[i].PageNumber - CurrentPage) <= nAdjacentPages)
            {
                mListItems[i].Allocate();
                mListItems[i].Layout();
                mListItems[i].MarkDirtyRecursive();
                mListItems[i].PrimeAtlasRecursive();
                break;
            }
        }
        base.DoOnePreload();
    }

    /// <summary>
    /// Releases up to count items whose page is at least three away from the current page, before
    /// the base pass runs. Because n is decremented before it is tested, a count of 0 or less still
    /// releases one item when any qualifies.
    /// </summary>
    protected override void DoDeallocation(int count)
    {
        int n = count;
        int deallocateThreshold = 3; //any items with pages this far away from our current page will be deallocated so they don't consume memory

        for (int i = 0; i < mListItems.Count; ++i)
        {
            if (mListItems[i].IsAllocated && (Mathf.Abs(mListItems[i].PageNumber - CurrentPage) >= deallocateThreshold))
            {
                mListItems[i].Deallocate();
                n--;
                if (n <= 0)
                {
                    break;
                }
            }
        }

        //deallocate everything else
        base.DoDeallocation(count);
    }

    /// <summary>
    /// Both page steps are bounded by the first and last page, so calls at either end do nothing.
    /// </summary>
    public void ScrollToPreviousPage(bool animate)
    {
        if (CurrentPage > 0)
        {
            ScrollToPage(CurrentPage - 1, animate);
        }
    }

    public void ScrollToNextPage(bool animate)
    {
        if (CurrentPage < NumberPages - 1)
        {
            ScrollToPage(CurrentPage + 1, animate);
        }
    }

    public bool IsAtFirstPage { get { return CurrentPage <= 0; } }
    public bool IsAtLastPage { get { return CurrentPage >= NumberPages - 1; } }

    /// <summary>
    /// Set to the default list size at each layout; ScrollToPage uses it as the extent of one page.
    /// </summary>
    public Vector2 PageSize { get; protected set; }

    /// <summary>
    /// Paginated lists step one page; otherwise the view moves by half a default item height.
    /// </summary>
    public override void ScrollUpButton(bool animate)
    {
        if (Paginated)
        {
            ScrollToPreviousPage(animate);
        }
        else
        {
            ScrollUp(mDefaultListItemSize.y / 2.0f, animate);
        }
    }

    public override void ScrollDownButton(bool animate)
    {
        if (Paginated)
        {
            ScrollToNextPage(animate);
        }
        else
        {
            ScrollDown(mDefaultListItemSize.y / 2.0f, animate);
        }
    }

    /// <summary>
    /// Left and right mirror up and down, stepping by half a default item width when not paginated.
    /// </summary>
    public override void ScrollLeftButton(bool animate)
    {
        if (Paginated)
        {
            ScrollToPreviousPage(animate);
        }
        else
        {
            ScrollLeft(mDefaultListItemSize.x / 2.0f, animate);
        }
    }

    public override void ScrollRightButton(bool animate)
    {
        if (Paginated)
        {
            ScrollToNextPage(animate);
        }
        else
        {
            ScrollRight(mDefaultListItemSize.x / 2.0f, animate);
        }
    }

    /// <summary>
    /// Swipe-to-page state, enabled only through SetPaginated. mPageChangedThisTouch allows only
    /// one page change per touch.
    /// </summary>
    protected bool mScrollToChangePage;
    protected bool mPageChangedThisTouch;
    protected Vector2 mTapStartPos = Vector2.zero;

    /// <summary>
    /// The start position is recorded only when swipe paging is on, after base handling has run.
    /// </summary>
    protected override void HandleTapStart(FUICollider collider, FTouch touch)
    {
        base.HandleTapStart(collider, touch);
        if (mScrollToChangePage == false)
        {
            return;
        }
        mPageChangedThisTouch = false;
        mTapStartPos = touch.Position;
    }

    /// <summary>
    /// Once the touch has moved beyond DragThreshold in any direction, the sign of x alone picks
    /// the page: rightward goes back, while leftward or purely vertical goes forward. Base handling
    /// runs either way.
    /// </summary>
    protected override void HandleTapMove(FUICollider collider, FTouch touch)
    {
        if (mScrollToChangePage && mPageChangedThisTouch == false)
        {
            Vector2 dist = touch.Position - mTapStartPos;
            if (dist.magnitude > DragThreshold)
            {
                if (dist.x > 0)
                {
                    ScrollToPreviousPage(true);
                }
                else
                {
                    ScrollToNextPage(true);
                }
                mPageChangedThisTouch = true;
            }
        }
        base.HandleTapMove(collider, touch);
    }

    /// <summary>
    /// A touch that changed the page skips the base end handler, so the base never receives the
    /// release of that touch.
    /// </summary>
    protected override void HandleTapEnd(FUICollider collider, FTouch touch)
    {
        if (mScrollToChangePage && mPageChangedThisTouch)
        {
            return;
        }
        base.HandleTapEnd(collider, touch);
    }

    /// <summary>
    /// Acts only when the mouse is over the list's collider and the event has a matching direction
    /// to consume, with up tried before down. Horizontal lists turn wheel up into left and wheel
    /// down into right. A pending one-shot action runs and is cleared before the scroll itself.
    /// </summary>
    public override void HandleScrollWheelEvent(float deltaTime, FScrollWheelEvent e)
    {
        if ( e == null )
        {
            return;
        }
        
        bool isMouseOverCollider = FInputManager.Instance.TestColliderTouchAtCurrentMousePosition( mCollider );

        if (isMouseOverCollider && e.ConsumeMatchingScrollWheelEvent( this, FScrollWheelEvent.Dir.Up ))
        {
            if (ScrollUpAction != null)
            {
                ScrollUpAction();
                ScrollUpAction = null;
            }
            if (Orientation == Orientations.Vertical)
            {
                ScrollUpButton(true);
            }
            else
            {
                ScrollLeftButton(true);
            }
        }
        else if (isMouseOverCollider && e.ConsumeMatchingScrollWheelEvent( this, FScrollWheelEvent.Dir.Down ))
        {
            if (ScrollDownAction != null)
            {
                ScrollDownAction();
                ScrollDownAction = null;
            }
            if (Orientation == Orientations.Vertical)
            {
                ScrollDownButton(true);
            }
            else
            {
                ScrollRightButton(true);
            }
        }
    }

    /// <summary>
    /// Non-mobile scrollbars stay visible. Mobile-style ones show only while dragging or while the
    /// vertical glide speed exceeds the fade threshold.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();
        if (mScrollbar != null)
        {
            mScrollbar.ShouldBeVisible = !mScrollbar.MobileScrollbarStyle || (mDragging || Mathf.Abs(mVelocity.y) > cBeginFadeoutMinGlideVelocity);
        }
    }
}
