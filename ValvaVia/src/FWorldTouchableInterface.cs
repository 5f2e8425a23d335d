/*
 * Turns world-view touches into camera drag state and hands taps to the world page when the page
 * claims them. The first finger takes touch id 0 through the single-touch callbacks. Finger 1
 * arrives through HandleAdditionalTouch and takes id 1; -1 means no touch. HandleUpdate runs each
 * frame between StartUpdating and StopUpdating and decays the previous glide velocity while
 * dragging. Every touch entry point first checks IsCameraMovementAllowed, which returns false, so
 * the handlers return early. HandleSingleTouchEnded and HandleSingleTouchCanceled still reset both
 * ids.
 */
using UnityEngine;
using System.Collections.Generic;


public class FWorldTouchableInterface : FSingleTouchableInterface
{	
	/// <summary>
	/// -1 while no first touch is held; HandleSingleTouchBegan sets it to 0.
	/// </summary>
	protected int mFirstTouchID;
	protected Vector3 mFirstStartScreenPos;
	protected Vector3 mFirstScreenPos;
	/// <summary>
	/// Cleared when a first touch begins and set on its first move.
	/// </summary>
	protected bool mFirstTouchUpdated=false;


	protected Vector3 mStartWorldPos;

	/// <summary>
	/// -1 unless finger 1 is down; HandleAdditionalTouch sets it to 1 on Began and clears it after
	/// Ended or Canceled.
	/// </summary>
	protected int mSecondTouchID;
	protected Vector3 mSecondStartScreenPos;
	protected Vector3 mSecondScreenPos;
	protected float mStartFirstSecondPosDist;
	protected float mStartZoomHeight;

	protected bool mCanDrag;
	protected bool mDragging;
	protected bool mGliding;

	protected bool mOutOfBounds;
	protected bool mZoomOutOfBounds;

	/// <summary>
	/// Starts at 0, so the first HandleUpdate measures time since startup; the 0.1 second cap then
	/// limits it.
	/// </summary>
	protected float mLastHandleUpdateTime;

	protected Vector3 mLastDragLookAtPos;

	protected float mLastDragUpdateTime;

	protected float mDragStartTime;
	/// <summary>
	/// True while either finger is tracked.
	/// </summary>
	protected bool TouchStarted {get{return mFirstTouchID != -1 || mSecondTouchID != -1;}}
	protected bool HaveFirstTouch {get{return mFirstTouchID != -1;}}
	protected bool HaveSecondTouch {get{return mSecondTouchID != -1;}}

	protected Vector3 mVelocity;
	/// <summary>
	/// While dragging, HandleUpdate decays this with cPrevGlideDrag and zeroes it once
	/// cPrevGlideDragTimeout has passed since the drag started.
	/// </summary>
	protected Vector3 mPrevGlideVelocity;

	protected Rect mMinZoomLookAtPosBoundaries;
	protected Rect mMaxZoomLookAtPosBoundaries;

	protected bool mFlyingEnabled;
	protected Vector3 mFlyingStartPos;
	protected Vector3 mFlyingEndPos;
	protected float mFlyingDuration;
	protected float mFlyingCurrentTime;
	protected string mFlyingName;

	public bool FlyingEnabled{get{return mFlyingEnabled;}}

	public string LogName{get{return "WorldTouchableInterface";}}

	/// <summary>
	/// In 160-dpi pixels; ConvertPixelsToCurrentPPI scales it, so on a 320-dpi screen a drag needs
	/// more than 50 screen pixels.
	/// </summary>
	protected const float cDefaultDragThreshold = 25.0f;
	protected const float cReducedDragPercent = 0.5f;
	protected const float cGlideCutoffSpeed = 10.0f;
	/// <summary>
	/// Velocity entries older than this many seconds are removed by RemoveOldVelocityEntries.
	/// </summary>
	protected const float cGlideSetWindow = 0.25f;
	protected const float cGlideDrag = 4.0f;
	protected const float cPrevGlideDrag = 10.0f;
	protected const float cPrevGlideDragTimeout = 0.25f;
	protected const float cMaxGlideSpeed = 500.0f;

	protected List<FWorldScrollVelocityEntry> mVelocityEntries = new List<FWorldScrollVelocityEntry>();

	protected const float cRestoreExponent = 1.5f;
	protected const float cMinRestoreFactor = 6.0f;
	protected const float cSoftBoundaryPercent = 0.25f;
	protected const float cHardBoundaryPercent = 1.0f;

