/*
 * Keeps a hit rectangle in local coordinates, placed around the node origin by an anchor, and
 * turns single-touch input into press, move, release, cancel and additional-touch signals.
 * HandleSingleTouchBegan accepts a touch only when the collider is enabled, contains the point and
 * is not PassThrough. When a touch ends, its distance from the rectangle decides between the
 * release and cancel signals. A collider can be chained to a parent container collider, which then
 * gates its hit tests. While on stage it updates hover state and any tooltip every frame.
 */
using System;
using UnityEngine;

// An FUICollider is a simple rectangular collision region.
// To use them, create an FUICollider instance, set its position, size, and anchor relative to whatever UI object should be interactive, and then attach the collider as a child of that UI object.
public class FUICollider : FNode, FSingleTouchableInterface
{
    /// <summary>
    /// The width and height come from SetSize or SelfResizeExtents; x and y come from the anchor in
    /// UpdatePosition.
    /// </summary>
    protected Rect mCollider;

    /// <summary>
    /// float.MaxValue means every touch end counts as a release, until AddSignalRelease sets it to
    /// 150.
    /// </summary>
    protected float mReleaseActivationDistance = float.MaxValue;

    protected Vector2 mAnchor;

    protected bool mWantAdditionalTouches;

    /// <summary>
    /// When set, ContainsPoint reports hits only for queries that pass this parent as
    /// ignoreTouchable.
    /// </summary>
    protected FUICollider mParentContainerCollider;

    protected FUITooltip mTooltip;

    protected bool mHovered;

    /// <summary>
    /// Seconds this collider has been the top hover collider without a break.
    /// </summary>
    protected float mHoverDuration;

    protected event Action<FUICollider, FTouch> mSignalPress;

    protected event Action<FUICollider, FTouch> mSignalMove;

    protected event Action<FUICollider, FTouch> mSignalRelease;

    protected event Action<FUICollider, FTouch> mSignalCancel;

    protected event Action<FUICollider, FTouch> mSignalAdditionalTouch;

    public Rect ColliderRect
    {
        get
        {
            return mCollider;
        }
    }

    public Vector2 Anchor
    {
        get
        {
            return mAnchor;
        }
        set
        {
            mAnchor = value;
            UpdatePosition();
        }
    }

    public bool WantAdditionalTouches
    {
        get
        {
            return mWantAdditionalTouches;
        }
    }

    public int Data { get; set; }

    /// <summary>
    /// Only HandleSingleTouchBegan checks this flag; the moved, ended and canceled paths do not.
    /// </summary>
    public bool Enabled { get; set; }

    public float ReleaseActivationDistance
    {
        get
        {
            return mReleaseActivationDistance;
        }

        set
        {
            mReleaseActivationDistance = value;
        }
    }

    public virtual FNode SingleTouchableNode
    {
        get
        {
            return this;
        }
    }

    public string LogName
    {
        get
        {
            return "UICollider" + Name;
        }
    }

    public bool PassThrough { get; set; }

    public bool HasTooltip
    {
        get
        {
            return (mTooltip != null);
        }
    }

    public bool TrackHover { get; set; }

    public bool IsHovered
    {
        get
        {
            return mHovered;
        }
    }

    public FUICollider(string name = "", bool wantAdditionalTouches = false)
    {
        if (string.IsNullOrEmpty(name) == false)
        {
            Name = "Collider" + name;
        }

        // SetSize(0, 0) starts the collider as an empty rectangle with a centered anchor.
        SetSize(0, 0);
        mWantAdditionalTouches = wantAdditionalTouches;
        Data = -1;
        Enabled = true;
        PassThrough = false;
    }

    public FUICollider GetParentContainerCollider()
    {
        return mParentContainerCollider;
    }
    public void SetParentContainerCollider(FUICollider parentContainerCollider)
    {
        // Walks up the chain and skips the assignment if this collider is found, so no loop forms:
        // if A's parent is B, calling B.SetParentContainerCollider(A) reaches B and returns
        // unchanged. Passing null clears the parent.
        FUICollider test = parentContainerCollider;
        while (test != null)
        {
            if (test == this)
            {
                return;
            }

            test = test.GetParentContainerCollider();
        }

        mParentContainerCollider = parentContainerCollider;
    }

    public virtual void SetSize(float sizeX, float sizeY)
    {
        // Float sizes are floored: 10.9 becomes 10 and -0.5 becomes -1.
        SetSize(Mathf.FloorToInt(sizeX), Mathf.FloorToInt(sizeY));
    }

    public virtual void SetSize(Vector2 size)
    {
        SetSize(size.x, size.y);
    }

    public virtual void SetSize(int sizeX, int sizeY)
    {
        mCollider.width = sizeX;
        mCollider.height = sizeY;

        // Every resize resets the anchor to the center, so a custom Anchor must be set again after
        // SetSize.
        mAnchor = new Vector2(0.5f, 0.5f);

        UpdatePosition();
    }

    public bool ContainsPoint(Vector2 point, FSingleTouchableInterface ignoreTouchable = null)
    {
        // ignoreTouchable only matters when a parent container collider is set.
        if ((mParentContainerCollider != null) && (ignoreTouchable != mParentContainerCollider))
        {
            return false;
        }

        Vector2 localPoint = GlobalToLocal(point);
        return mCollider.Contains(localPoint);
    }

    // This method updates the collider position based on the set anchor and width/height values
    protected virtual void UpdatePosition()
    {
        // The anchor fraction shifts the rectangle left and down: width 300 with anchor 0.5 spans
        // -150 to 150, and anchor 0 spans 0 to 300.
        mCollider.x = -mAnchor.x * mCollider.width;
        mCollider.y = -mAnchor.y * mCollider.height;
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // The per-frame tooltip and hover update is registered only while on stage and removed
        // again in HandleRemovedFromStage.
        Futile.Instance.AddSignalUpdate(HandleTooltipUpdate);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        Futile.Instance.RemoveSignalUpdate(HandleTooltipUpdate);
    }

