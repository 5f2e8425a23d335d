/*
 * Implements an abstract scrolling list on top of FScrollNode. The constructor turns zooming off,
 * stretches the collider over the list and creates a container node docked top-center, which is
 * what the base class scrolls. AddItem and InsertItem parent items into that container and link
 * each one back to the list and its collider. Subclasses supply layout, scroll-to-index and the
 * button scroll steps. A deselect signal can fire while dragging once the container has moved
 * farther than DeselectDistance from where the drag started.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class FUIScrollList : FScrollNode
{
	public const float cBeginFadeoutMinGlideVelocity = 0.1f;

	/// <summary>
	/// Invoked from HandleTapMove; handlers are registered through AddSignalDeselect.
	/// </summary>
	protected event Action mSignalDeselect;

	protected List<FUIScrollListItem> mListItems = new List<FUIScrollListItem>();

	protected Vector2 mDefaultListSize = Vector2.zero;

	protected Vector2 mDefaultListItemSize = Vector2.zero;

	protected Vector2 mScrollbarSize = Vector2.zero;

	public List<FUIScrollListItem> ListItems => mListItems;

	public int NumberItems => mListItems.Count;

	public Vector2 DefaultListItemSize => mDefaultListItemSize;

	public Vector2 ScrollbarSize => mScrollbarSize;

	public Vector2 ItemMargin { get; set; }

	public Vector2 ButtonScrollIncrement { get; set; }

	public float DeselectDistance { get; set; }

	public FUIScrollList(string name, Vector2 defaultListSize, Vector2 defaultListItemSize)
		: base(name)
	{
		base.CanZoom = false;
		base.MinZoomScale = 1f;
		base.MaxZoomScale = 1f;
		// Defaults to half the smaller side of the list, e.g. a 400x300 list gives 150.
		DeselectDistance = Mathf.Min(defaultListSize.x, defaultListSize.y) / 2f;
		mDefaultListSize = defaultListSize;
		mDefaultListItemSize = defaultListItemSize;
		mCollider.SetParent(this);
		mCollider.ExpandToFill(this);
		// Items are parented to this container rather than to the list, so scrolling it moves
		// every item together.
		mNodeToScroll = new FDimNode(base.Name + "ListContainer");
		mNodeToScroll.SetParent(this);
		mNodeToScroll.DockInside(this, InnerDock.Top_Center, defaultListSize);
		ButtonScrollIncrement = Vector2.zero;
		ItemMargin = Vector2.zero;
	}

	public void UpdateSizes(Vector2 defaultListSize, Vector2 defaultListItemSize)
	{
		// Keeps the current scrollbar size.
		UpdateSizes(defaultListSize, defaultListItemSize, mScrollbarSize);
	}

	public virtual void UpdateSizes(Vector2 defaultListSize, Vector2 defaultListItemSize, Vector2 scrollbarSize)
	{
		DeselectDistance = Mathf.Min(defaultListSize.x, defaultListSize.y) / 2f;
		mDefaultListSize = defaultListSize;
		mDefaultListItemSize = defaultListItemSize;
		mScrollbarSize = scrollbarSize;
		if (mNodeToScroll != null)
		{
			mNodeToScroll.DockInside(this, InnerDock.Top_Center, mDefaultListSize);
		}
	}

	protected override void HandleTapMove(FUICollider collider, FTouch touch)
	{
		base.HandleTapMove(collider, touch);
		if (mTouchStarted && this.mSignalDeselect != null)
		{
			// Compares squared lengths to avoid a square root, e.g. a distance of 150 gives a
			// threshold of 22500, so a move of 160 (25600) fires. It fires on every move event
			// past the threshold, not only the first.
			float sqrMagnitude = (mNodeToScroll.Position - mDragStartScrollPos).sqrMagnitude;
			float num = DeselectDistance * DeselectDistance;
			if (sqrMagnitude > num)
			{
				this.mSignalDeselect();
			}
		}
	}

	public void AddSignalDeselect(Action d, float distance = 0f)
	{
		// Removing before combining keeps the same handler from being registered twice. The
		// distance replaces DeselectDistance; the default of 0 makes any nonzero drag movement
		// fire the signal.
		this.mSignalDeselect = (Action)Delegate.Remove(this.mSignalDeselect, d);
		this.mSignalDeselect = (Action)Delegate.Combine(this.mSignalDeselect, d);
		DeselectDistance = distance;
	}

	public override void SelfResizeExtents()
	{
		// The position is saved because the base call recomputes extents, and it is reapplied
		// afterwards.
		Vector2 scrollPosition = base.ScrollPosition;
		base.SelfResizeExtents();
		SetScrollPositionInternal(scrollPosition, false);
	}

	public FUIScrollListItem GetItem(int index)
	{
		// Out-of-range indexes return null instead of throwing.
		if (index >= 0 && index < mListItems.Count)
		{
			return mListItems[index];
		}
		return null;
	}

	/// <summary>
	/// Rejects null, a list with no container, and items already in the list, returning false in
	/// each case.
	/// </summary>
	public bool AddItem(FUIScrollListItem node)
	{
		if (node == null || mNodeToScroll == null)
		{
			return false;
		}
		if (mListItems.Contains(node))
		{
			return false;
		}
		mListItems.Add(node);
		node.SetParent(mNodeToScroll);
		node.List = this;
		node.MarkDirtyRecursive();
		// Unless items share the scroll node's root motion, each item becomes its own root-motion
		// root.
		if (!ItemsUseScrollNodeAsRootMotionParent)
		{
			node.SetRootMotionRecursiveThisAsRoot();
		}
		node.SetParentContainerCollider(base.Collider);
		return true;
	}

	public bool InsertItem(int index, FUIScrollListItem node)
	{
		if (node == null || mNodeToScroll == null)
		{
			return false;
		}
		if (mListItems.Contains(node))
		{
			return false;
		}
		// List<T>.Insert throws if index is below 0 or above Count; an index equal to Count
		// appends.
		mListItems.Insert(index, node);
		node.SetParent(mNodeToScroll);
		node.List = this;
		node.MarkDirtyRecursive();
		if (!ItemsUseScrollNodeAsRootMotionParent)
		{
			node.SetRootMotionRecursiveThisAsRoot();
		}
		node.SetParentContainerCollider(base.Collider);
		return true;
	}

	public void RemoveItems(bool fullCleanUpNodes = true)
	{
		for (int i = 0; i < mListItems.Count; i++)
		{
			FNode fNode = mListItems[i];
			// A full cleanup hands the node to FNode.Cleanup; otherwise the node is only detached
			// and its constraints are removed. In both cases the list is cleared afterwards.
			if (fullCleanUpNodes)
			{
				FNode.Cleanup(fNode);
				continue;
			}
			fNode.Unparent();
			fNode.RemoveConstraints();
		}
		mListItems.Clear();
	}

	public FUIScrollListItem GetHoverItem()
	{
		Vector2 mousePosition = Futile.GetMousePosition();
		FUIScrollListItem result = null;
		// Returns null when the mouse is outside the list's collider. Otherwise it returns the
		// first item, in list order, that reports the mouse over it.
		if (mCollider.ContainsPoint(mousePosition))
		{
			for (int i = 0; i < mListItems.Count; i++)
			{
				if (mListItems[i].IsMouseOver(mousePosition))
				{
					result = mListItems[i];
					break;
				}
			}
		}
		return result;
	}

	public abstract void LayoutListContents(bool layoutItems = true, bool layoutInColums = false);

	public abstract void ScrollToIndex(int index, bool animate = true);

	public abstract void ScrollUpButton(bool animate);

	public abstract void ScrollDownButton(bool animate);

	public abstract void ScrollLeftButton(bool animate);

	public abstract void ScrollRightButton(bool animate);
}