	protected const float cZoomRestoreExponent = 5.5f;
	protected const float cMinZoomRestoreFactor = 8.0f;
	protected const float cZoomTensionDistance = 2.0f;

	protected const float cFlyingDuration = 0.45f;
	
	protected Vector2 mTerrainSizeOnScreen = new Vector2(20.0f, 20.0f);
	protected Vector2 mTerrainSafeZoneOffsetMin = new Vector2(-10.0f, -10.0f);
	protected Vector2 mTerrainSafeZoneOffsetMax = new Vector2(10.0f, 10.0f);
	
	/// <summary>
	/// True when the world page's HandleWorldTap claimed the first touch. While set, move, release
	/// and cancel go to the page, and finger 1 is ignored.
	/// </summary>
	protected bool mUIOwnsTap;
	protected FWorld mVisWorld;
	protected FPageWorld mPageVisWorld;

	/// <summary>
	/// visWorld must be non-null, since its PageVisWorld is read straight away.
	/// </summary>
	public FWorldTouchableInterface(FWorld visWorld)
	{
		mVisWorld = visWorld;
		mPageVisWorld = mVisWorld.PageVisWorld;

		mFirstTouchID = -1;
		mSecondTouchID = -1;
		mStartFirstSecondPosDist = 0.0f;
		mCanDrag = true;
		mDragging = false;
		mGliding = false;
		mOutOfBounds = false;
		mZoomOutOfBounds = false;
		mLastDragUpdateTime = 0.0f;
		mDragStartTime = 0.0f;
		mVelocity = Vector3.zero;
		mPrevGlideVelocity = Vector3.zero;
		mFlyingEnabled = false;
		mFlyingDuration = 0.0f;
		mFlyingCurrentTime = 0.0f;
		mUIOwnsTap = false;
	}
		
	/// <summary>
	/// Registers HandleUpdate with Futile for every frame until StopUpdating removes it.
	/// </summary>
	public void StartUpdating()
	{
		Futile.Instance.AddSignalUpdate(HandleUpdate);

		InitializeLookAtPosBoundaries();
	}

	public void StopUpdating()
	{
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}
	
	public FNode SingleTouchableNode
	{
		get {return null;}
	}
	
	public bool WantAdditionalTouches
	{
		get {return true;}
	}
	
	/// <summary>
	/// Only finger 1 counts as the second touch. The id is set before the Began handler runs and
	/// cleared after the Ended handler, so both handlers see it as held.
	/// </summary>
	public void HandleAdditionalTouch(FTouch touch)
	{
		if(touch.FingerID != 1)
        {
            return;
        }

        if(!IsCameraMovementAllowed())
        {
            return;
        }

        if (mUIOwnsTap)
        {
            return;
        }


        if(touch.Phase == TouchPhase.Began) 
		{
			mSecondTouchID = 1;
			HandleSecondTouchBegan(touch);
		}
		else if(touch.Phase == TouchPhase.Moved)
		{
			HandleSecondTouchUpdate(touch);
		}
		else if(touch.Phase == TouchPhase.Ended || touch.Phase == TouchPhase.Canceled)
		{
			HandleSecondTouchEnded(touch);
			mSecondTouchID = -1;
		}

	}

	/// <summary>
	/// Swaps the ids and both screen positions of the two touches together, keeping each touch's
	/// data consistent.
	/// </summary>
	protected void SwapTouches()
	{
		FCoreUtil.Swap(ref mFirstTouchID, ref mSecondTouchID);
		FCoreUtil.Swap(ref mFirstStartScreenPos, ref mSecondStartScreenPos);
		FCoreUtil.Swap(ref mFirstScreenPos, ref mSecondScreenPos);
	}

	public bool IsCameraMovementAllowed()
	{
        // Because this returns false, every touch handler in this class takes its early-return
        // path.
        return false;
	}

	// IFSingleTouchableInterface functions

	public bool HandleSingleTouchBegan(FTouch touch, FSingleTouchableInterface ignoreTouchable = null)
	{
		if (!IsCameraMovementAllowed())
		{
			return true;
		}

		//only grab a new ID if we're not already grabbing it
		if (mFirstTouchID < 0)
		{
			mFirstTouchID = 0;
			return HandleFirstTouchBegan(touch);
		}

		return true;
	}

	public void HandleSingleTouchMoved(FTouch touch)
	{
		if (!IsCameraMovementAllowed())
		{
			return;
		}

		HandleFirstTouchUpdate(touch);
	}