    public override void HandleTouchEvent(float deltaTime, FTouch t)
    {
        FSingleTouchableInterface ignored = null;
        FInputManager.Instance.ProcessSingleTouch(t, this, ref ignored);
    }

    public virtual bool HandleSingleTouchBegan(FTouch touch, FSingleTouchableInterface ignoreTouchable = null)
    {
        // Returns true only when enabled, containing the point and not PassThrough; press handlers
        // still fire for a PassThrough collider.
        if (!Enabled)
        {
            return false;
        }

        if (!ContainsPoint(touch.Position, ignoreTouchable))
        {
            return false;
        }

        if (mSignalPress != null)
        {
            mSignalPress(this, touch);
        }

        return !(PassThrough);
    }

    public virtual void HandleSingleTouchMoved(FTouch touch)
    {
        if (mSignalMove != null)
        {
            mSignalMove(this, touch);
        }
    }

    public virtual void HandleSingleTouchEnded(FTouch touch)
    {
        // With the 150 default, a touch ending 100 units outside the rectangle fires release and
        // one ending 200 units outside fires cancel; within range and with no release handlers,
        // nothing fires.
        Vector2 local = GlobalToLocal(touch.Position);

        float distance = ColliderRect.DistanceToPoint(local);
        if (distance < ReleaseActivationDistance)
        {
            if (mSignalRelease != null)
            {
                mSignalRelease(this, touch);
            }
        }
        else if (mSignalCancel != null)
        {
            mSignalCancel(this, touch);
        }
    }

    public virtual void HandleSingleTouchCanceled(FTouch touch)
    {
        if (mSignalCancel != null)
        {
            mSignalCancel(this, touch);
        }
    }

    public override void SelfResizeExtents()
    {
        // Applies only when constraints exist and extents calculate; the rectangle is then taken
        // straight from the extents, replacing the anchor-based position.
        if (HasConstraints() && CalculateExtents())
        {
            Rect extents = GetExtentsForSelfResizeOverload();
            mCollider.Set(extents.xMin, extents.yMin, extents.width, extents.height);
        }
    }

    public void HandleAdditionalTouch(FTouch touch)
    {
        if (mSignalAdditionalTouch != null)
        {
            mSignalAdditionalTouch(this, touch);
        }
    }

    public void AllocateTooltip(FUITooltip.TooltipStyle style, OuterDock dock, HorizSide justifySideX, params string[] lines)
    {
        mTooltip = new FUITooltip(this, style, dock, justifySideX, lines);
    }

    public void SetTooltipOffset(int x, int y)
    {
        if (mTooltip != null)
        {
            mTooltip.Offset = new Vector2((float)x, (float)y);
        }
    }

    public void DestroyTooltip()
    {
        if (mTooltip != null)
        {
            mTooltip.HideTooltip();
            mTooltip = null;
        }
    }

    protected void HandleTooltipUpdate()
    {
        // Returns early only when there is no tooltip content and hover tracking is off.
        if ((mTooltip == null) || !mTooltip.HasContents)
        {
            if (TrackHover == false)
            {
                return;
            }
        }

        bool showTooltip = false;
        // While hover is disabled, hover state and duration keep their last values and any tooltip
        // is hidden.
        if (!FStage.HackMouseHoverDisable)
        {
            mHovered = Futile.IsTopHoverCollider(this);
            mHoverDuration = mHovered ? (mHoverDuration + Time.deltaTime) : 0f;

            if (mTooltip != null)
            {
                showTooltip = mTooltip.ShouldShowTooltip(mHoverDuration);
            }
        }

        if (mTooltip != null)
        {
            if (showTooltip)
            {
                mTooltip.ShowTooltip(this);
            }
            else
            {
                mTooltip.HideTooltip();
            }
        }
    }

    public void AddSignalPress(Action<FUICollider, FTouch> d)
    {
        // Remove-then-add keeps each delegate registered at most once.
        mSignalPress -= d;
        mSignalPress += d;
    }

    public void AddSignalMove(Action<FUICollider, FTouch> d)
    {
        mSignalMove -= d;
        mSignalMove += d;
    }

    public void AddSignalRelease(Action<FUICollider, FTouch> d)
    {
        mSignalRelease -= d;
        mSignalRelease += d;
        // Adding a release handler resets the distance to 150, replacing any
        // ReleaseActivationDistance set before.
        mReleaseActivationDistance = FUIButton.cDefaultReleaseActivationDistance;
    }

    public void AddSignalCancel(Action<FUICollider, FTouch> d)
    {
        mSignalCancel -= d;
        mSignalCancel += d;
    }

    public void AddSignalAdditionalTouch(Action<FUICollider, FTouch> d)
    {
        mSignalAdditionalTouch -= d;
        mSignalAdditionalTouch += d;
    }

    public void RemoveSignalPress(Action<FUICollider, FTouch> d)
    {
        mSignalPress -= d;
    }

    public void RemoveSignalMove(Action<FUICollider, FTouch> d)
    {
        mSignalMove -= d;
    }

    public void RemoveSignalRelease(Action<FUICollider, FTouch> d)
    {
        mSignalRelease -= d;
    }

    public void RemoveSignalCancel(Action<FUICollider, FTouch> d)
    {
        mSignalCancel -= d;
    }

    public void RemoveSignalAdditionalTouch(Action<FUICollider, FTouch> d)
    {
        mSignalAdditionalTouch -= d;
    }
}
