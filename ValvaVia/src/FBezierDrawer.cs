/*
 * Draws a timed cubic Bezier arc with a LineRenderer, from a point offset from this object to a
 * fixed or tracked endpoint. Draw stores the control points and starts the timer. Update then
 * rebuilds the inner control points each frame, follows the tracked Transform, draws a growing
 * prefix of 50 segments and narrows the line over time. Once the timer reaches zero, Clear hides
 * the line and Update stops. Init, which Start calls, must create mLineRenderer before Update uses
 * it.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class FBezierDrawer : MonoBehaviour
{
    protected static readonly Vector3 cDefaultOffset = new Vector3(0.0f, 1.0f, 0.0f);

    private void Start()
    {
        Init();
    }

    public void Init()
    {
        if(mInitialized)
        {
            return;
        }
        mInitialized = true;

        if(mLineRenderer == null)
        {
            mLineRenderer = FUtil.GetOrCreateComponent<LineRenderer>(gameObject);
            mLineRenderer.widthMultiplier = 0.2f; // HACK: because we scale in/out we need to have the widthMultiplier scaled before we use SetPosition()
        }
    }

    private void Update()
    {
        if(mControlPoints == null || mControlPoints.Length < 4)
        {
            return;
        }

        if(mEndPointTracker != null)
        {
            // The tracked end is lifted by the same one-unit offset as the start point.
            mControlPoints[3] = mEndPointTracker.position + cDefaultOffset;
        }

        // 0 is startPoint or end
        // 3 is endpoint or start
        // 1 + 2 are desired, and will be calculated here like
        Vector3 distance = mControlPoints[3] - mStartPoint;

        // The inner control points sit at a quarter and three quarters of the way along, both
        // raised by mMidpointHeight, which gives a symmetric arch. Start (0,1,0), end (8,1,0) and
        // height 2 give P1 (2,3,0) and P2 (6,3,0).
        mControlPoints[1] = mStartPoint + (distance * 0.25f) + Vector3.up * mMidpointHeight;
        mControlPoints[2] = mControlPoints[3] - (distance * 0.25f) + Vector3.up * mMidpointHeight;

        // draw
        DoDraw();

        const float cMaxLineWidth = 0.15f;
        const float cMinLineWidth = 0f;

        // The value runs from 0 when the timer equals mStartTime to 1 when the timer reaches 0.
        // With time 2 and timer 1.5 it is 0.25.
        float normalizedTime = Mathf.InverseLerp(mStartTime, 0, mTimer);
        mLineRenderer.widthMultiplier = GoEaseQuadratic.EaseOut(1f - normalizedTime, cMinLineWidth, cMaxLineWidth);
        // Multiplying by 5 makes the arc finish growing in the first fifth of the duration. After
        // 0.2 s of a 2 s draw, 0.1×5 gives 25 of 50 segments. Lerp clamps, so the count stays at
        // 50 after that.
        mSegmentsToShow = (int)Mathf.Lerp(0, cSegmentCount, normalizedTime * 5);

        // update
        if(mTimer <= 0)
        {
            // After Clear, mControlPoints is null, so later Updates return early until Draw is
            // called again.
            Clear();
        }

        mTimer -= Time.deltaTime;
    }

    public void Draw(Vector3 offsetFromOrigin, float midPointHeight, Vector3 endPoint, float time)
    {
        mControlPoints = new Vector3[]
        {
            offsetFromOrigin,
            Vector3.zero,
            Vector3.zero,
            endPoint
        };

        mMidpointHeight = midPointHeight;
        mStartTime = time;
        mTimer     = time;
        // The Vector3 overload leaves any earlier mEndPointTracker in place. Only Clear resets it.
        mSegmentsToShow = 1;
    }

    public void Draw(Vector3 offsetFromOrigin, float midPointHeight, Transform endPoint, float time)
    {
        Draw(offsetFromOrigin, midPointHeight, endPoint.position, time);

        mEndPointTracker = endPoint;
    }

    protected void DoDraw()
    {
        if(mControlPoints == null || mControlPoints.Length < 4)
        {
            return;
        }

        mLineRenderer.positionCount = mSegmentsToShow;

        // Samples t = i/50 for i from 1, so t = 0 is never sampled and the full arc ends exactly
        // on control point 3.
        for(int nI = 1; nI <= mSegmentsToShow; nI++)
        {
            float currentTime = (float)nI / (float)cSegmentCount;
            Vector3 bezierPoint = CalculateCubicBezierPoint(currentTime, mStartPoint, mControlPoints[1], mControlPoints[2], mControlPoints[3]);
            mLineRenderer.SetPosition(nI - 1, bezierPoint);
        }
    }

    public void Clear()
    {
        mControlPoints = null;
        mLineRenderer.positionCount = 0;
        mEndPointTracker = null;
    }

    /// <summary>
    /// Uses the Bernstein form of the cubic. At t = 0.5 the weights are 0.125, 0.375, 0.375 and
    /// 0.125.
    /// </summary>
    protected Vector3 CalculateCubicBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;
        float uuu = uu * u;
        float ttt = tt * t;

        Vector3 p = uuu * p0;
        p += 3 * uu * t * p1;
        p += 3 * u * tt * p2;
        p += ttt * p3;

        return p;
    }

    #region Properties

    protected Vector3 mStartPoint
    {
        // Control point 0 is an offset, not a position. It is added to this object's position and
        // lifted one unit.
        get { return (mControlPoints.Length == 0) ? Vector3.zero : transform.position + mControlPoints[0] + cDefaultOffset; }
    }

    #endregion

    #region Fields

    protected const float cMaxLineWidth = 0.15f;
    protected const float cMinLineWidth = 0f;
    protected const int cSegmentCount = 50;

    protected LineRenderer mLineRenderer;
    protected Vector3      mOriginOffset;
    protected Vector3[]    mControlPoints;
    protected Transform    mEndPointTracker = null;
    protected float        mMidpointHeight;

    protected bool  mInitialized = false;

    protected float mTimer;
    protected float mStartTime;
    protected int mSegmentsToShow = 1;

    #endregion
}