	public void HandleSingleTouchEnded(FTouch touch)
	{
		if (IsCameraMovementAllowed())
		{
			HandleFirstTouchEnded(touch);
		}

		// Both ids are reset even when movement is not allowed, so lifting the first finger also
		// releases the second.
		mFirstTouchID = -1;
		mSecondTouchID = -1;
	}

	public void HandleSingleTouchCanceled(FTouch touch)
	{
		if (IsCameraMovementAllowed())
		{
			HandleFirstTouchCanceled(touch);
		}

		mFirstTouchID = -1;
		mSecondTouchID = -1;
	}

	public bool GetIsEnabled()
	{
		return true;
	}

	protected bool HandleFirstTouchBegan(FTouch touch)
	{
		// Records the start position for the drag test in HandleFirstTouchEnded and resets the
		// drag state for the new touch.
		Vector3 currentScreenPos = FWorld.ConvertFutileTouchToScreenPos(touch);
		mFirstStartScreenPos = currentScreenPos;
		mFirstScreenPos = currentScreenPos;
		mDragging = false;
		mFirstTouchUpdated = false;

		// Uses realtime, so pausing or scaling game time does not affect drag timing.
		mLastDragUpdateTime = Time.realtimeSinceStartup; 
		mDragStartTime = mLastDragUpdateTime;

		mVelocityEntries.Clear();

		// If we are not currently dragging, check to see if anything in the UI handle the world tap
		if (!mDragging)
		{
			// If the page handles the tap, the rest of this touch is forwarded to it instead of
			// moving the camera.
			if (mPageVisWorld.HandleWorldTap(touch))
			{
				mUIOwnsTap = true;
			}
			else
			{
				mUIOwnsTap = false;
			}
		}
		else
		{
			mUIOwnsTap = false;
		}

		return true;
	}

	protected void HandleFirstTouchUpdate(FTouch touch)
	{
		mFirstTouchUpdated = true;

		if (mUIOwnsTap)
		{
			mPageVisWorld.HandleWorldMove(null, touch);
			return;
		}
	}

	protected void HandleFirstTouchEnded(FTouch touch)
	{
		Vector3 currentScreenPos = FWorld.ConvertFutileTouchToScreenPos(touch);
			
		if (mUIOwnsTap)
		{
			mPageVisWorld.HandleWorldRelease(null, touch);
			mUIOwnsTap = false;
			return;
		}

		// For example, at 160 dpi the threshold is 25 pixels, so a release 30 pixels from where
		// the touch started counts as a drag.
		bool isDrag = Vector3.Distance(currentScreenPos, mFirstStartScreenPos) > ConvertPixelsToCurrentPPI(cDefaultDragThreshold);
		bool wasDragging = mDragging;
		
		// For now, stop any dragging when first touch ends,
		// because while its movement is ignored
		// while in two touch dragging, if it ends, we stop
		mCanDrag = true;
		mDragging = false;

		// A plain tap on an active world zeroes both velocities, which stops any glide in
		// progress.
		if (!wasDragging && !isDrag && mVisWorld.IsActive)
		{
			mVelocity = Vector3.zero;
			mPrevGlideVelocity = Vector3.zero;
		}

		mVelocityEntries.Clear();
	}

	protected void HandleFirstTouchCanceled(FTouch touch)
	{
		mCanDrag = true;
		mDragging = false;

		if (mUIOwnsTap)
		{
			mPageVisWorld.HandleWorldCancel(null, touch);
			mUIOwnsTap = false;
		}
	}

	// two finger drags
	protected void HandleSecondTouchBegan(FTouch touch)
	{

		// A second finger starts a drag directly, stops gliding and cancels any camera flight.
		mDragging = true;
		mVelocity = Vector3.zero;
		mPrevGlideVelocity = Vector3.zero;
		mGliding = false;

		mFlyingEnabled = false;
	}
	
	protected void HandleSecondTouchUpdate(FTouch touch)
	{
		Vector3 currentScreenPos =  FWorld.ConvertFutileTouchToScreenPos(touch);

		// The position is stored before ProcessMove and ProcessZoom run, so they read the current
		// second-finger position.
		mSecondScreenPos = currentScreenPos;
		
		ProcessMove();
		ProcessZoom();
	}

	protected void HandleSecondTouchEnded(FTouch touch)
	{
	}

