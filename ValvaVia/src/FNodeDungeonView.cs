/*
 * Scrolls a camera across the level. The base scroll node scrolls a dummy node sized to the
 * level's on-screen extents, and on each update the camera moves to the world position matching
 * the dummy's offset. SizeForWorld must run first: it measures the visible width through the
 * camera to get a pixel-to-world ratio, computes the level's half extents and centre from the tile
 * bounds, sizes the dummy and starts the scroll at the camera's current position. Until it has
 * run, HandleUpdate does nothing. Arrow keys keep per-axis direction counters that HandleUpdate
 * turns into continuous scrolling, while each gamepad stick event scrolls directly. Removal from
 * the stage clears the counters and the ready flag, so SizeForWorld has to run again.
 */
using UnityEngine;

/**
 * Controls a 3D trimetric view of the level
 */

public class FNodeDungeonView : FScrollNode
{
	/// <summary>
	/// Holds the camera; the Camera property reads it from and replaces it on this node.
	/// </summary>
	protected FNodeCustomCamera mCustomCamera;

	public Camera Camera {
		get {
			return mCustomCamera.CustomCamera;
		}
		set {
			mCustomCamera.SetCustomCamera(value);
		}
	}

	protected FDimNode mDummyScroll; // used to scroll the map

	// Dimensions of the camera rect that can see level
	protected float mHalfWidth;
	/// <summary>
	/// Both are zero until SizeForWorld runs; the scroll-to-world conversions scale by them.
	/// </summary>
	protected float mHalfHeight;
    
    protected bool mInit;

    /// <summary>
    /// Net direction per axis from held arrow keys. Each press adds or subtracts 1 and the matching
    /// release undoes it, so holding Left and Right together gives 0.
    /// </summary>
    protected int KeyboardHorizScroll = 0;
    protected int KeyboardVertScroll = 0;
    protected bool mHasHandledDownEvent = false; // So we don't lose the keyboard focus when a key is lifted up and we're not the keyboard focus.

	protected Vector2 mDragStart = Vector2.zero; // vertical, horizontal

	/// <summary>
	/// World position of the level's visible centre; a dummy scroll offset of zero corresponds to
	/// this point.
	/// </summary>
	protected Vector3 mMapVisCenter = Vector2.zero;

	// Motion speeds (pixels per second)
	protected const float cScrollSpeed = 25;

	public FNodeDungeonView(string name) : base(name)
	{
		mDummyScroll = new FDimNode(name + ".DummyScroll");
		// Scrolling moves this dummy, never the camera directly; the camera follows it in
		// HandleUpdate.
		this.mNodeToScroll = mDummyScroll;

		mCustomCamera = new FNodeCustomCamera();

		mDummyScroll.SetParent(this);
		mCustomCamera.SetParent(this);

		// Children of the font node don't position off the parent node, so instead expand it into the frame node
		mCustomCamera.ExpandToFill(this);
		
		ClipToExtents = true;

		// Force us to always be scrollable
		CanScrollWhenHeightFits = true;
		CanScrollWhenWidthFits = true;
	}
	
