/*
 * Defines the base for entries of a scroll list, plus two button-backed entries. An item's size is
 * its custom size if set, else the owning list's default item size, else (1, 1) when no list is
 * attached. PageNumber stays -1 until a paginated grid layout assigns one. Allocate, Deallocate
 * and IsAllocated are hooks that report the item as allocated unless a subclass overrides them,
 * and the grid calls them to load pages on demand.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Subclasses must arrange their own content in Layout and forward the list's container collider to
/// their own colliders.
/// </summary>
public abstract class FUIScrollListItem : FNode
{
    protected Vector2 mCustomItemSize;
    protected bool mHasCustomItemSize;
    public bool HasCustomItemSize
    {
        get { return mHasCustomItemSize; }
    }
    public bool HasDefaultItemSize
    {
        get { return !mHasCustomItemSize; }
    }

    public FUIScrollList List { get; set; }

    /// <summary>
    /// Reading gives the effective size; assigning pins a custom size until RemoveCustomItemSize is
    /// called.
    /// </summary>
    public Vector2 ItemSize
    {
        get { return GetItemSize(); }
        set { SetCustomItemSize( value ); }
    }
    public int PageNumber { get; set; }

    public virtual bool IsAllocated { get { return true; } }

    public FUIScrollListItem()
    {
        List = null;
        mCustomItemSize = new Vector2(0, 0);
        mHasCustomItemSize = false;
        PageNumber = -1;
    }

    public Vector2 GetItemSize()
    {
        if (mHasCustomItemSize)
        {
            return mCustomItemSize;
        }
        if (List != null)
        {
            return List.DefaultListItemSize;
        }
        return Vector2.one;
    }
    /// <summary>
    /// Ignores any custom size, and falls back to (1, 1) without a list.
    /// </summary>
    public Vector2 GetDefaultItemSize()
    {
        if (List != null)
        {
            return List.DefaultListItemSize;
        }
        return Vector2.one;
    }
    public virtual void SetCustomItemSize(Vector2 v)
    {
        mCustomItemSize = v;
        mHasCustomItemSize = true;
    }

    /// <summary>
    /// The stored custom size is kept but disabled, so later reads return the list default again.
    /// </summary>
    public virtual void RemoveCustomItemSize()
    {
        mHasCustomItemSize = false;
    }

    public virtual void Allocate()
    {

    }

    public virtual void Deallocate()
    {

    }

    public abstract void Layout();

    public abstract void SetParentContainerCollider(FUICollider parentCollider);

    public virtual void Select(bool v, bool force = false)
    {
    }

    public virtual bool IsMouseOver()
    {
        return false;
    }
    public virtual bool IsMouseOver(Vector2 mousePos)
    {
        return false;
    }
}

public class FUIScrollListItemButtonSelection : FUIScrollListItem
{
    protected FUIButtonSelection mButton;
    protected FNode mVisual;

    protected System.Action<int, FTouch> mButtonAction;
    protected bool mSelected;
    protected FSprite mSelectionBackground;

    protected int mIndex = -1;
    public int Index
    {
        get { return mIndex; }
    }
    protected Vector2 mVisualSize = Vector2.zero;
    protected string mBackground = "";
    protected string mSelectedBackground = "";

    /// <summary>
    /// The button becomes a child of the item; its size and position are set on each Layout.
    /// </summary>
    public FUIScrollListItemButtonSelection(FUIButtonSelection button, string name)
    {
        Name = name;
        mButton = button;
        mButton.SetParent(this);
    }

    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
        if (mButton != null && mButton.Collider != null)
        {
            mButton.Collider.SetParentContainerCollider(parentCollider);
        }
    }

    public FUICollider Collider
    {
        get { return mButton.Collider; }
    }

    public override void Layout()
    {
        // Centres the button in the item and sizes it to the item's effective size.
        mButton.DockInside(this, InnerDock.Center, ItemSize, Vector2.zero);
    }

    public FUIButton Button
    {
        get { return mButton; }
    }

    /// <summary>
    /// Selection is forwarded to the button, and force is ignored.
    /// </summary>
    public override void Select(bool v, bool force = false)
    {
        mButton.SetSelected(v);
        MarkDirtyRecursive();
    }

    public override bool IsMouseOver(Vector2 mousePos)
    {
        if (mButton != null && mButton.Collider.ContainsPoint(mousePos, null))
        {
            return true;
        }
        return false;
    }
}

public class FUIScrollListItemButton2 : FUIScrollListItem
{
    protected FUIButton mButton;

    /// <summary>
    /// The button is stretched to fill the item once, at construction, so Layout has nothing to do.
    /// The item's name is derived from the button's name.
    /// </summary>
    public FUIScrollListItemButton2(FUIButton button)
    {
        mButton = button;
        mButton.SetParent(this);
        mButton.ExpandToFill(this);
        Name = mButton.Name + ".ScrollListItem";
    }

    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
        if (mButton != null && mButton.Collider != null)
        {
            mButton.Collider.SetParentContainerCollider(parentCollider);
        }
    }

    public FUICollider Collider
    {
        get { return mButton.Collider; }
    }

    public override void Layout()
    {
    }

    /// <summary>
    /// Hit test against the button's collider; returns false when there is no button.
    /// </summary>
    public override bool IsMouseOver(Vector2 mousePos)
    {
        if (mButton != null && mButton.Collider.ContainsPoint(mousePos, null))
        {
            return true;
        }
        return false;
    }
}