	/// <summary>
	/// Each axis keeps (1 - dt*k) of its value: with dt 0.016, k 10 and vel.x 100, vel.x becomes
	/// 84. If the product exceeds 1, the sign would flip, so x and z are clamped to 0 instead; y is
	/// not clamped.
	/// </summary>
	protected void DecelVelocity(ref Vector3 vel, float decelConstant, float dt)
	{
		// decelerate
		Vector3 decel = dt * decelConstant * vel;
		
		vel = vel - decel;

		if(decel.x > 0 && vel.x < 0)
		{
			vel.x = 0.0f;
		}
		
		if(decel.x < 0 && vel.x > 0)
		{
			vel.x = 0.0f;
		}
		
		if(decel.z > 0 && vel.z < 0)
		{
			vel.z = 0.0f;
		}
		
		if(decel.z < 0 && vel.z > 0)
		{
			vel.z = 0.0f;
		}
	}

	protected void HandleUpdate()
	{
		float now = Time.realtimeSinceStartup;
		float dt = now - mLastHandleUpdateTime;
		mLastHandleUpdateTime = now;

		// With dt capped at 0.1 and cPrevGlideDrag at 10, DecelVelocity removes at most the whole
		// velocity in one frame.
		if (dt > 0.1f) // if a frame causes a hiccup, don't let it cause our velocity to spike.
		{
			dt = 0.1f;
		}
		
		if(mDragging)
		{
			DecelVelocity(ref mPrevGlideVelocity, cPrevGlideDrag, dt);

			if(now - mDragStartTime > cPrevGlideDragTimeout)
			{
				mPrevGlideVelocity = Vector3.zero;
			}
		}
	}

	protected void ProcessMove()
	{

	}

	protected void ProcessZoom()
	{

	}

	protected void RemoveOldVelocityEntries()
	{
		float now = Time.realtimeSinceStartup;
		
		// Iterating backward keeps RemoveAt from shifting unvisited entries and skipping one.
		for(int i = mVelocityEntries.Count-1; i >= 0; --i)
		{
			if(now - mVelocityEntries[i].Time > cGlideSetWindow)
			{
				mVelocityEntries.RemoveAt(i);
			}
		}
	}

	protected void InitializeLookAtPosBoundaries()
	{
	}

	/// <summary>
	/// zoom is clamped to 0..1, and each edge is interpolated from the min-zoom rect to the
	/// max-zoom rect. For example, xMin of -10 and -20 at zoom 0.5 gives -15, and zoom 1.5 behaves
	/// like 1.
	/// </summary>
	public void CalcLookAtBoundariesForCurrentZoom(float zoom, out float xmin, out float ymin, out float xmax, out float ymax)
	{
		zoom = Mathf.Clamp(zoom, 0.0f, 1.0f);

		xmin = Mathf.Lerp(mMinZoomLookAtPosBoundaries.xMin, mMaxZoomLookAtPosBoundaries.xMin, zoom);
		ymin = Mathf.Lerp(mMinZoomLookAtPosBoundaries.yMin, mMaxZoomLookAtPosBoundaries.yMin, zoom);
		xmax = Mathf.Lerp(mMinZoomLookAtPosBoundaries.xMax, mMaxZoomLookAtPosBoundaries.xMax, zoom);
		ymax = Mathf.Lerp(mMinZoomLookAtPosBoundaries.yMax, mMaxZoomLookAtPosBoundaries.yMax, zoom);
	}

	/// <summary>
	/// Clears movement and flight state only; touch ids and velocities are left unchanged.
	/// </summary>
	public void ClearMovementFlags()
	{
		mDragging = false;
		mGliding = false;
		mOutOfBounds = false;
		mZoomOutOfBounds = false;
		mFlyingEnabled = false;
		mFlyingName = "";
	}

	public static float ConvertPixelsToCurrentPPI (float pixelSize)
	{
		// Unity reports 0 when it cannot determine the screen dpi, so such readings fall through
		// to the unscaled size.
		float curPPI = Screen.dpi;
		
		// handle android devices like the ps vita, throw out any odd numbers
		if (curPPI < FMath.Epsilon)
		{
			return pixelSize;
		}
		
		float targetSize = (float)pixelSize;
		// For example, 25 at 480 dpi gives 25/160*480 = 75 pixels.
		float sizeRatio = targetSize / 160.0f; //definition of DPI says "OneDpi = 160pixels/inch"
		
		return sizeRatio * curPPI;
	}
}