	/// <summary>
	/// Fixes the scroll range in pixels for a level. For example, with a frame 1000 pixels wide
	/// showing 20 world units, the ratio is 50, and a level half-width of 10 units gives a dummy
	/// 1000 pixels wide. A null world leaves every field unchanged.
	/// </summary>
	public void SizeForWorld(FWorld world)
	{
		if (world == null)
		{
			return;
		}

		// Get world/pixel information

		Vector3 viewportBottomLeft = Camera.ViewportToWorldPoint(new Vector3(0, 1, 0));

		// Distance between the two top corners of the viewport, giving the visible width in world
		// units.
		float visibleWidth = Vector3.Distance(Camera.ViewportToWorldPoint(new Vector3(1, 1, 0)), viewportBottomLeft);
		float pixelToWorldRatio = Extents.width / visibleWidth;

		FPoint2 maxPoint = world.MaxValidTile;
		FPoint2 minPoint = world.MinValidTile;

		// Height is measured between these two opposite corners, while width uses the min and max
		// corners.
		FPoint2 world00 = new FPoint2(minPoint.x, maxPoint.z); // hit test at map extents
		FPoint2 world11 = new FPoint2(maxPoint.x, minPoint.z); // hit test at map extents

		Vector3 hitInfo00 = FWorld.TileCenterToVis(world00.x, world00.z);
		Vector3 hitInfo11 = FWorld.TileCenterToVis(world11.x, world11.z);

		Vector3 hitInfoMax = FWorld.TileCenterToVis(maxPoint.x, maxPoint.z);
		Vector3 hitInfoMin = FWorld.TileCenterToVis(minPoint.x, minPoint.z);

		mHalfWidth = Mathf.Abs((hitInfoMax - hitInfoMin).x) / 2.0f;
		mHalfHeight = Mathf.Abs((hitInfo00 - hitInfo11).y) / 2.0f;

		// Centre is the left edge plus the half-width horizontally, and the first corner's height
		// minus the half-height vertically.
		mMapVisCenter = new Vector3(
			hitInfoMin.x + mHalfWidth,
			hitInfo00.y - mHalfHeight,
			0
			);

		// Set up scroll box size to match level bounds in pixels
		float pixelHeight = pixelToWorldRatio * 2 * mHalfHeight;
		float pixelWidth = pixelToWorldRatio * 2 * mHalfWidth;
		mDummyScroll.DockInside(this, InnerDock.Center, pixelWidth, pixelHeight);
		// Starts the scroll so the camera does not jump from where it already is.
		SetScrollPosition(VisToScroll(Camera.transform.position));

		this.MarkDirtyRecursive();

		mInit = true;
	}
    
