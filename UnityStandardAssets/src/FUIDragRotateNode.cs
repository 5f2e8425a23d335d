/*
 * Turns drag gestures on a child FUICollider into rotation of an attached Unity Transform. A press
 * stores the touch position. Each move rotates by the change since the stored position, scaled by
 * RotationSpeed, and then stores the new position. Release and cancel both apply one final move
 * before clearing the touch flag.
 */
using UnityEngine;

public class FUIDragRotateNode : FNode
{
    protected FUICollider mCollider;

    protected float mWidth;
    protected float mHeight;
    protected FSingleTouchableInterface mTouchStartChildNode;

    protected Vector2 mRotationSpeed = new Vector2(0.25f, 0);

    protected Vector2 mLastDragUpdatePos;

    protected bool mTouchStarted = false;
    

    public override float Width
    {
        get { return mWidth; }
        set { mWidth = value; }
    }

    public override float Height
    {
        get { return mHeight; }
        set { mHeight = value; }
    }

    public Vector2 RotationSpeed
    {
        get { return mRotationSpeed; }
        set { mRotationSpeed = value; }
    }

    public FUICollider Collider {
        get { return mCollider; }
    }


    public Transform ControlledTransform
    {
        get;
        set;
    }


    public FUIDragRotateNode(string name) : base(name)
    {
        // The collider is parented to this node and forwards its signals here; cancel is handled
        // the same way as release.
        mCollider = new FUICollider(Name + "Collider", true);
        mCollider.SetParent(this);

        mCollider.AddSignalPress(HandleTapStart);
        mCollider.AddSignalMove(HandleTapMove);
        mCollider.AddSignalRelease(HandleTapEnd);
        mCollider.AddSignalCancel(HandleTapEnd);
    }

    public void SetControlledGameObject(GameObject go)
    {
        // A null game object leaves any previously set transform in place.
        if(go != null)
        {
            ControlledTransform = go.transform;
        }
    }

    public override void SelfResizeExtents()
    {
        if (HasConstraints() && CalculateExtents())
        {
            Rect extents = GetExtentsForSelfResizeOverload();
            Position = extents.center;

            Width = extents.width;
            Height = extents.height;
        }
    }

    protected virtual void HandleTapStart(FUICollider collider, FTouch touch)
    {
        mTouchStarted = true;
        mLastDragUpdatePos = touch.Position;
    }

    protected virtual void HandleTapMove(FUICollider collider, FTouch touch)
    {
        Vector2 pos = touch.Position;
        // With the default speed of (0.25, 0), a 40-point drag to the right turns the transform
        // -10 degrees about its up axis, and vertical drags do nothing.
        var diff = pos - mLastDragUpdatePos;

        if (ControlledTransform != null)
        {
            ControlledTransform.Rotate(Vector3.up, -diff.x * RotationSpeed.x);
            ControlledTransform.Rotate(Vector3.right, diff.y * RotationSpeed.y);
        }       

        mLastDragUpdatePos = touch.Position;
    }

    protected virtual void HandleTapEnd(FUICollider collider, FTouch touch)
    {
        // The final position is applied so movement since the last move signal is not lost.
        HandleTapMove(collider, touch);
        mTouchStarted = false;
    }
}