    /// <summary>
    /// Clears the ready flag and the key state, so a key released while this view is off stage
    /// cannot leave a counter stuck.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        mInit = false;
        KeyboardVertScroll = 0;
        KeyboardHorizScroll = 0;
        mHasHandledDownEvent = false;
    }
	
	/// <summary>
	/// The base update applies the scroll first, then the camera is placed at the matching world
	/// point while keeping its own z. Keyboard movement is applied last and uses unscaled delta
	/// time, so it keeps the same pace whatever Time.timeScale is.
	/// </summary>
	protected override void HandleUpdate()
	{
        if(!mInit)
        {
            return;
        }
        
        base.HandleUpdate();
        
        // Update camera to match scroll position

		Vector3 visScroll = ScrollToVis(mDummyScroll.Position);
		Camera.transform.position = new Vector3(visScroll.x, visScroll.y, Camera.transform.position.z);

		// Update dummy scroll position to match camera
		VisToScroll(Camera.transform.position);

        // Keyboard/gamepad input
        if(KeyboardHorizScroll != 0 || KeyboardVertScroll != 0)
        {
            // cScrollSpeed is applied here and again inside ScrollVert and ScrollHoriz. For
            // example, a counter of 1 at 0.02 seconds gives 0.5 here and a step of 12.5 after the
            // clamp.
            ScrollVert(KeyboardVertScroll * cScrollSpeed * Time.unscaledDeltaTime);
            ScrollHoriz(KeyboardHorizScroll * cScrollSpeed * Time.unscaledDeltaTime);
        }
	}

	/// <summary>
	/// Turns the dummy's offset into a fraction of its half size, then scales that by the level's
	/// half extents around the centre, with the sign inverted. It computes this from
	/// mDummyScroll.Position. For example, Position.x equal to half the dummy's width gives h = 1
	/// and fwd = -mHalfWidth, before the fixed trimetric offset is added.
	/// </summary>
	protected Vector3 ScrollToVis(Vector2 scrollPos)
	{
		//  Dumb conversion from map scroll to camera
        float h = mDummyScroll.Position.x / (mDummyScroll.Extents.width / 2.0f);
        float v = mDummyScroll.Position.y / (mDummyScroll.Extents.height / 2.0f);
        float fwd = -h * mHalfWidth;
        float bkwd = -v * mHalfHeight;

		return mMapVisCenter + new Vector3(fwd - 1.4f, bkwd + 2.8f, 0); // adjust for trimetric look
    }

	/// <summary>
	/// Maps a world position to a dummy offset: the distance from the centre over the half extent,
	/// times half the dummy's size. A camera at mMapVisCenter gives (0, 0).
	/// </summary>
	protected Vector2 VisToScroll(Vector3 vis)
	{
		Vector3 delt = mMapVisCenter - vis;
        float hscroll = delt.x / mHalfWidth * mDummyScroll.Extents.width / 2.0f;
        float vscroll = delt.y / mHalfHeight * mDummyScroll.Extents.height / 2.0f;
		return new Vector2(hscroll, vscroll);
	}
    
	/// <summary>
	/// The step is scaled by cScrollSpeed and clamped to the scroll limits before it is added to
	/// the current position.
	/// </summary>
	protected void ScrollHoriz(float amount)
	{
        float newScrollX = Mathf.Clamp(amount * cScrollSpeed, GetMinScrollX(), GetMaxScrollX());
		
		SetScrollPosition(mNodeToScroll.Position.x + newScrollX, mNodeToScroll.Position.y);
	}
    
	protected void ScrollVert(float amount)
	{
        float newScrollX = Mathf.Clamp(amount * cScrollSpeed, GetMinScrollX(), GetMaxScrollX());
		
		SetScrollPosition(mNodeToScroll.Position.x, mNodeToScroll.Position.y + newScrollX);
	}

    /// <summary>
    /// Both stick axes are inverted, and an event consumes at most one axis, X being checked first.
    /// </summary>
    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
		if (e.ConsumeMatchingGamepadEvent(this, FButtonCodes.GamepadStickX, true, false)) {
			ScrollHoriz(-e.Val * cScrollSpeed * deltaTime);
			return;
        }
        else if (e.ConsumeMatchingGamepadEvent(this, FButtonCodes.GamepadStickY, true, false)) {
			ScrollVert(-e.Val * cScrollSpeed * deltaTime);
			return;
        }
	}

	/// <summary>
	/// Presses change the counters and set mHasHandledDownEvent. Left adds and Right subtracts on
	/// the horizontal counter, Up subtracts and Down adds on the vertical one, and each release
	/// reverses its key's press.
	/// </summary>
	public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
	{
        if(e.ConsumeMatchingKeyEvent(this, KeyCode.LeftArrow, EventModifiers.None, true, true)) {
			KeyboardHorizScroll++;
            mHasHandledDownEvent = true;
			return;
        }
        else if(e.ConsumeMatchingKeyEvent(this, KeyCode.RightArrow, EventModifiers.None, true, true)) {
			KeyboardHorizScroll--;
            mHasHandledDownEvent = true;
			return;
        }
        else if(e.ConsumeMatchingKeyEvent(this, KeyCode.UpArrow, EventModifiers.None, true, true)) {
			KeyboardVertScroll--;
            mHasHandledDownEvent = true;
			return;
        }
        else if(e.ConsumeMatchingKeyEvent(this, KeyCode.DownArrow, EventModifiers.None, true, true)) {
			KeyboardVertScroll++;
            mHasHandledDownEvent = true;
			return;
        }
        else if(mHasHandledDownEvent)
        {
            if(e.ConsumeMatchingKeyEvent(this, KeyCode.LeftArrow, EventModifiers.None, false, true)) {
			    KeyboardHorizScroll--;
			    return;
            }
            else if(e.ConsumeMatchingKeyEvent(this, KeyCode.RightArrow, EventModifiers.None, false, true)) {
                KeyboardHorizScroll++;
			    return;
            }
            else if(e.ConsumeMatchingKeyEvent(this, KeyCode.UpArrow, EventModifiers.None, false, true)) {
	    		KeyboardVertScroll++;
	    		return;
            }
            else if(e.ConsumeMatchingKeyEvent(this, KeyCode.DownArrow, EventModifiers.None, false, true)) {
	    		KeyboardVertScroll--;
	    		return;
            }
        }
	}

}
