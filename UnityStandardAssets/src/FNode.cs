using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

/**
 * Base class for all futile visual elements. Most things you will display should extend this.
 */
public class FNode : System.IDisposable, IDelayedDispose, IEntity, FInputHandlerInterface {
	
	protected Vector2 mPosition;
	protected Vector2 mScale;
	protected float mRotation;
	protected float mSkewX;
	protected float mSkewY;
	
	// Precalculated values
	protected float mRotationSin;
	protected float mRotationCos;
	protected float mSkewXTan;
	protected float mSkewYTan;
	protected float mSortZ;
	
	private static Queue<FNode> MarkDirtyQueue = new Queue<FNode>();
	
	private static Stack<FNode> Ancestors = new Stack<FNode>();

	protected FNode mParent;
	
	protected bool mMatrixIsDirty;
	
	protected FMatrix mMatrix;
	public FMatrix mConcatenatedMatrix;
	
	protected FMatrix mInverseConcatenatedMatrix;
	protected FMatrix mScreenConcatenatedMatrix;
	protected FMatrix mScreenInverseConcatenatedMatrix;
	
	protected bool mNeedSpecialMatrices;

	protected float mAlpha;
	protected float mConcatenatedAlpha;
	protected bool mAlphaIsDirty;
	
	protected Color mColor;
	protected Color mConcatenatedColor;
	
	protected bool mOnStage;
	
	protected int mDepth;
	protected FStage mStage;
	
	public Rect _mExtentsDoNotCallDirectly;
	
	protected int mOldChildNodesHash;
	protected bool mShouldSortByZ;
	
	protected bool mUseChildExtents;
	
	public object mData;
	
	protected FEntityActionList mEntityActionList;
	
	public bool mDeferRedraw;
	
	private FConstraint mLeftConstraint;
	private FConstraint mRightConstraint;
	private FConstraint mTopConstraint;
	private FConstraint mBottomConstraint;
	
	protected const float cControllerTabInterval = 0.2f;

	// Dirty checks go from the leaves to the root while constraints compute top down,
	// so the dirty checks have to re-occur once the constraints compute.
	private bool InteralExtentsMode;

	private bool mChangedToInvis;

	// The cached clipping info is not cleared until it is recomputed.
	private bool CachedClippingInfo;
	private Vector2 CachedMinClip;
	private Vector2 CachedMaxClip;
	
	private bool mParentClippingCashed;

	public float HackFinalRotation;
	
	public float HackFinalY;
	
	private bool mDebugMe;
	public bool DebugMe2;
	
	private bool mUserPosition;

	public bool NestedClipping;
	private bool mClippingDepthUpdatedLastFrame;
	private bool mExtentsCalculatedLastFrame;
	private bool mClippingSteadyLastFrame;
	private int childGuid;

	protected bool mVisible = true;

	protected List<FNode> mChildNodes = new List<FNode>();

	public Color mAdditiveTintColor = new Color(0.0f, 0.0f, 0.0f,0.0f);

	protected bool mSnapPosition = true;
	
	protected bool mDirty = true;
	
	protected bool mUseConcatenatedColor = true;
	protected bool mUseConcatenatedAlpha = true;
	
	protected List<WeakReference<FNode>> mConstraintChildren = new List<WeakReference<FNode>>();
	
	protected float mNextControllerTabTime = -float.MaxValue;

	protected Vector3 mLastRootMotionPosition = Vector3.zero;
	public int mBadTextureFrame = -1;
	protected float mLastConcatAlpha = 1.0f;

	#region Recycling

	public const int cRecycleTop = -2;

	public int AutoRecycleID = 0;
	public int ManualRecycleID = -1; // Defaults to the AutoRecycleID.
	private bool RecycleAddressDirty = true; // For non-stage nodes, you'll need to call UpdateRecycleAddress() after doing your business.
	public List<int> RecycleAddress = new List<int>(); // The IDs of all the nodes up to the root. Use HasSameRecycleSignature() to compare.
	public int RecycleCounter = 0;
	public F3DTracker RecycleRef;

	#endregion

	#region Render Layer Tracking

	public class RLTracking
	{
		public FNode mNode;
		public FRenderLayer mLayer;
		public int mLayerGeneration;
		
		public int mNumVerts;
		
		public int mStartingVert = -1;
		
		
		public int mNumTris = 1;
		
		public int mStartingIndex = -1;

	}

	#endregion

	public enum LayoutStyles
	{
		Landscape = 0,
		Portrait = 1,
		Horizontal = 2,
		Vertical = 3,
	}

	public enum Sides
	{
		Left = 0,
		Right = 1,
		Top = 2,
		Bottom = 3,
		CenterX = 4,
		CenterY = 5,
		// the centre on whichever axis the side is used for (a label's justification)
		Center = 6,
		// other names the callers use for the same sides
		Middle = CenterY,
		Up = Top,
		Down = Bottom,
		West = Left,
		LEFT = Left,
		RIGHT = Right,
		TOP = Top,
		BOTTOM = Bottom,
		MIDDLE = CenterX,
		CENTER = CenterY,
	}

	// Which of the four FConstraint slots a constraint fills.
	public enum Constraint
	{
		Left = 0,
		Right = 1,
		Top = 2,
		Bottom = 3,
	}

	// Position inside a reference node, used by DockInside. The later names are other names the
	// callers use for the same positions.
	public enum InnerDock
	{
		TopLeft = 0,
		Top = 1,
		TopRight = 2,
		Left = 3,
		Center = 4,
		Right = 5,
		BottomLeft = 6,
		Bottom = 7,
		BottomRight = 8,

		NorthWest = TopLeft, TOP_LEFT = TopLeft,
		TopCenter = Top, Top_Center = Top, MiddleTop = Top, North = Top, TOP = Top, top = Top,
		NorthEast = TopRight, TOP_RIGHT = TopRight,
		MiddleLeft = Left, Middle_Left = Left, CenterLeft = Left, West = Left, LEFT = Left,
		Middle = Center, MiddleCenter = Center, Middle_Center = Center, CenterMiddle = Center, CENTER = Center, middle = Center,
		MiddleRight = Right, Middle_Right = Right, CenterRight = Right, RightCenter = Right, East = Right, RIGHT = Right,
		SouthWest = BottomLeft,
		BottomCenter = Bottom, Bottom_Center = Bottom, MiddleBottom = Bottom, South = Bottom, BOTTOM = Bottom, bottom = Bottom,
		SouthEast = BottomRight,
	}

	// Position outside a reference node, used by DockOutside. TopAlignLeft is above the node with
	// the left edges aligned; LeftAlignTop is left of the node with the top edges aligned. The
	// later names are other names the callers use for the same positions. Max is past the last
	// position and docks nothing.
	public enum OuterDock
	{
		TopLeft = 0,
		Top = 1,
		TopAlignLeft = 2,
		TopAlignRight = 3,
		TopRight = 4,
		Left = 5,
		LeftAlignTop = 6,
		LeftAlignBottom = 7,
		Right = 8,
		RightAlignTop = 9,
		RightAlignBottom = 10,
		BottomLeft = 11,
		Bottom = 12,
		BottomAlignLeft = 13,
		BottomAlignRight = 14,
		BottomRight = 15,
		Max = 16,

		TopCenter = Top, Above = Top, Up = Top, Above_Center = Top, Center_Above = Top, Room_Above = Top,
		Above_Left = TopAlignLeft,
		Above_Right = TopAlignRight,
		LeftCenter = Left, Left_Center = Left, West = Left, LEFT = Left,
		Left_Above = LeftAlignTop,
		Left_Below = LeftAlignBottom, LeftBottom = LeftAlignBottom,
		RightCenter = Right, Right_Center = Right, MiddleRight = Right, East = Right,
		Right_Above = RightAlignTop,
		Right_Below = RightAlignBottom,
		BottomCenter = Bottom, BottomMiddle = Bottom, Below = Bottom, Below_Center = Bottom, Center_Below = Bottom, South = Bottom,
		Below_Left = BottomAlignLeft,
		Below_Right = BottomAlignRight,
	}

	// A horizontal side of a reference node, used by DockCustom.
	public enum HorizSide
	{
		Left = 0,
		Right = 1,
		CenterX = 2,

		LEFT = Left, LeftOfLeft = Left,
		RightOfRight = Right,
		Center = CenterX,
	}

	// A vertical side of a reference node, used by DockCustom.
	public enum VertSide
	{
		Top = 0,
		Bottom = 1,
		CenterY = 2,

		TOP = Top,
		BotOfBot = Bottom,
		CENTER = CenterY,
	}

	public bool UseConcatenatedColor {
		get { return mUseConcatenatedColor; }
		set { mUseConcatenatedColor = value; }
	}

	/// <summary>
	/// gets or sets the modal.
	/// by setting to TRUE your node takes up all screen input and becomes a modal dialog
	/// WARNING: If you want to take a modal node off screen make sure to use FNode.Unparent()
	/// WARNING: Only use this on immediate children of the stage since modality is a stage concept
	/// </summary>
	/// <value>The modal.</value>
	public bool Modal { get; protected set; }

	public bool HasParent {
		get { return Parent != null; }
	}

	public List<WeakReference<FNode>> ConstraintChildren {
		get { return mConstraintChildren; }
	}
	
	private static int mMake3DRenderOrder = 0;
	public bool mMaking3D;
	
	// the render layer this node used - null if no render layer is used by this node
	protected FRenderLayer mLastRenderLayer;
	
	public bool mRenderLayerDirty = false;
	
	public FMatrix RootMotionUpdateFMatrix = new FMatrix();
	
	public Vector3 RootMotionLastRenderCentering = Vector3.zero;
	public Vector2 RootMotionLastRenderScale = Vector2.one;
	
	public float RootMotionBakedRotation = 0.0f;
	
	private bool mUseRootMotion;
	
	protected bool RootPositionDirty;
	protected bool RootInitialPosSet;	
	
	// the node (node and all its children) will clip to its extents if this flag is set
	public bool ClipToExtents { get; set; }
	
	// the reference to motion parent for a subtree using root motion
	public FNode mMotionParentRef = null;
	
	// tells the render layer tracking to never share with other nodes in the same layer
	public bool NoRenderLayerSharing = false;
	
	public int mRenderOrder3D;
	
	// extra margin for clipping, useful for primitive shapes with lots of rotation
	public float ExtendClippingMarginTop = 0.0f;
	public float ExtendClippingMarginBottom = 0.0f;
	public float ExtendClippingMarginLeft = 0.0f;
	public float ExtendClippingMarginRight = 0.0f;

	// so we can track which node the user is selecting in the editor
	public bool IsCurrentSelectionNodeItem = false;
	
	public int mInValidationCounter = 0;

	#region Mega FPS

	public bool WantsFocus { get; set; }

	public bool IsFocused {
		get { return Futile.FocusNode == this; }
	}

	public List<FNode> TabOrder { get; set; }

	public virtual void HandleKeyEvent (float deltaTime, FKeyEvent e) {
		if (TabOrder != null && TabOrder.Count > 0) {
			if(e.ConsumeMatchingKeyEvent(this, KeyCode.Tab)) {
				TabNext();
			} else if(e.ConsumeMatchingKeyEvent(this, KeyCode.Tab, EventModifiers.Shift)) {
				TabPrev();
			}
		}
	}

	public virtual void HandleScrollWheelEvent (float deltaTime, FScrollWheelEvent e)
	{

	}

	public virtual void HandleTextEntryEvent (float deltaTime, FTextEntryEvent e)
	{
		
	}

	public virtual void HandleTouchEvent (float deltaTime, FTouch t)
	{
		
	}

	public virtual void HandleGamepadEvent (float deltaTime, FGamepadEvent e) {
		if (TabOrder != null && TabOrder.Count > 0) {
			if (e.ConsumeMatchingGamepadEvent(this, RewiredConsts.Action.ScrollHoriz, true, false)) {
				var now = Time.realtimeSinceStartup;
				// Dead zone of 0.25. Once it fires, repeats are limited to one every
				// cControllerTabInterval (0.2 s) of real time. A negative stick value moves
				// forward.
				if (now >= mNextControllerTabTime && Mathf.Abs(e.Val) > 0.25f)
				{
					mNextControllerTabTime = now + cControllerTabInterval;
					if (e.Val < 0) {
						TabNext();
					}
					else {
						TabPrev();
					}
				}
			}
		}
	}
	#endregion

	public virtual string InputHandlerName {
		get {
			if (Name == null)
				return "UNNAMED-NODE";
			return Name;
		}
	}

	private Rect InternalExtents
	{
		get
		{
			if(mDirty)
			{
				SafeUpdateConstraints();
			}
			return _mExtentsDoNotCallDirectly;
		}
	}

	public virtual float Width
	{
		get
		{
			return 0.0f;
		}
		set
		{
			
		}
	}
	public virtual float Height
	{
		get
		{
			return 0.0f;
		}
		set
		{
			
		}
	}
		
	
	/// <summary>
	/// Returns the outer bounds of the FNode in local coordinates
	/// </summary>
	/// <returns>The extents.</returns>
	public Rect Extents { get {
			// While a node is computing its own constraints it reads the raw internal extents.
			// Going through ResizeConstraintsInGraph at that point could start layout again in the
			// middle of the pass.
			if(InteralExtentsMode == true)
			{
				return InternalExtents;
			}
			else
			{
				if(Dirty)
				{
					ResizeConstraintsInGraph();
				}
				return _mExtentsDoNotCallDirectly;
			}
		}
	}

	/// <summary>
	/// False by default.
	/// If on, the FNode and all of its children are counted when calculating the screen space extents of this node.
	/// </summary>
	/// <value><c>true</c> if use child extents; otherwise, <c>false</c>.</value>
	public bool UseChildExtents {
		get {
			return mUseChildExtents;
		}
		set {
			mUseChildExtents = value;
		}
	}

	public string DebugName {
		get {
			return this.Name;
		}
	}

	public string Name { get; set; }

	/**
	 * Whether the FNode is visible or not.
	 */
	public bool Visible { get {
			return mVisible;
		} set { 
			if (mVisible != value) {
			mVisible = value;
			AlphaIsDirty = true;
				
				if(!mVisible)
				{
					mChangedToInvis = true;
				}
				
				if(mVisible)
				{
					MatrixIsDirty = true;
				}
			}
		}
	}
	
	// Position
	public Vector2 Position { get { SafeUpdateConstraints(); return mPosition; } set { if(!InteralExtentsMode) { UserPosition = true; } if (mPosition != value) { mPosition = value; if(UseRootMotion) { MatrixIsDirty = true; RootPositionDirty = true; }  else { MatrixIsDirty = true; } } } }
	public float x { get { SafeUpdateConstraints(); return mPosition.x; } set { if(!InteralExtentsMode) { UserPosition = true; } if (mPosition.x != value) { mPosition.x = value; MatrixIsDirty = true; } } }
	public float y { get { SafeUpdateConstraints(); return mPosition.y; } set { if(!InteralExtentsMode) { UserPosition = true; } if (mPosition.y != value) { mPosition.y = value; MatrixIsDirty = true;} } }

	//z-sorting
	public virtual float sortZ
	{
		get
		{
			return mSortZ;
		}
		set
		{
			mSortZ = value;
		}
	}
	
	// Scale
	public float ScaleX { get { return mScale.x; } set { if (mScale.x != value) {	mScale.x = value; MatrixIsDirty = true; } } }
	public float ScaleY { get { return mScale.y; } set { if (mScale.y != value) {	mScale.y = value; MatrixIsDirty = true; } } }
	public float Scale { get { return ScaleX; } set { if (mScale.x != value || mScale.y != value) {	mScale.x = value; mScale.y = value; MatrixIsDirty = true; } } }
	public Vector2 ScaleVector { get { return mScale; } set { if (mScale != value) {	mScale = value; MatrixIsDirty = true; } } }
	
	// Rotation
	public float Rotation { get { return mRotation; } set { SetRotation(value); } }
		
	// Skew
	public float SkewX { get { return mSkewX; } set { if (mSkewX != value) { mSkewX = value; mSkewXTan = (float)System.Math.Tan(mSkewX * Mathf.Deg2Rad); MatrixIsDirty = true; } } }
	public float SkewY { get { return mSkewY; } set { if (mSkewY != value) { mSkewY = value; mSkewYTan = (float)System.Math.Tan(mSkewY * Mathf.Deg2Rad); MatrixIsDirty = true; } } }

	public bool MatrixIsDirty
	{
		get
		{
			return mMatrixIsDirty;
		}
		protected set
		{
			if(value == true)
			{
				DebugMeConditional();
				mMatrixIsDirty = value;
			}
			
			mMatrixIsDirty = value;
		}
	}
	
	public bool AlphaIsDirty { get { return mAlphaIsDirty; } protected set { mAlphaIsDirty = value; } }
	
	public FNode Parent {
		get {
			return this.mParent;
		}
	}
	
	public int Depth {
		get {
			return this.mDepth;
		}
	}

	public bool OnStage {
		get {
			return this.mOnStage;
		}
	}
	
	
	// Transformation Matrix
	public virtual FMatrix Matrix {
		get {
			return this.mMatrix;
		}
	}

	// Concatenated Transformation Matrix	
	public virtual FMatrix ConcatenatedMatrix {
		get {
			return this.mConcatenatedMatrix;
		}
	}
	
	// Concatenated Inverse Transformation Matrix
	public virtual FMatrix InverseConcatenatedMatrix {
		get {
			// The inverse and screen matrices are built lazily the first time any of them is read.
			// After that they are refreshed on every matrix update.
			if(!mNeedSpecialMatrices) //if we don't have matrices yet, compute them on demand
			{
				CreateSpecialMatrices();
			}
			return this.mInverseConcatenatedMatrix;
		}
	}
	
	// Concatenated Screen Transformation Matrix	
	public virtual FMatrix ScreenConcatenatedMatrix {
		get {
			if(!mNeedSpecialMatrices) //if we don't have matrices yet, compute them on demand
			{
				CreateSpecialMatrices();
			}
			return this.mScreenConcatenatedMatrix;
		}
	}
	
	// Concatenated Inverse Screen Transformation Matrix
	public virtual FMatrix ScreenInverseConcatenatedMatrix {
		get {
			if(!mNeedSpecialMatrices) //if we don't have matrices yet, compute them on demand
			{
				CreateSpecialMatrices();
			}
			return this.mScreenInverseConcatenatedMatrix;
		}
	}


	/**
	 * The alpha of the node between 0.0 and 1.0 with 1.0 being fully opaque.
	 * This is multiplied with the alpha of the parent to get the concatenated alpha.
	 */
	public float Alpha { get { return this.mAlpha; }
		set {
			float newValue = System.Math.Max(0.0f, System.Math.Min(1.0f, value));
			if (this.mAlpha != newValue) {
				this.mAlpha = newValue;
				AlphaIsDirty = true;
                
			}
		}
	} 

	/**
	 * The concatenated alpha for this node. This is determined by multiplying this node's alpha
	 * by its parent's concatenated alpha.
	 */
	public float ConcatenatedAlpha { get { return this.mConcatenatedAlpha; } }
	
    /**
     * The color of the node. Colors are multiplied together.
     */
	public virtual Color Color {
		get {
			return this.mColor;
		}
		set {
			
			if(mColor != value)
			{
				mColor = value;
				AlphaIsDirty = true;
			}
		}
	}

	/**
	 * The concatenated color for this node. This is determined by multiplying this node's color
	 * by its parent's concatenated color.
	 */
	public Color ConcatenatedColor {
		get {
			return this.mConcatenatedColor; 
		}
	}

	/**
	 * The FStage onto which this FNode is attached. Returns null if not directly or indirectly
	 * attached to an FStage.
	 */
	public FStage Stage {
		get {
			return mStage;
		}
	}

	/**
	 * Whether the node automatically sorts its children by z-order.
	 */
	public bool ShouldSortByZ {
		get {
			return mShouldSortByZ;
		}	
	}

	public virtual Color AdditiveTintColor {
		get {
			return mAdditiveTintColor;
		}
		set {
			if(mAdditiveTintColor != value)
			{
				mAdditiveTintColor = value;
				AlphaIsDirty = true;
			}
		}
	}
	

	public virtual Color ConcatenatedAdditiveTintColor {
		get {
			if(mParent!=null) {
				return AdditiveTintColor + mParent.ConcatenatedAdditiveTintColor;
			}
			
			return AdditiveTintColor;
		}
		
	}
	
	public FEntityActionList EntityActionList { get { return this.mEntityActionList; } }

	#region Debuging and Dirty flags

	public bool SnapPosition {
		get {
			return mSnapPosition;
		}
	}
	
	public bool Dirty { get { return mDirty; } }
	
	public bool DebugMe { get { return mDebugMe; } set { mDebugMe = value; } }
	bool UserPosition { get { return mUserPosition; } set { mUserPosition = value; } }
	
	#endregion

	#region Shadow Rendering
	
	public bool SepiaUnder { get; set; }

	#endregion

	public bool UseRootMotion { 
		get { return mUseRootMotion && !mMaking3D; } 
		
		set { mUseRootMotion = value;	}
	
	
	}

	public int OwnerPlayerID {
		get { return mOwnerPlayerID; }
	}

	public virtual Camera CustomCamera { get; }


	private FNode[] mScratchNode4 = new FNode[4];

	/**
	 * Construct a new FNode with the given optional name.
	 */ 
	public FNode() : this(string.Empty) {
	
	}
	public FNode (string name)
	{
		this.Name = name;
		this.mEntityActionList = new FEntityActionList(this);
		this.mDepth = 0;
		this.mPosition = new Vector2(0.0f, 0.0f);
		this.ScaleX = 1.0f; this.ScaleY = 1.0f;
		this.SetRotation(0.0f);
		this.SkewX = 0.0f; this.SkewY = 0.0f;
		this.mSortZ = 0.0f;
		this.mAlpha = 1.0f;
		this.mConcatenatedAlpha = 1.0f;
		this.AlphaIsDirty = false;
		
		this.mColor = Color.white;
		this.mConcatenatedColor = Color.white;
		
		this.mAdditiveTintColor =  FUtil.TransparentBlack;
		
		this.mMatrix = new FMatrix();
		this.mConcatenatedMatrix = new FMatrix();
		this.MatrixIsDirty = false;
	}

	#region Setters and Getters
	
	public void SetVisibleRecursive(bool value) {
		 if (mVisible != value) {
			mVisible = value;
			AlphaIsDirty = true;
			if (!mVisible) {
				mChangedToInvis = true;
			}
		}
		for (int i = 0; i < mChildNodes.Count; i++) {
			mChildNodes[i].SetVisibleRecursive(value);
		}
		
	}
	public void SetRotation(float value) {
		//limit the rotation to 360
		if(value > 360.0f)
		{
			value -=  360.0f;
		}
		else if(value < -360.0f)
		{
			value += 360.0f;
		}
		
		if(mRotation != value)
		{
			MatrixIsDirty = true;
		}
		this.mRotation = value;
		this.mRotationSin = (float)System.Math.Sin(-value * Mathf.Deg2Rad);
		this.mRotationCos = (float)System.Math.Cos(-value * Mathf.Deg2Rad);
	}

	public void SetShouldSortByZ(bool value) {
		if (mShouldSortByZ != value) {
			mShouldSortByZ = value;
			if (mShouldSortByZ && mOnStage) {
				Futile.Instance.AddSignalUpdate(HandleUpdate);
			} else if (!mShouldSortByZ && mOnStage) {
				Futile.Instance.RemoveSignalUpdate(HandleUpdate);
			}
		}
	}
	
	public void SetSnapPosition(bool value) {
		if (mSnapPosition != value) {
			mSnapPosition = value;
			MatrixIsDirty = true;
		}
		
		if(value == false)
		{
			for(int i =  0; i < mChildNodes.Count; ++i)
			{
				mChildNodes[i].SetSnapPosition(false);
			}
		}
	}
	
	protected void CreateSpecialMatrices()
	{
		mNeedSpecialMatrices = true;
		
		this.mInverseConcatenatedMatrix = new FMatrix();
		this.mScreenConcatenatedMatrix = new FMatrix();
		this.mScreenInverseConcatenatedMatrix = new FMatrix();
		
		mInverseConcatenatedMatrix.InvertAndCopyValues(mConcatenatedMatrix);
		
		if(mStage == null)
		{
			mScreenConcatenatedMatrix.CopyValues(mConcatenatedMatrix);
		}
		else
		{
			mScreenConcatenatedMatrix.ConcatAndCopyValues(mConcatenatedMatrix, mStage.ScreenConcatenatedMatrix);
		}
		
		mScreenInverseConcatenatedMatrix.InvertAndCopyValues(mScreenConcatenatedMatrix);
	}
	#endregion

	#region Coordinate Conversions
	
	public Vector2 ScreenToLocal(Vector2 screenVector) {
		// Converts pixels to points. Example: with DisplayScale 2 and origin 0.5 on a 1024 px
		// width, x=512 maps to 0 before the inverse matrix is applied.
		float scale = 1.0f/Futile.DisplayScale;
		
		float screenX = -Futile.Screen.OriginX * Futile.Screen.PixelWidth;
		float screenY = -Futile.Screen.OriginY * Futile.Screen.PixelHeight;
		
		screenVector = new Vector2((screenVector.x + screenX) * scale, (screenVector.y + screenY) * scale);
		
		return ScreenInverseConcatenatedMatrix.GetNewTransformedVector(screenVector);
			
	}

	public Vector2 LocalToStage(Vector2 localVector) {
		return mConcatenatedMatrix.GetNewTransformedVector(localVector);
	}
	public Vector2 StageToLocal(Vector2 globalVector) {
		return InverseConcatenatedMatrix.GetNewTransformedVector(globalVector);
	}
	
	public Vector2 LocalToGlobal(Vector2 localVector) {
		return ScreenConcatenatedMatrix.GetNewTransformedVector(localVector);
	}
	
	public Vector2 LocalToScreen(Vector2 localVector) {
		return Futile.GlobalPosToScreen(
			LocalToGlobal(localVector)
		);
	}
	
	public Vector2 GlobalToLocal(Vector2 globalVector) {
		return ScreenInverseConcatenatedMatrix.GetNewTransformedVector(globalVector);
	}
	
	public Vector2 LocalToLocal(FNode otherNode, Vector2 otherVector) {
		return GlobalToLocal(otherNode.LocalToGlobal(otherVector));
	}
	#endregion
	
	#region Redraw and Dirty Flags
	
	public void DebugMeConditional()
	{
		
	}
	
	public void UpdateMatrix () {
		
		if(MatrixIsDirty == true)
		{
			MatrixIsDirty = false;
			mMatrix.SetScaleSkewRotateT(mPosition.x, mPosition.y, ScaleX, ScaleY, mSkewXTan, mSkewYTan, mRotationSin, mRotationCos);
			
			//concat Matrix Transormation
			if(this.mParent != null) {
				this.mConcatenatedMatrix.ConcatAndCopyValues(this.mMatrix, this.mParent.ConcatenatedMatrix);
            } else {
				this.mConcatenatedMatrix.CopyValues (this.mMatrix);
            }
			
			if(mNeedSpecialMatrices)
			{
				this.mInverseConcatenatedMatrix.InvertAndCopyValues(this.mConcatenatedMatrix);
				
                if(this.mStage != null) {
					mScreenConcatenatedMatrix.ConcatAndCopyValues(this.mConcatenatedMatrix, this.mStage.ScreenConcatenatedMatrix);
                }
                	
				mScreenInverseConcatenatedMatrix.InvertAndCopyValues(mScreenConcatenatedMatrix);
			}
			
			this.UpdateLocalMatrix();
		}
	}
	
	/// <summary>
	/// Updates the depth, matrix and alpha variables for this individual node.
	/// </summary>
	/// <param name="shouldForceDirty">Should force dirty.</param>
	/// <param name="shouldUpdateDepth">Should update depth.</param>
	protected virtual void UpdateDepthMatrixAlpha(bool shouldForceDirty, bool shouldUpdateDepth) {
		if(shouldUpdateDepth) {

            if (this.mStage != null)
            {
                // Depth comes from the stage's running counter, so it follows the order of the
                // traversal. Nodes off stage get 0.
                this.mDepth = this.mStage.NextNodeDepth++;
            }
            else
            {
                this.mDepth = 0;
            }
		}
		
		if(MatrixIsDirty || shouldForceDirty == true) {
			MatrixIsDirty = false;
			
			mMatrix.SetScaleSkewRotateT(mPosition.x, mPosition.y, ScaleX, ScaleY, mSkewXTan, mSkewYTan, mRotationSin, mRotationCos);
			
			//concat Matrix Transormation
			if(this.mParent != null) {
				this.mConcatenatedMatrix.ConcatAndCopyValues (this.mMatrix, this.mParent.ConcatenatedMatrix);
            } else {
				this.mConcatenatedMatrix.CopyValues (this.mMatrix);
            }
			this.UpdateLocalMatrix();
			
		}
		
		// Unlike UpdateMatrix, this runs even when the matrix was clean. With no stage, the screen
		// matrix falls back to the plain concatenated matrix.
		if(mNeedSpecialMatrices)
		{
			this.mInverseConcatenatedMatrix.InvertAndCopyValues(this.mConcatenatedMatrix);

			if(this.mStage != null) {
				mScreenConcatenatedMatrix.ConcatAndCopyValues(this.mConcatenatedMatrix, this.mStage.ScreenConcatenatedMatrix);
            } else {
				mScreenConcatenatedMatrix.CopyValues(this.mConcatenatedMatrix);
            }
			
			mScreenInverseConcatenatedMatrix.InvertAndCopyValues(mScreenConcatenatedMatrix);	
		}
		
		if(AlphaIsDirty || shouldForceDirty == true) {
			AlphaIsDirty = false;
			// The concatenated alpha and colour read the parent's current values, so the parent
			// must be updated before its children, as the redraw order does.
			this.mConcatenatedAlpha = mUseConcatenatedAlpha && this.mParent != null ? this.mParent.ConcatenatedAlpha * mAlpha : mAlpha;
			this.mConcatenatedColor = mUseConcatenatedColor && this.mParent != null ? this.mParent.ConcatenatedColor * mColor : mColor;
		}
	}
	
	/// <summary>
	/// Recursive method that updates the depth, internal matrix and alpha.
	/// </summary>
	/// <param name="shouldForceDirty">Should force dirty.</param>
	/// <param name="shouldUpdateDepth">Should update depth.</param>
	protected virtual void RecursiveUpdateDepthMatrixAlphaAndForceDirty(bool shouldForceDirty, bool shouldUpdateDepth) {
		this.UpdateDepthMatrixAlpha(shouldForceDirty, shouldUpdateDepth);
		MatrixIsDirty = true;
		AlphaIsDirty = true;
		for(int c = this.mChildNodes.Count, n = 0; n < c; n++) {	
			this.mChildNodes[n].RecursiveUpdateDepthMatrixAlphaAndForceDirty(shouldForceDirty, shouldUpdateDepth);
		}
		
	}

	protected virtual void UpdateLocalMatrix() {
	}

	public virtual bool CanCull()
	{
		for(int c = this.mChildNodes.Count, n = 0; n < c; n++) {
			if(!mChildNodes[n].CanCull()) return false;
		}
		return true;
	}

	public void CalculateExtentsInScreenSpace(out Vector2 min, out Vector2 max, bool applyOffset = true)
	{
		Rect extents = this.Extents;
		
		// The box is centred on the node's position, not on the extents' own offset. Width 40 at
		// x=100 gives 80..120 in the parent's space.
		min = new Vector2(x - extents.width / 2.0f, y  - extents.height / 2.0f);
		max = new Vector2(x  + extents.width / 2.0f, y + extents.height / 2.0f);
		
		if(mParent != null)
		{
			min = mParent.LocalToGlobal(new Vector2(min.x, min.y));
			max = mParent.LocalToGlobal(new Vector2(max.x, max.y));
		}
		
		if(applyOffset)
		{
			// Adding half the screen size moves stage coordinates, with 0 at the centre, to
			// coordinates with 0 at the lower-left corner.
			Vector2 offset = new Vector2(0.5f * Futile.Screen.Width, 0.5f * Futile.Screen.Height);
			
			min = min + offset;
			max = max + offset;
		}

		if(mUseChildExtents) {
			for(int index = 0; index < mChildNodes.Count; ++index)
			{
				Vector2 min_local;
				Vector2 max_local;
				
				mChildNodes[index].CalculateExtentsInScreenSpace(out min_local, out max_local, applyOffset);
				
				// at this point, all min and max are in global (screen coordinates)
				float local_min_x = Mathf.Min(min.x, min_local.x);
				float local_min_y = Mathf.Min(min.y, min_local.y);
				
				float local_max_x = Mathf.Max(max.x, max_local.x);
				float local_max_y = Mathf.Max(max.y, max_local.y);
				
				min.Set(local_min_x, local_min_y);
				max.Set(local_max_x, local_max_y);
			}
		}
	}
		
	public virtual void DeferredRedraw(bool shouldForceDirty, bool parentMatrixDirty, bool shouldUpdateDepth)
	{
		RedrawInternal(shouldForceDirty, parentMatrixDirty, shouldUpdateDepth);
	}

	//Redraw all node, but exclude invisible nodes
	public virtual void Redraw(bool shouldForceDirty, bool parentMatrixDirty, bool shouldUpdateDepth) {
		
		// a node that is off the stage does not get redrawn
		if(mStage == null) return;
		
		if(mDeferRedraw)
		{
			mStage.DeferNodeRedraw(this);
			return;
		}
		
		RedrawInternal(shouldForceDirty, parentMatrixDirty, shouldUpdateDepth);
	}

	void ClearTrackingRecursive ()
	{
		ClearRenderLayerTracking();

		for (int i = 0; i < mChildNodes.Count; ++i)
		{
			var child = mChildNodes[i];
			if (child != null)
			{
				child.ClearTrackingRecursive();
			}
		}
	}

	private void RedrawInternal(bool shouldForceDirty, bool parentMatrixDirty, bool shouldUpdateDepth)
	{
		// Cached once because UseRootMotion also depends on mMaking3D, and the value must stay the
		// same for the whole pass.
		bool useRootMotion = UseRootMotion;

		if (!Visible)
		{
			// Hiding a node releases its render layer slots once, on the first invisible frame.
			// Later invisible frames return at no cost.
			if (mChangedToInvis)
			{
				mChangedToInvis = false;
				ClearTrackingRecursive();
			}
			return;
		}

		// First cull pass, taken only when the matrix is clean so the cached tx is current. It
		// uses a wide ±2000 band, with the node's width as margin, before any work is done.
		if (useRootMotion && FConfigCore.CullNodesX && !MatrixIsDirty)
		{
			var width = Width;
			var tx = ConcatenatedMatrix.tx;
			if (tx + width < -2000.0f ||
				tx - width > 2000.0f)
			{
				return;
			}
		}

		// Redraw our children first.  This ensures all our layout constraints update before we decide what to do.
		var count = mChildNodes.Count;
		for (int n = 0; n < count; ++n)
		{
			if (mChildNodes[n].Dirty)
				mChildNodes[n].ResizeConstraintsInGraph();
		}

		Rect clippingRect;
		bool clippingRectAcquired = Futile.GetTopClippingRect(out clippingRect);
		
		bool matrixIsDirty = MatrixIsDirty || parentMatrixDirty;
		bool alphaIsDirty = AlphaIsDirty;

		RedrawPrep(shouldForceDirty, shouldUpdateDepth, matrixIsDirty, alphaIsDirty);
		
		bool parentClippingCashed = mParentClippingCashed;
		bool cachedClippingInfo = CachedClippingInfo;
		
		//Controls whether or not we pull info from the cache always or if we want to only call it in exceptions
		bool legacyMode = true;
		
		if(FStage.HackOldMode)
		{
			legacyMode = false;
		}
		
		// Without root motion, a parent matrix change must push a full recompute into this
		// subtree. With root motion the parent move is handled through RootPositionDirty instead.
		if(!useRootMotion && parentMatrixDirty)
		{
			shouldForceDirty = true;
		}
		
		//this is to force nested children to be dirty if the root moved
		if(matrixIsDirty == true && useRootMotion)
		{
			RootPositionDirty = true;
		}
		
		bool checkCulledNodes = false;
		
		// Non-short-circuit | is used, so all three flags are read. Any dirty source drops the
		// cached clip so that it is recomputed against the new transform.
		if(shouldForceDirty | matrixIsDirty | RootPositionDirty)
		{
			// uncache the clipping info here when your parent dirty state might have changed
			CachedClippingInfo = false;
			mParentClippingCashed = false;
				
			if(matrixIsDirty && legacyMode)
			{
				UpdateMatrix();
			}
			else if(useRootMotion && RootPositionDirty == true)
			{
				checkCulledNodes = true;
	
				MatrixIsDirty = true;
				UpdateMatrix();
			}
			
			mExtentsCalculatedLastFrame = false;
		}
		
		
		if(useRootMotion && RootPositionDirty == true)
		{
			checkCulledNodes = true;

			MatrixIsDirty = true;
			UpdateMatrix();
		}

		if(useRootMotion && RootInitialPosSet == false)
		{
			RootInitialPosSet = true;
		}
		
		// Second cull pass, after the matrix may have been refreshed, with a tighter ±1000 band. A
		// node outside it draws nothing this frame and its children are not visited.
		if(useRootMotion && FConfigCore.CullNodesX)
		{
			var width = Width;
			var tx = ConcatenatedMatrix.tx;
			if (tx + width < -1000.0f ||
			    tx - width > 1000.0f)
			{
				return;
			}
		}
		
		bool extentInfoCached = false;
		
		Vector2 minClip = default(Vector2);
		Vector2 maxClip = default(Vector2);
		
		if (ClipToExtents || clippingRectAcquired)
		{
			if(cachedClippingInfo && mExtentsCalculatedLastFrame)
			{
				extentInfoCached = true;
			}
			
			// Outside legacy mode the screen-space clip is recomputed every frame. In legacy mode
			// it is recomputed only when nothing is cached and the clip was not steady on the
			// previous frame.
			if(legacyMode == false || (CachedClippingInfo == false && extentInfoCached == false && mClippingSteadyLastFrame == false))
			{
				if(useRootMotion && RootPositionDirty == true)
				{
					MatrixIsDirty = true;
					UpdateMatrix();
				}

				CalculateExtentsInScreenSpace(out minClip, out maxClip);
				
				if(minClip == CachedMinClip && maxClip == CachedMaxClip)
				{
					// Records that the freshly computed clip equals last frame's cached clip; the
					// next frame then reuses the cache instead of recomputing, and the else branch
					// clears this flag again, so recomputation alternates with reuse while the
					// clip stays unchanged.
					mClippingSteadyLastFrame = true;
				}

				if (clippingRectAcquired && NestedClipping && FConfigCore.NestedClippingEnabled) {
					Rect intersect = RectExtensions.Intersect(new Rect(minClip, maxClip - minClip), clippingRect);
					minClip = intersect.min;
					maxClip = intersect.max;
				}
				
				if(ExtendClippingMarginBottom != 0.0f)
				{
					minClip.y += ExtendClippingMarginBottom;
				}
				
				if(ExtendClippingMarginLeft != 0.0f)
				{
					minClip.x += ExtendClippingMarginLeft;
				}
				
				if(ExtendClippingMarginTop != 0.0f)
				{
					maxClip.y += ExtendClippingMarginTop;
				}
				
				if(ExtendClippingMarginRight != 0.0f)
				{
					maxClip.x += ExtendClippingMarginRight;
				}
				
				CachedClippingInfo = true;
				CachedMinClip = minClip;
				CachedMaxClip = maxClip;
				
				mExtentsCalculatedLastFrame = true;
			}
			else
			{
				mClippingSteadyLastFrame = false;
				
				minClip = CachedMinClip;
				maxClip = CachedMaxClip;
				
				CachedClippingInfo = true;
				
				mExtentsCalculatedLastFrame = false;
			}
		}

		if(clippingRectAcquired)
		{
			// A zero-area clip rect from an ancestor means nothing can be visible. Depth, matrix
			// and alpha are still updated recursively so that the depth order stays consistent,
			// and then drawing stops.
			if(clippingRect.width < FMath.Epsilon || clippingRect.height < FMath.Epsilon)
			{
				if(legacyMode)
				{
					// In legacy mode this skip alternates: a frame that returns early clears
					// mClippingDepthUpdatedLastFrame, so the next clipped frame does the recursive
					// update again.
					if(parentClippingCashed || mClippingDepthUpdatedLastFrame)
					{
						mClippingDepthUpdatedLastFrame = false;
						return;
					}
				}
				
				RecursiveUpdateDepthMatrixAlphaAndForceDirty(shouldForceDirty, shouldUpdateDepth);

				mParentClippingCashed = true;
				mClippingDepthUpdatedLastFrame = true;
				
				return;
			}
			else if(clippingRect.xMax < minClip.x || clippingRect.xMin > maxClip.x || clippingRect.yMax < minClip.y || clippingRect.yMin > maxClip.y)
			{
				if(legacyMode)
				{
					if(parentClippingCashed || mClippingDepthUpdatedLastFrame)
					{
						mClippingDepthUpdatedLastFrame = false;
						return;
					}
				}
				
				RecursiveUpdateDepthMatrixAlphaAndForceDirty(shouldForceDirty, shouldUpdateDepth);

				mParentClippingCashed = true;
				mClippingDepthUpdatedLastFrame = true;
				
				return;
			}
		}
		
		if(ClipToExtents)
		{
			Futile.StartRedraw(this, minClip.x, minClip.y, maxClip.x, maxClip.y);
		}
		else
		{
			Futile.StartRedraw(this);
		}

		if(useRootMotion)
		{
			// A zero last-render scale means the baked offsets are unusable. The layer is marked
			// for rebuilding once the root scale is positive again.
			if(RootMotionLastRenderScale.x == 0.0f || RootMotionLastRenderScale.y == 0.0f)
			{
				Vector3 scale = GetRootInitialScale();
				if(scale.x > 0.0f && scale.y > 0.0f)
				{
					mRenderLayerDirty = true;
				}
			}
			
			
		}
		
		UpdateDepthMatrixAlpha(shouldForceDirty, shouldUpdateDepth);

		// implemented by derived classes, empty here
		RedrawInternal(shouldForceDirty, shouldUpdateDepth, matrixIsDirty, alphaIsDirty);

		//Redraw all children
		for (int n = 0; n < count; ++n)
		{
			FNode node = mChildNodes[n];
			
			// Root-motion dirtiness is pushed to each child so that its nested matrices refresh
			// after the root moved.
			if(checkCulledNodes == true)
			{
				node.RootPositionDirty = checkCulledNodes;
			}
			
			// The child is forced dirty when this node's alpha changed, because its concatenated
			// alpha and colour depend on this node's values.
			node.Redraw(shouldForceDirty | alphaIsDirty, matrixIsDirty, shouldUpdateDepth);
		}
		
		// Cleared only after the children have read the value this frame. Early returns above
		// leave it set, so it is retried on a later frame.
		RootPositionDirty = false;
		
		// Every StartRedraw must be matched by StopRedraw with the same ClipToExtents flag. The
		// early returns above all happen before StartRedraw is called.
		Futile.StopRedraw(ClipToExtents);
	}
	#endregion
	
	#region Recycling

	public bool HasSameRecycleSignature (FNode other)
	{
		FNode one = this;
		FNode two = other;
		
		// Walks up both parent chains while each level matches by auto ID or by a shared manual
		// ID. The walk returns false when one chain ends before the other. The first level that
		// does not match ends the loop and returns false.
		while (one.AutoRecycleID == two.AutoRecycleID || (one.ManualRecycleID != -1 && one.ManualRecycleID == two.ManualRecycleID)) {
			one = one.Parent;
			two = two.Parent;
			
			if (one == null && two != null) return false;
			if (one != null && two == null) return false;
			if (one == null && two == null) return true;
		}
		
		return false;
	}

	public bool HasSameRecycleSignature (List<int> recycleAddress) {
		UpdateRecycleAddress();  // If it's already updated, no worries.
		
		if (RecycleAddress.Count != recycleAddress.Count) {
			return false;	
		}
		
		for (int i = 0; i < RecycleAddress.Count; ++i) {
			if (RecycleAddress[i] != recycleAddress[i]) {
				return false;	
			}
		}
		
		return true;
	}
	
	public void SetManualRecycleID (int id) {
		ManualRecycleID = id;
		RecycleAddressDirty = true;
		UpdateRecycleAddress();
	}
	
	/// <summary>
	/// The address lists this node's ID first and the root's last. Each level uses its manual ID
	/// unless that ID is -1.
	/// </summary>
	public void UpdateRecycleAddress () {
		if (!RecycleAddressDirty)
			return;
		
		RecycleAddressDirty = false;
		RecycleAddress.Clear();
		
		for (FNode node = this; node != null; node = node.Parent) {
			// cRecycleTop marks the end of the address. A sentinel of 1000 is appended in its
			// place and the walk up the parents stops there.
			if (node.ManualRecycleID == cRecycleTop) {

				RecycleAddress.Add(1000);
				return;
			}
			
			if (node.ManualRecycleID != -1) {
				RecycleAddress.Add(node.ManualRecycleID);
			} else {
				RecycleAddress.Add(node.AutoRecycleID);
			}
		}
	}
	
	#endregion
	
	public GameObject Make3D(bool shouldForceDirty, bool shouldUpdateDepth, F3DTracker topMost = null, GameObject existingGO = null, bool checkForNullStage = false)
	{
		// UseRootMotion reads false while mMaking3D is set, so the built copy is created with the
		// plain matrices. Each early return below has to reset this flag.
		mMaking3D = true;
		
		// A non-short-circuit & on two bools. The node refuses to build only when the caller asked
		// for the stage check and there is no stage.
		if(mStage == null & checkForNullStage == true) //wont make 3D until added to stage unless overridden
		{
			mMaking3D = false;
			return null;
		}
		
		UpdateDepthMatrixAlpha(true, true);
		
		// A null topMost marks the root call. The shared static order counter restarts, so render
		// order runs 1, 2, 3… in depth-first order across the built tree.
		if(topMost == null) {
			mMake3DRenderOrder = 0;
		}
		
		mMake3DRenderOrder++;
		
		mRenderOrder3D = mMake3DRenderOrder;
		
		GameObject nodeGO = existingGO;
		if(nodeGO == null)
		{
			nodeGO = new GameObject("Make3D" + Name + (!Visible ? "_Invis" : ""));
		}

		F3DTracker tracker = FUtil.GetOrCreateComponent<F3DTracker>(nodeGO);
		tracker.FutileDepth = mRenderOrder3D;

		if(topMost == null)
		{
			topMost = tracker;
		}
		
		tracker.TopTracker = topMost;
		
		topMost.RegisterDepth(mRenderOrder3D);
		topMost.RegisterTracker(tracker);
		
		UpdateRecycleAddress();
		tracker.SetRecycleAddress(RecycleAddress);
		
		if(this is FLabel) {
			topMost.RegisterLabel(this as FLabel);
		}

		{
			int childCount = mChildNodes.Count;
			
			for(int n = 0; n < childCount; ++n)
			{
				if(mChildNodes[n].Dirty)
					mChildNodes[n].ResizeConstraintsInGraph();
			}
		}
		
		Rect clippingRect;
		bool clippingRectAcquired = Futile.GetTopClippingRect(out clippingRect);
		
		bool matrixIsDirty = MatrixIsDirty;
		bool alphaIsDirty = AlphaIsDirty;
		
		RedrawPrep(shouldForceDirty, shouldUpdateDepth, matrixIsDirty, alphaIsDirty);
		
		Vector2 minClip = default(Vector2);
		Vector2 maxClip = default(Vector2);
		if(ClipToExtents || clippingRectAcquired)
		{
			CalculateExtentsInScreenSpace(out minClip, out maxClip);
		}
		
		if(clippingRectAcquired)
		{
			if(clippingRect.width < FMath.Epsilon || clippingRect.height < FMath.Epsilon)
			{
				RecursiveUpdateDepthMatrixAlphaAndForceDirty(shouldForceDirty, shouldUpdateDepth);
				mMaking3D = false;
				
				return nodeGO;
			}
			else if(clippingRect.xMax < minClip.x || clippingRect.xMin > maxClip.x || clippingRect.yMax < minClip.y || clippingRect.yMin > maxClip.y)
			{
				RecursiveUpdateDepthMatrixAlphaAndForceDirty(shouldForceDirty, shouldUpdateDepth);
				mMaking3D = false;
				
				return nodeGO;
			}
		}
	
		if(ClipToExtents)
		{
			Futile.StartRedraw(this, minClip.x, minClip.y, maxClip.x, maxClip.y);
		}
		else
		{
			Futile.StartRedraw(this);
		}
		
		RecycleRef = tracker;
		
		Make3DInternal(tracker);
		
		//Redraw all children
		int count = mChildNodes.Count;
		for(int n = 0; n < count; ++n)
		{
			FNode node = mChildNodes[n];
			
			node.UpdateRecycleAddress();
			// An existing GameObject with the same recycle address is reused instead of a new one
			// being created, so repeated builds keep their objects.
			F3DTracker foundTracker = topMost.FindMatchingExistingTracker(node);
			
			GameObject existing = null;
			if(foundTracker != null)
			{
				existing = foundTracker.gameObject;
				topMost.Recycling(foundTracker);
			}
			
			
			GameObject nextCallNodeGO = node.Make3D(shouldForceDirty | matrixIsDirty | alphaIsDirty, shouldUpdateDepth, topMost, existing);
			
			// If one child fails to build, the whole build is abandoned. This skips StopRedraw and
			// leaves mMaking3D set.
			if(nextCallNodeGO == null)
			{
				return null;
			}
			
			nextCallNodeGO.transform.parent = nodeGO.transform;
			nextCallNodeGO.transform.position = Vector3.zero;
			nextCallNodeGO.transform.localScale = Vector3.one;
		}
		
		Futile.StopRedraw(ClipToExtents);
		if(!Visible)
		{
			nodeGO.SetActive(false);
		}
		
		// Destroyed only when it has no child objects. The same object is still returned to the
		// caller.
		if(nodeGO.transform.childCount == 0)
		{
			UnityEngine.Object.Destroy(nodeGO);
		}
		
		mMaking3D = false;
		
		return nodeGO;

	}
	
	//implemented by most derived classes
	protected virtual GameObject Make3DInternal(F3DTracker tracker)
	{
		return null;
	}
	
	#region Virtual Functions
	public virtual void RedrawPrep(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
	{
		
	}
	
	public virtual void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
	{
		
	}

	public virtual void PopulateRenderLayer()
	{
	}
	
	/// <summary>
	/// Raises the added to stage event when the node is added to the stage.
	/// </summary>
	public virtual void HandleAddedToStage () {
		if (!this.mOnStage) {
			this.mOnStage = true;
			if (Modal) {
				Futile.Instance.AddModalNode(this);
			}
			if(mChildNodes.Count > 0) {
				// Children are added to the stage in passes, because HandleAddedToStage can add
				// more children while it runs. The passes stop when no child is left off stage, or
				// after 100 passes as a limit.
				List<FNode> addSet = FListPool<FNode>.Get();
				int passes = 100;
				while(passes > 0) {
					int count = this.mChildNodes.Count;
					for (int n = 0; n < count; n++) {
						FNode node = this.mChildNodes[n];
						if (!node.mOnStage) {
							addSet.Add (node);
						}
					}
				
					if(addSet.Count == 0) {
						break;
					}
				
					{
						int addCount = addSet.Count;
						for (int n = 0; n < addCount; n++) {
							FNode node = addSet[n];
							node.mStage = this.mStage;
							node.HandleAddedToStage();
						}
					}
					passes--;
					addSet.Clear();
				}
				
				FListPool<FNode>.Release(addSet);
			}
			if (this.mShouldSortByZ && !mMaking3D) {
			Futile.Instance.AddSignalUpdate(HandleUpdate);
		}
		
			if (this.mEntityActionList.Count > 0 && !mMaking3D) {
				Futile.Instance.AddSignalUpdate(this.UpdateActions);
			}
		
			// Depths are assigned fresh for the whole subtree on the stage's running counter, and
			// every concatenated value is recomputed.
			this.RecursiveUpdateDepthMatrixAlphaAndForceDirty(true, true);
		}
	}

	/// <summary>
	/// Returns the input map category ID required to process events exclusively, or
	/// -1 if the event does not conflict with any other categories. Returns -1 by default;
	/// override and return a different value ID for InputNodes becoming active or inactive.
	/// </summary>
	public virtual int RequiredInputMapCategoryID {
		get { return -1; }
	}
	
	/// <summary>
	/// Raises the removed from stage event when the node is removed from the stage.
	/// </summary>
	public virtual void HandleRemovedFromStage () {
		if (this.mOnStage) {
			this.mOnStage = false;
			var childCount = this.mChildNodes.Count;
			for (int n = 0; n < childCount; n++) {
				this.mChildNodes[n].HandleRemovedFromStage();
			}
			if (Modal) {
				Futile.Instance.RemoveModalNode(this);
			}
		}
		mStage = null;
		if(Futile.FocusNode == this) {
			Futile.ClearFocusNode();
		}
		// Both update hooks are removed even when the node was not on stage, so a repeated removal
		// does not leave a stale hook.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.RemoveSignalUpdate(UpdateActions);
	}
	
	protected virtual void HandleUpdate() {
		if (SortByZ() && mStage != null) {
			mStage.HandleFacetsChanged();
		}
	}

	public virtual void HandleAddedToParent (FNode parent) {
		if (mParent != parent) {
			if (mParent != null) {
				mParent.RemoveChild(this);
			}
			mParent = parent;
			// Snapping is turned off through inheritance: a node inside any non-snapping ancestor
			// is switched off too, along with its subtree.
			if (AnyParentHasSnapOff()) {
				SetSnapPosition(false);
			}
		}
	}

	public virtual void HandleRemovedFromParent () {
		mParent = null;
	}


	// Forces the render layers of all siblings to resort their bound nodes.
	private void SetSiblingLayersSortingDirty()
	{
		if(mParent != null)
		{
			for(int i = 0; i < mParent.mChildNodes.Count; ++i)
			{
				FNode node = mParent.mChildNodes[i];
				
				if (node != this)
				{
					FRenderLayer layer = node.GetLastRenderLayer();
					if(layer != null)
					{
						layer.SetBoundNodeSortingDirty();
					}
				}
			}
		}
	}

	public void SetDebugMeRecursive(bool value)
	{
		DebugMe = value;
		for(int i = 0; i < mChildNodes.Count; ++i)
		{
			var node =mChildNodes[i];

			if(node != null)
			{
				node.SetDebugMeRecursive(value);
			}
		}
	}
	
	public virtual void RemoveFromOldRenderLayer(FRenderLayer prevLayer) {

	}

	public void NewRLTracking (FRenderLayer layer, int vertOffset, int indexOffset, int numTris, int numVerts)
	{
		RLTracking tracking = new RLTracking();
		
		tracking.mNode = this;
		tracking.mLayer = layer;
		tracking.mLayerGeneration = layer.mGeneration;
		
		tracking.mNumTris = numTris;
		tracking.mStartingVert = vertOffset;
		tracking.mNumVerts = numVerts;
		tracking.mStartingIndex = indexOffset;
		
		mRenderLayerTracking.Add(tracking);
		layer.mRenderLayerTracking.Add(tracking);
	}

	// The tracking is stored both here and in FRenderLayer, and is transient only.
	public List<RLTracking> mRenderLayerTracking = new List<RLTracking>();

	public void RemoveTrackingReference(RLTracking tracking) {
		if (mLastRenderLayer == tracking.mLayer) {
			mLastRenderLayer = null;
		}

		mRenderLayerTracking.Remove(tracking);
	}

	#region Tracking only for debug


	public void DebugNotifyTracked()
	{
		for(int i = 0; i < mRenderLayerTracking.Count; ++i)
		{
			var track = mRenderLayerTracking[i];
	
			if(track != null && track.mNode != null)
			{
				track.mNode.DebugMeConditional();
			}
		}
	}

	#endregion Tracking only for debug

	public void ClearRenderLayerTracking(bool forceRenderLayerUpdate = false) {

		for(int i = 0; i < mRenderLayerTracking.Count; ++i)
		{
			var track = mRenderLayerTracking[i];

			// Only tracking entries from the layer's current generation are removed. Older entries
			// point at vertex ranges that no longer exist.
			if(track != null && track.mLayer != null && track.mLayerGeneration == track.mLayer.mGeneration)
			{
				RemoveFromOldRenderLayer(track, forceRenderLayerUpdate);
			}
		}

		mRenderLayerTracking.Clear();
	}

	public void RemoveFromOldRenderLayer (RLTracking tracking, bool forceRenderLayerUpdate = false) {

		FRenderLayerSpriteAtlas spriteLayerRef = tracking.mLayer as FRenderLayerSpriteAtlas;
		if (spriteLayerRef != null) {
			spriteLayerRef.RemoveByTracking(tracking);
			
			if(forceRenderLayerUpdate == true)
			{
				spriteLayerRef.UpdateLayerMeshIfNeeded();
			}

		}
	}
	
	public void DisableRenderLayerSharingRecursive(bool value = true)
	{
		NoRenderLayerSharing = value;
		
		for(int i = 0; i < mChildNodes.Count; ++i)
		{
			mChildNodes[i].DisableRenderLayerSharingRecursive(value);
		}
	}
		
	// call this on the topmost FNode that you want to prime
	public void PrimeAtlasRecursive()
	{
		PrimeAtlas();
		
		for(int i = 0; i < mChildNodes.Count; ++i)
		{
			mChildNodes[i].PrimeAtlasRecursive();
		}
	}	
	
	protected virtual void PrimeAtlas()
	{
	}
	
	/// <summary>
	/// Calculates the Vector3 representing the offset that the render layers need to store to remove the root transform
	/// </summary>
	/// <returns>The root centering offset.</returns>
	protected Vector3 GetRootCenteringOffset()
	{
		Vector3 finalOffset;
		
		if (mMotionParentRef != null) {
			finalOffset = new Vector3(-mMotionParentRef.mConcatenatedMatrix.tx, -mMotionParentRef.mConcatenatedMatrix.ty, 0.0f);
		} else {
			finalOffset = new Vector3(-mConcatenatedMatrix.tx, -mConcatenatedMatrix.ty, 0.0f);
		}
		
		return finalOffset;
	}

	protected Vector3 GetRootInitialScale()
	{
		Vector2 scale = Vector2.one;
		
		if (mMotionParentRef != null) {
			scale = new Vector2(mMotionParentRef.mConcatenatedMatrix.GetScaleX(), mMotionParentRef.mConcatenatedMatrix.GetScaleY());
		} else {
			scale = new Vector2(mConcatenatedMatrix.GetScaleX(), mConcatenatedMatrix.GetScaleY());
		}
		return scale;
	}
	
	protected float GetRootInitialRotation()
	{
		float rotation = 0.0f;
		
		if (mMotionParentRef != null) {
			rotation = mMotionParentRef.mConcatenatedMatrix.GetRotation();
		} else {
			rotation = mConcatenatedMatrix.GetRotation();
		}
		return rotation;
	}
	
	/// <summary>
	/// Packs a Vector3, with the root centering offset so it can be manually applied to the shader
	/// This must be called after a call to UpdateMatrix()
	/// </summary>
	/// <param name="renderLayer">Renderlayer.</param>
	protected Vector3 UpdateRenderLayerAndGetOffset(FRenderLayer renderLayer)
	{
		Vector3 centeringOffset = Vector3.zero;
				
		if(UseRootMotion)
		{
			centeringOffset = GetRootCenteringOffset();
			
			Vector2 scale = GetRootInitialScale();
			
			float rotation = GetRootInitialRotation();
			
			renderLayer.SetBakedOffsets(centeringOffset, scale, rotation);
			
			RootMotionLastRenderCentering = centeringOffset;
			RootMotionLastRenderScale = scale;
			RootMotionBakedRotation = rotation;
			
			renderLayer.TempClearRootPosition();
			
		}

		return centeringOffset;
	}
	
	protected Vector3 CalcRootScale()
	{
		Vector3 scale = Vector3.one;
		
		if (UseRootMotion) {
			
			Vector2 currentScale;
			if (mMotionParentRef != null) {
				currentScale = new Vector2(mMotionParentRef.mConcatenatedMatrix.GetScaleX(), mMotionParentRef.mConcatenatedMatrix.GetScaleY());
			} else {
				currentScale = new Vector2(mConcatenatedMatrix.GetScaleX(), mConcatenatedMatrix.GetScaleY());
			}
			
			// The current root scale relative to the scale baked into the render layer. Example:
			// current 2, baked 0.5 gives 4. A baked scale of zero gives 0 instead of a division
			// result.
			float sclX = currentScale.x / RootMotionLastRenderScale.x;
			float sclY = currentScale.y / RootMotionLastRenderScale.y;
			
			if(RootMotionLastRenderScale.x == 0.0f || RootMotionLastRenderScale.y == 0.0f)
			{
				sclX = 0.0f;
				sclY = 0.0f;
			}
			
			scale = new Vector3(sclX, sclY, 1.0f);
		}
		
		return scale;
	}
	
	protected float CalcRootRotation()
	{
		float rotation = 0.0f;
		
		if (UseRootMotion) {
			if (mMotionParentRef != null) {
				rotation = mMotionParentRef.mConcatenatedMatrix.GetRotation();
			} else {
				rotation = mConcatenatedMatrix.GetRotation();
			}
			
			// The rotation still to apply beyond what was baked into the layer's offsets.
			rotation -= RootMotionBakedRotation;
		}
		
		return rotation;
	}
	
	protected FMatrix GetMatrixForRootMotion()
	{
		if (mMotionParentRef != null) {
			return mMotionParentRef.mConcatenatedMatrix;
		} else {
			
			return mConcatenatedMatrix;
		}
	}

	protected Vector3 CalcRootPosition()
	{
		if (UseRootMotion) {
			if (mMotionParentRef != null) {
				return new Vector3(mMotionParentRef.mConcatenatedMatrix.tx, mMotionParentRef.mConcatenatedMatrix.ty, 0.0f);
			} else {
				return new Vector3(mConcatenatedMatrix.tx, mConcatenatedMatrix.ty, 0.0f);
			}
			
		}
		else
		{
			return Vector3.zero;
		}
	}
	#endregion
	
	public virtual void ReComputeLabelFormatting()
	{
		
	}
	
	//lower-level method, you dont want to call this a lot
	public bool DetectRenderLayerClosed()
	{
		bool forceUpdate = false;
		
		if(mLastRenderLayer != null) 
		{
			if (mLastRenderLayer.VirtualCloseFrame == Futile.RenderCounter) {
				forceUpdate = true;
			}
			
		}
		
		return forceUpdate;
	}

	protected Rect GetExtentsForSelfResizeOverload()
	{
		// Reading Extents can change InteralExtentsMode through the constraint recursion, so the
		// caller's mode is saved and restored.
		var extentsMode = InteralExtentsMode;
		Rect extents = Extents;
		InteralExtentsMode = extentsMode;
		return extents;
	}
	
	public FRenderLayer GetLastRenderLayer()
	{
		return mLastRenderLayer;
	}
	
	public void OnDestroy()
	{
		ClearRenderLayerTracking();
		
		if (mLastRenderLayer != null && mStage != null && mStage.Renderer != null) {

			mLastRenderLayer.mBoundNodes.Remove (this);
			
			// The layer is released once no bound node is left on it.
			if (mLastRenderLayer.mBoundNodes.Count == 0) {
				mStage.Renderer.ReleaseLiveLayer(mLastRenderLayer);
			}
		}
	}
	
	
	public virtual void OnGetFocus() {
		Futile.Instance.AddSignalKeyInput(HandleKeyInput);
	}
	
	public virtual void OnLoseFocus() {
		Futile.Instance.RemoveSignalKeyInput(HandleKeyInput);	
	}
	
	public virtual void HandleKeyInput(string input) {
		
	}
	
	
	
    #region Tree

	public void RemoveFromStage() {
		if (mStage != null) {
			mStage.RemoveChild(this);
		}		
	}
	
	public void Unparent() {
		if (mParent != null) {
			mParent.RemoveChild(this);
		}
		
	}
	
	// used as an end of tween callback
	public void Unparent(AbstractGoTween tween) {
		if (mParent != null) {
			mParent.RemoveChild(this);
		}
	}

	
	// moves the node to the top of its parent's children
	public void MoveToTop() {
		if(mParent != null)
		{
			this.SetParent(mParent);
		}
	}
	
	// moves the node to the bottom of its parent's children
	public void MoveToBottom() {
		if(mParent != null)
		{
			mParent.AddChildAtIndex(this, 0);
		}
	}
	
	public void SetParent(FNode node) {
		if (node != null && node != this)
		{
			node.AddChild (this);
		}
	}
		
	public virtual void AddChild(FNode node) {
		
		// If the child node already has a parent, and it isn't us, unparent it
		// If it is our child already, move it to the end
		
		if (node.mParent != null && node.mParent != this) {
			node.Unparent();
		}
		{
			int index = mChildNodes.IndexOf(node);
			if (index == -1) {
				node.HandleAddedToParent(this);
				this.mChildNodes.Add(node);
				if(this.mOnStage) {
					node.mStage = this.mStage;
					node.HandleAddedToStage();
				}
			} else if(index != (mChildNodes.Count - 1)) {
				mChildNodes.RemoveAt(index);
				mChildNodes.Add(node);
				if(mOnStage) {
					mStage.HandleFacetsChanged();
				}
			}
		}
		
		// Every AddChild call hands out a new auto recycle ID, also when the call only moves an
		// existing child to the end.
		childGuid++;
		node.AutoRecycleID = childGuid;
	}
	
	public bool AddChildBefore(FNode node, FNode referenceNode) {
		
		int index = mChildNodes.IndexOf(referenceNode);
		
		if(index < 0)
		{
			return false;
		}
		
		AddChildAtIndex(node, index);
		
		return true;
	}
	// if newIndex == oldIndex, no work is done
	// an index past the end is clamped to the child count
	public void AddChildAtIndex(FNode node, int newIndex) {		
		
		// If the child node already has a parent, and it isn't us, unparent it
		
		if (node.mParent != null && node.mParent != this) {
			node.Unparent();
		}
		{
			int index = mChildNodes.IndexOf(node);
			
			if(newIndex > mChildNodes.Count)
			{
				newIndex = mChildNodes.Count;
			}
			
			if(index == newIndex)
			{
				return;
			}
			
			if (index == -1) {
				node.HandleAddedToParent(this);
				mChildNodes.Insert(newIndex, node);
				
				if(this.mOnStage) {
					node.mStage = this.mStage;
					node.HandleAddedToStage();
				}
			} else {
				mChildNodes.RemoveAt(index);
				// After RemoveAt, the indices past the old slot shift down by one, so the target
				// index drops by one. Example: moving from 1 to 4 inserts at 3.
				if(index < newIndex)
				{
					mChildNodes.Insert(newIndex - 1, node);
				}
				else
				{
					mChildNodes.Insert(newIndex, node);
				}
				
				
				if(mOnStage) {
					mStage.HandleFacetsChanged();
				}
			}

		}
		
		if (node.AutoRecycleID == -1) {
			node.AutoRecycleID = newIndex;
		}
	}
	
	public virtual void RemoveChild(FNode node) {
		if (node.mParent != null && node.mParent != this) {
			return;
		} else {
			node.HandleRemovedFromParent();
			
			// Direct children of the stage are also removed from the stage's list, so the stage
			// does not keep a stale entry.
			if (node.Stage != null) {
				node.Stage.mChildNodes.Remove(node);
			}
			
			if (node.mOnStage) {
				node.HandleRemovedFromStage();
				
				node.ClearTrackingRecursive();
			}
			mChildNodes.Remove (node);
		}
	}
	
	public void RemoveChildren() {
		while(mChildNodes.Count > 0) {
			RemoveChild(mChildNodes[0]);
		}
	}
	
	public int GetChildCount() {
		return this.mChildNodes.Count;	
	}
	
	public FNode GetChildAt(int childIndex) {
		return this.mChildNodes[childIndex];	
	}
	
	#endregion
	#region Sort by Z
	
	protected static int ZComparison(FNode a, FNode b) {
		// The result is only compared with zero, so NaN sortZ values compare as equal.
		float result = a.sortZ - b.sortZ;
		if (result < 0.0f)
		{
			return -1;
		}
		if (result > 0.0f)
		{
			return 1;
		}

		return 0;
	}

	protected bool SortByZ() {
		ListExtensions.InsertionSort(mChildNodes, ZComparison);
		
		// An order-sensitive hash of the child identities that reports whether sorting changed the
		// order. A hash collision could hide a change.
		int childHash = 269;
		for (int index = 0, count = this.mChildNodes.Count; index < count; index++) {
			childHash = childHash * 17 + mChildNodes[index].GetHashCode();
		}
		bool isDifferent = childHash != mOldChildNodesHash;
		mOldChildNodesHash = childHash;
		return isDifferent;
	}
	
	#endregion
	#region Dirty Checking
	
	public virtual void Invalidate() {
		
	}
	
	protected virtual bool HasConstraintError() {
		
		if(HasParent && !HasConstraints()) {
			return true;
		}
		
		return false;
		
	}
	
	/// <summary>
	/// Marks this FNode as dirty so that it will recompute its constraints.
	/// </summary>
	public virtual void MarkDirty() {
		mDirty = true;
	}
	
	/// <summary>
	/// Marks this FNode as well as all child FNode which are constrained relative to this FNode as dirty so that they will recompute their constraints.
	/// </summary>
	public virtual void MarkDirtyRecursive() {
		// The breadth-first walk uses one shared static queue, so it is not reentrant. Collected
		// weak references come back as null and are skipped.
		MarkDirtyQueue.Clear();
		MarkDirtyQueue.Enqueue(this);
		while(MarkDirtyQueue.Count > 0) {
			FNode node = MarkDirtyQueue.Dequeue();
			if(node != null) {
					// Only nodes anchored to a dirty node are queued. Plain children in the scene
					// tree are not marked.
					if(node.HasConstraintChildren()) {
						var constraintChildren = node.ConstraintChildren;
						for(int i = 0; i < constraintChildren.Count; i++) {
							FNode childNode;
							constraintChildren[i].TryGetTarget(out childNode);
							MarkDirtyQueue.Enqueue(childNode);
						}
					}
				
				node.mDirty = true;
			}
		}
	}
	
	/// <summary>
	/// Clears the position so that the next auto-layout will auto-compute the FNode's current position using the constraint data.
	/// </summary>
	public void ClearPosition() {
		mUserPosition = false;
		MarkDirty();
	}
	
	/// <summary>
	/// Calls ClearPosition() on this FNode and all of its children FNodes.
	/// </summary>
	public virtual void ClearPositionRecursive() {
		mUserPosition = false;
		MarkDirty();
		for(int n = 0; n < mChildNodes.Count; n++) {
			if(mChildNodes[n] != null) {
				mChildNodes[n].ClearPositionRecursive();
			}
		}
	}
		
	
	#endregion
	#region Constraints
	
	public virtual void ResizeConstraintsInGraph()
	{
		InternalUpdateConstraints();
	}
	
	/// <summary>
	/// Internal method call to ensure that the query of extents is valid by forcing a Constraint Computation if the node is marked Dirty.
	/// </summary>
	protected void SafeUpdateConstraints()
	{
		InternalUpdateConstraints();
	}
	
	/// <summary>
	/// Resolves this node's layout lazily. The dirty flag is cleared before the recursion, so a
	/// cycle in the graph stops at this node instead of overflowing the stack.
	/// </summary>
	private void InternalUpdateConstraints()
	{
		if(mDirty)
		{
			var _x = mPosition;	
			mDirty = false;
				
			// update the nodes we are constrained to first
			if(mLeftConstraint != null && mLeftConstraint.Constraint != null && mLeftConstraint.Constraint.mDirty)
			{
				mLeftConstraint.Constraint.InternalUpdateConstraints();
			}
			
			if(mRightConstraint != null && mRightConstraint.Constraint != null && mRightConstraint.Constraint.mDirty)
			{
				mRightConstraint.Constraint.InternalUpdateConstraints();
			}
			
			if(mTopConstraint != null && mTopConstraint.Constraint != null && mTopConstraint.Constraint.mDirty)
			{
				mTopConstraint.Constraint.InternalUpdateConstraints();
			}
			
			if(mBottomConstraint != null && mBottomConstraint.Constraint != null && mBottomConstraint.Constraint.mDirty)
			{
				mBottomConstraint.Constraint.InternalUpdateConstraints();
			}
			// we are updating the internal extents
			InteralExtentsMode = true;
			SelfResizeExtents();
			InteralExtentsMode = false;
			
			// A position set by the user wins over the constraint-derived centre. The saved
			// position is written back after the layout has moved the node.
			if(mUserPosition)
			{
				Position = _x;
			}
		}
	}
	
	
	/// <summary>
	/// Resizes the extents of this FNode.	
	/// </summary>
	public virtual void SelfResizeExtents()
	{
		if(HasConstraints()) 
		{
			if(CalculateExtents())
			{
				// reading the extents can recurse and reset InteralExtentsMode, so restore it
				var _interalExtents = InteralExtentsMode;
				
				Rect returnExtents = Extents;
				InteralExtentsMode = _interalExtents;
				
				var _extent = returnExtents.center;
				// A constrained node is positioned at the centre of the rect it resolved to.
				Position = _extent;
			}
		}
	}
	
	
	/// <summary>
	/// Depth-first search over the constraint targets, with Ancestors as the current path. When a
	/// node already on the path is reached, it is pushed so that the stack shows the whole cycle.
	/// </summary>
	private static bool CheckNextNodeInConstraintGraphForCircularDependency(FNode node) 
	{
		if(Ancestors.Contains(node))
		{
			Ancestors.Push(node);
			
			return true;
		}
		
		int nextIndex = 0;
		// A per-node scratch array of length 4, one slot per side, so the search does not
		// allocate. It is not cleared between calls, so FastExists can also match targets left
		// from an earlier search.
		FNode[] nextNodes = node.mScratchNode4;
		
		if(node.mLeftConstraint != null && node.mLeftConstraint.Constraint != null)
		{
			if(!FastExists(nextNodes, node.mLeftConstraint.Constraint))
			{
				nextNodes[nextIndex++] = node.mLeftConstraint.Constraint;
			}
			
		}
		
		if(node.mRightConstraint != null && node.mRightConstraint.Constraint != null)
		{
			if(!FastExists(nextNodes, node.mRightConstraint.Constraint))
			{
				nextNodes[nextIndex++] = node.mRightConstraint.Constraint;
			}
		}
		
		if(node.mTopConstraint != null && node.mTopConstraint.Constraint != null)
		{
			if(!FastExists(nextNodes, node.mTopConstraint.Constraint))
			{
				nextNodes[nextIndex++] = node.mTopConstraint.Constraint;
			}
		}
		
		if(node.mBottomConstraint != null && node.mBottomConstraint.Constraint != null)
		{
			if(!FastExists(nextNodes, node.mBottomConstraint.Constraint))
			{
				nextNodes[nextIndex++] = node.mBottomConstraint.Constraint;
			}
		}

		for(int i = 0; i < nextIndex; ++i)
		{
			Ancestors.Push(node);

			if(CheckNextNodeInConstraintGraphForCircularDependency(nextNodes[i]))
			{
				return true;
			}
				
			Ancestors.Pop();
		}
		
		return false;
	}
	
	private static bool FastExists (FNode[] array, FNode node) {
		for (int i = 0; i < array.Length; ++i) {
			if (array[i] == node) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Checks if the constraint graph that the originalNodeBeingConstrained is in has a circular dependency.	
	/// </summary>
	/// <returns>TRUE if a circular dependency is found.</returns>
	/// <param name="originalNodeBeingConstrained">Node to be tested for circular dependency.</param>
	public static bool DoesConstraintGraphHaveACircularDependency(FNode originalNodeBeingConstrained)
	{
		// Ancestors is a shared static stack, so this check is not reentrant and is only meant for
		// a single thread.
		Ancestors.Clear();

		bool hasCircularDependency = CheckNextNodeInConstraintGraphForCircularDependency(originalNodeBeingConstrained);

		string debugString = string.Empty;
		if(hasCircularDependency) 
		{
			FNode[] stack = Ancestors.ToArray();
			for(int i = 0; i < stack.Length; i++) 
			{
				if(i > 0) {
					debugString += " <- ";
				}
				debugString += stack[i].Name;
			}
		}
		return hasCircularDependency;
	}
	
	
	
	
	/// <summary>
	/// Removes a given FNode from the queue of child FNodes to be marked dirty when the parent is marked dirty, because it's not constrained relative to the parent FNode anymore.
	/// </summary>
	/// <param name="node">The node to be removed.</param>
	protected void RemoveConstraintChild(FNode node)
	{
		// Removes by swapping with the last entry, so the order of the list is not kept. Entries
		// whose target has been garbage collected are pruned in the same pass.
		int last = ConstraintChildren.Count-1;
		for(int i=last; i >= 0; i--)
		{
			FNode target;
			try {
				ConstraintChildren[i].TryGetTarget(out target);
			} catch (System.InvalidOperationException) {
				target = null;
			}
			if(target == node || target == null)
			{
				if(i < last)
				{
					ConstraintChildren[i] = ConstraintChildren[last];
				}
				ConstraintChildren.RemoveAt(last);
				// The extra decrement, together with the loop's own decrement, skips the entry
				// just swapped into index i, so that entry is not checked in this pass.
				i--;
				last--;
			}
		}
	}
	
	/// <summary>
	/// Checkes whether the given FNode is contained in the list of child FNode which will be marked dirty when the current FNode is marked dirty.
	/// </summary>
	/// <returns>True if the child FNode is on the list.</returns>
	/// <param name="node">The node to search for.</param>
	protected bool HasConstraintChild(FNode node)
	{
		for (int i=ConstraintChildren.Count-1; i >= 0; i--)
		{
			FNode target;
			ConstraintChildren[i].TryGetTarget(out target);
			if(target == node)
			{
				return true;
			}
		}
		return false;
	}
	

	
	/// <summary>
	/// Sets a constraint on a given side of this FNode.
	/// </summary>
	/// <param name="side">Side.</param>
	/// <param name="refNode">Reference node.</param>
	/// <param name="refSide">Reference side (of the reference node).</param>
	private void AddConstraintInternal (Constraint side, FNode refNode, FNode.Sides refSide, float offset = 0.0f) {
		if (refNode != null) {
			Invalidate();
			if (side == Constraint.Left) {
				if (mLeftConstraint != null) {
					FNode prevNode = mLeftConstraint.Constraint;
					mLeftConstraint.Constraint = refNode;
					mLeftConstraint.ConstraintSide = refSide;
					mLeftConstraint.ConstraintOffset = offset;
					// The old target keeps this node as a constraint child while any other side
					// still points at it. Otherwise it would stop marking this node dirty.
					if (prevNode != refNode) {
						refNode.AddConstraintChild(this);
						if (!HasConstraint(prevNode)) {
							prevNode.RemoveConstraintChild(this);
						}
					}
				} else {
					mLeftConstraint = new FConstraint(Sides.Left, refNode, refSide, offset);
					refNode.AddConstraintChild(this);
				}
			} else if (side == Constraint.Right) {
				if (mRightConstraint != null) {
					FNode prevNode = mRightConstraint.Constraint;
					mRightConstraint.Constraint = refNode;
					mRightConstraint.ConstraintSide = refSide;
					mRightConstraint.ConstraintOffset = offset;
					if (prevNode != refNode) {
						refNode.AddConstraintChild (this);
						if (!HasConstraint(prevNode)) {
							prevNode.RemoveConstraintChild (this);
						}
					}
				} else {
					mRightConstraint = new FConstraint(Sides.Right, refNode, refSide, offset);
					refNode.AddConstraintChild (this);
				}
			} else if (side == Constraint.Top) {
				if (mTopConstraint != null) {
					FNode prevNode = mTopConstraint.Constraint;
					mTopConstraint.Constraint = refNode;
					mTopConstraint.ConstraintSide = refSide;
					mTopConstraint.ConstraintOffset = offset;
					if (prevNode != refNode) {
						refNode.AddConstraintChild (this);
						if (!HasConstraint(prevNode)) {
							prevNode.RemoveConstraintChild (this);
						}
					}
				} else {
					mTopConstraint = new FConstraint(Sides.Top, refNode, refSide, offset);
					refNode.AddConstraintChild (this);
				}
			} else if (side == Constraint.Bottom) {
				if (mBottomConstraint != null) {
					FNode prevNode = mBottomConstraint.Constraint;
					mBottomConstraint.Constraint = refNode;
					mBottomConstraint.ConstraintSide = refSide;
					mBottomConstraint.ConstraintOffset = offset;
					if (prevNode != refNode) {
						refNode.AddConstraintChild (this);
						if (!HasConstraint(prevNode)) {
							prevNode.RemoveConstraintChild (this);
						}
					}
				} else {
					mBottomConstraint = new FConstraint(Sides.Bottom, refNode, refSide, offset);
					refNode.AddConstraintChild (this);
				}
			}
		}		
	}
	/// <summary>
	/// Applies 4 corner constraints to the current FNode, effectively filling the area of the supplied FNode reference node, optionally with additional size.
	/// </summary>
	/// <param name="nodeToFill">The node to fill.</param>
	public void ExpandToFill (FNode nodeToFill, Vector2 additionalSize)
	{
		ExpandToFill(nodeToFill, additionalSize.x, additionalSize.y);
	}
	
	public void ExpandToFill (FNode nodeToFill, float additionalWidth = 0.0f, float additionalHeight = 0.0f)
	{
		AddConstraintInternal(Constraint.Left, nodeToFill, Sides.Left, -additionalWidth);
		AddConstraintInternal(Constraint.Right, nodeToFill, Sides.Right, additionalWidth);
		AddConstraintInternal(Constraint.Top, nodeToFill, Sides.Top, additionalHeight);
		AddConstraintInternal(Constraint.Bottom, nodeToFill, Sides.Bottom, -additionalHeight);
		DoesConstraintGraphHaveACircularDependency(this);
		MarkDirtyRecursive();
	}
	
	public void ExpandToFillWithMargins (FNode nodeToFill, float topMargin, float bottomMargin, float leftMargin, float rightMargin)
	{
		AddConstraintInternal(Constraint.Left, nodeToFill, Sides.Left, leftMargin);
		AddConstraintInternal(Constraint.Right, nodeToFill, Sides.Right, -rightMargin);
		AddConstraintInternal(Constraint.Top, nodeToFill, Sides.Top, -topMargin);
		AddConstraintInternal(Constraint.Bottom, nodeToFill, Sides.Bottom, bottomMargin);
		DoesConstraintGraphHaveACircularDependency(this);
		MarkDirtyRecursive();
	}
	
	/// <summary>
	/// constrains the current FNode relative to a reference FNode node in the specificed position defined by a InnerDock enumeration.
	/// </summary>
	/// <param name="refNode">The reference FNode.</param>
	/// <param name="type">The inner dock type.</param>
	public void DockInside(FNode refNode, InnerDock type, Vector2 size, Vector2 offset)
	{
		DockInside(refNode,type,size.x,size.y,offset.x,offset.y);
	}
	
	public void DockInside(FNode refNode, InnerDock type, Vector2 size, float xOffset = 0.0f, float yOffset = 0.0f)
	{
		DockInside(refNode,type,size.x,size.y,xOffset,yOffset);
	}
	
	public void DockInside(FNode refNode, InnerDock type, float width, float height, Vector2 offset)
	{
		DockInside(refNode,type,width,height,offset.x,offset.y);
	}
	
	/// <summary>
	/// constrains the current FNode relative to a reference FNode node in the specificed position defined by a InnerDock enumeration.
	/// </summary>
	/// <param name="refNode">The reference FNode.</param>
	/// <param name="type">The inner dock type.</param>
	public void DockInside(FNode refNode, InnerDock type, float width, float height, float xOffset = 0.0f, float yOffset = 0.0f)
	{
		switch(type) {
			case InnerDock.TopLeft: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
				break;
			}
			case InnerDock.Top: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.CenterX, -width/2 + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.CenterX, width/2 + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
				break;
			}
			case InnerDock.TopRight: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
				break;
			}
			case InnerDock.Left: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height/2 + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height/2 + yOffset);
				break;
			}
			case InnerDock.Center: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.CenterX, -width/2 + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.CenterX, width/2 + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height/2 + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height/2 + yOffset);	
				break;
			}
			case InnerDock.Right: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height/2 + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height/2 + yOffset);	
				break;
			}
			case InnerDock.BottomLeft: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
				break;
			}
			case InnerDock.Bottom: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.CenterX, -width/2 + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.CenterX, width/2 + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
				break;
			}
			case InnerDock.BottomRight: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
				break;
			}
		}
		DoesConstraintGraphHaveACircularDependency(this);
		MarkDirtyRecursive();
	}
	
	public void DockInsideVerticalExpandHorizontal (FNode refNode, InnerDock type, float height, float leftMargin, float rightMargin, float yOffset)
	{
		switch(type) {
			case InnerDock.TopLeft: {
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
				break;
			}
			case InnerDock.Top: {
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
				break;
			}
			case InnerDock.TopRight: {
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
				break;
			}
			case InnerDock.Left: {
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height/2 + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height/2 + yOffset);
				break;
			}
			case InnerDock.Center: {
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height/2 + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height/2 + yOffset);	
				break;
			}
			case InnerDock.Right: {
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height/2 + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height/2 + yOffset);	
				break;
			}
			case InnerDock.BottomLeft: {
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
				break;
			}
			case InnerDock.Bottom: {
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
				break;
			}
			case InnerDock.BottomRight: {
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
				break;
			}
		}
		AddConstraintInternal(Constraint.Left, refNode, Sides.Left, leftMargin);
		AddConstraintInternal(Constraint.Right, refNode, Sides.Right, -rightMargin);
	}
	
	/// <summary>
	/// constrains the current FNode relative to a reference FNode node in the specificed position defined by a OuterDock enumeration.
	/// </summary>
	/// <param name="refNode">The reference FNode.</param>
	/// <param name="type">The outer dock position.</param>
	public void DockOutside(FNode refNode, OuterDock type, Vector2 size, Vector2 offset)
	{
		DockOutside(refNode,type,size.x,size.y,offset.x,offset.y);
	}
	
	public void DockOutside(FNode refNode, OuterDock type, Vector2 size, float xOffset = 0.0f, float yOffset = 0.0f)
	{
		DockOutside(refNode,type,size.x,size.y,xOffset,yOffset);
	}
	
	public void DockOutside(FNode refNode, OuterDock type, float width, float height, Vector2 offset)
	{
		DockOutside(refNode,type,width,height,offset.x,offset.y);
	}
	
	/// <summary>
	/// constrains the current FNode relative to a reference FNode node in the specificed position defined by a OuterDock enumeration.
	/// </summary>
	/// <param name="refNode">The reference FNode.</param>
	/// <param name="type">The outer dock position.</param>
	public void DockOutside(FNode refNode, OuterDock type, float width, float height, float xOffset = 0.0f, float yOffset = 0.0f)
	{
		switch(type) {
			case OuterDock.TopLeft: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, height + yOffset);
				break;
			}
			case OuterDock.Top: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.CenterX, -width/2 + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.CenterX, width/2 + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, height + yOffset);
				break;
			}
			case OuterDock.TopAlignLeft: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, height + yOffset);
				break;
			}
			case OuterDock.TopAlignRight: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, height + yOffset);
				break;
			}
			case OuterDock.TopRight: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, height + yOffset);
				break;
			}
			case OuterDock.Left: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height/2 + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height/2 + yOffset);
				break;
			}
			case OuterDock.LeftAlignTop: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
				break;
			}
			case OuterDock.LeftAlignBottom: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
				break;
			}
			case OuterDock.Right: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height/2 + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height/2 + yOffset);
				break;
			}
			case OuterDock.RightAlignTop: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
				break;
			}
			case OuterDock.RightAlignBottom: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
				break;
			}
			case OuterDock.BottomLeft: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, yOffset);
				break;
			}
			case OuterDock.Bottom: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.CenterX, -width/2 + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.CenterX, width/2 + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, yOffset);
				break;
			}
			case OuterDock.BottomAlignLeft: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, yOffset);
				break;
			}
			case OuterDock.BottomAlignRight: {
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, yOffset);
				break;
			}
			case OuterDock.BottomRight:{
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, yOffset);
				break;
			}
		}
		DoesConstraintGraphHaveACircularDependency(this);
		MarkDirtyRecursive();
	}
	
	public FNode.Sides GetSideFromHorizSide(HorizSide hs){
		switch(hs){
		case HorizSide.Left:
			return Sides.Left;
		case HorizSide.Right:
			return Sides.Right;
		case HorizSide.CenterX:
			return Sides.CenterX;
		}
		
		return Sides.CenterX;
	}
	
	public FNode.Sides GetSideFromVertSide(VertSide vs){
		switch(vs){
		case VertSide.Bottom:
			return Sides.Bottom;
		case VertSide.Top:
			return Sides.Top;
		case VertSide.CenterY:
			return Sides.CenterY;
		}
		
		return Sides.CenterY;
	}
	
	/// <summary>
	/// Get the specified side of the FNode
	/// </summary>
	/// <param name="side">the side to query on</param>
	/// <returns>if horizontal, returns the x value of the extent on the given side, if vertical returns the y value of the specified side</returns>
	public float GetExtent(FNode.Sides side) {
		Rect modExtents = Extents;
		switch(side)
		{
		case Sides.Left: return modExtents.xMin;
		case Sides.Right: return modExtents.xMax;
		case Sides.Top: return modExtents.yMax;
		case Sides.Bottom: return modExtents.yMin;
		case Sides.CenterX: return modExtents.center.x;
		case Sides.CenterY: return modExtents.center.y;
		}
		
		return 0.0f;
	}
	
	/// <summary>
	/// Allows for the dynamic assignment of all eight constraints.
	/// </summary>
	/// <param name="leftRefNode">The node to use for left-side reference</param>
	/// <param name="leftRefSide">Which side of the node to use for left side reference</param>
	/// <param name="rightRefNode">The node to use for right-side reference</param>
	/// <param name="rightRefSide">Which side of the node to use for right side reference</param>
	/// <param name="topRefNode">The node to use for top reference.</param>
	/// <param name="topRefSide">Which side of the node to use for top side reference</param>
	/// <param name="bottomRefNode">The node to use for bottom reference.</param>
	/// <param name="bottomRefSide">Which side of the node to use for bottom side reference</param>
	public void DockCustom(FNode leftRefNode, HorizSide leftRefSide, FNode rightRefNode, HorizSide rightRefSide, 
						  FNode topRefNode, VertSide topRefSide, FNode bottomRefNode, VertSide bottomRefSide)
	{
		DockCustom(leftRefNode, leftRefSide, 0f, rightRefNode, rightRefSide, 0f, topRefNode, topRefSide, 0f, bottomRefNode, bottomRefSide, 0f);
	}
	
	/// <summary>
	/// Allows for the dynamic assignment of all eight constraints, including offsets.
	/// </summary>
	/// <param name="leftRefNode">The node to use for left-side reference</param>
	/// <param name="leftRefSide">Which side of the node to use for left side reference</param>
	/// <param name="leftRefOffset">how far from the side specified in leftRefSide will the left side constraint be anchored</param>
	/// <param name="rightRefNode">The node to use for right-side reference</param>
	/// <param name="rightRefSide">Which side of the node to use for right side reference</param>
	/// <param name="rightRefOffset">how far from the side specified in rightRefSide will the right side constraint be anchored</param>
	/// <param name="topRefNode">The node to use for top reference.</param>
	/// <param name="topRefSide">Which side of the node to use for top side reference</param>
	/// <param name="topRefOffset">how far from the side specified in topRefSide will the top side constraint be anchored</param>
	/// <param name="bottomRefNode">The node to use for bottom reference.</param>
	/// <param name="bottomRefSide">Which side of the node to use for bottom side reference</param>
	/// <param name="bottomRefOffset">how far from the side specified in bottomRefSide will the bottom side constraint be anchored</param>
	public void DockCustom(FNode leftRefNode, HorizSide leftRefSide, float leftRefOffset, FNode rightRefNode, HorizSide rightRefSide, float rightRefOffset,
						   FNode topRefNode, VertSide topRefSide, float topRefOffset, FNode bottomRefNode, VertSide bottomRefSide, float bottomRefOffset)
	{
		Sides lRS = GetSideFromHorizSide(leftRefSide);
		Sides rRS = GetSideFromHorizSide(rightRefSide);
		Sides tRS = GetSideFromVertSide(topRefSide);
		Sides bRS = GetSideFromVertSide(bottomRefSide);
		
		AddConstraintInternal(Constraint.Left, leftRefNode, lRS, leftRefOffset);
		AddConstraintInternal(Constraint.Right, rightRefNode, rRS, rightRefOffset);
		AddConstraintInternal(Constraint.Top, topRefNode, tRS, topRefOffset);
		AddConstraintInternal(Constraint.Bottom, bottomRefNode, bRS, bottomRefOffset);
		DoesConstraintGraphHaveACircularDependency(this);
		MarkDirtyRecursive();
	}

	public bool HasConstraints() {
		return (
			mLeftConstraint != null &&
			mLeftConstraint.Constraint != null &&
			mRightConstraint != null &&
			mRightConstraint.Constraint != null &&
			mTopConstraint != null &&
			mTopConstraint.Constraint != null &&
			mBottomConstraint != null &&
			mBottomConstraint.Constraint != null
		);
		
	}
	
	public bool HasConstraint(FNode node) {
		if(mLeftConstraint != null && mLeftConstraint.Constraint == node) {
			return true;
		}
		if(mRightConstraint != null && mRightConstraint.Constraint == node) {
			return true;
		}
		if(mTopConstraint != null && mTopConstraint.Constraint == node) {
			return true;
		}
		if(mBottomConstraint != null && mBottomConstraint.Constraint == node) {
			return true;
		}
		return false;
	}
	
	public bool HasConstraintChildren() {
		return (mConstraintChildren.Count > 0);
	}
	
	/// <summary>
	/// Adds a child FNode node which should be marked dirty whenever this FNode is marked dirty.	
	/// </summary>
	/// <param name="child">The child FNode Node.</param>
	public void AddConstraintChild(FNode child)
	{
		if(!HasConstraintChild(child)) {
			mConstraintChildren.Add(new WeakReference<FNode>(child));
		}
	}

	
	public void RemoveConstraints() {
		if(mLeftConstraint != null && mLeftConstraint.Constraint != null) {
			mLeftConstraint.Constraint.RemoveConstraintChild(this);
		}
		if(mRightConstraint != null && mRightConstraint.Constraint != null) {
			mRightConstraint.Constraint.RemoveConstraintChild(this);
		}
		if(mTopConstraint != null && mTopConstraint.Constraint != null) {
			mTopConstraint.Constraint.RemoveConstraintChild(this);
		}
		if(mBottomConstraint != null && mBottomConstraint.Constraint != null) {
			mBottomConstraint.Constraint.RemoveConstraintChild(this);
		}
		mLeftConstraint = null;
		mRightConstraint = null;
		mTopConstraint = null;
		mBottomConstraint = null;
	}

	public virtual bool CalculateExtents() {
		
		// Extents are derived only when each side is anchored by a constraint of the matching side
		// kind. Otherwise the node keeps the extents it had.
		if(mLeftConstraint == null || mLeftConstraint.Constraint == null  || mLeftConstraint.Side != Sides.Left)
		{
			return false;
		}
		
		if(mRightConstraint == null || mRightConstraint.Constraint == null  || mRightConstraint.Side != Sides.Right)
		{
			return false;
		}
		
		if(mTopConstraint == null || mTopConstraint.Constraint == null || mTopConstraint.Side != Sides.Top)
		{
			return false;
		}
		
		if(mBottomConstraint == null  || mBottomConstraint.Constraint == null  || mBottomConstraint.Side != Sides.Bottom)
		{
			return false;
		}
		
		// keep the extents mode of the reference node so reading it does not recurse infinitely
		var extentMode = mLeftConstraint.Constraint.InteralExtentsMode;
		
		if(InteralExtentsMode == true)
		{
			mLeftConstraint.Constraint.InteralExtentsMode = true;
		}
		
		float _left = mLeftConstraint.Constraint.GetExtent(mLeftConstraint.ConstraintSide);
		
		// Parent extents are in the parent's own frame while this node's position is local to the
		// parent, so the parent's position is removed. Example: parent at x=100 with xMin=50 gives
		// _left = -50, before the centre correction.
		if(mLeftConstraint.Constraint == mParent)
		{
			var x_diff_l = mLeftConstraint.Constraint.Position.x;
			_left -= x_diff_l;
			
			if(!(mLeftConstraint.Constraint is FUICollider) || !(this is FUITooltip.FUITooltipNode))
			{
				var offset_x = x_diff_l - mLeftConstraint.Constraint.GetExtent(FNode.Sides.CenterX);
				_left += offset_x;
			}
		}
		
		
		
		_left += mLeftConstraint.ConstraintOffset;
		
		mLeftConstraint.Constraint.InteralExtentsMode = extentMode;
		
		extentMode = mRightConstraint.Constraint.InteralExtentsMode;
		
		if(InteralExtentsMode == true)
		{
			mRightConstraint.Constraint.InteralExtentsMode = true;
		}
		
		float _right = mRightConstraint.Constraint.GetExtent(mRightConstraint.ConstraintSide);
		
		if(mRightConstraint.Constraint == mParent)
		{
			var x_diff_r = mRightConstraint.Constraint.Position.x;
			_right -= x_diff_r;
			
			if(!(mRightConstraint.Constraint is FUICollider) || !(this is FUITooltip.FUITooltipNode))
			{
				var offset_x = x_diff_r - mRightConstraint.Constraint.GetExtent(FNode.Sides.CenterX);
				_right += offset_x;
			}
		}
		
		_right += mRightConstraint.ConstraintOffset;
		
		mRightConstraint.Constraint.InteralExtentsMode = extentMode;
		
		extentMode = mTopConstraint.Constraint.InteralExtentsMode;
		
		if(InteralExtentsMode == true)
		{
			mTopConstraint.Constraint.InteralExtentsMode = true;
		}
		
		float _top = mTopConstraint.Constraint.GetExtent(mTopConstraint.ConstraintSide);
		
		if(mTopConstraint.Constraint == mParent)
		{
			var y_diff_t = mTopConstraint.Constraint.Position.y;
			_top -= y_diff_t;
			
			if(!(mTopConstraint.Constraint is FUICollider) || !(this is FUITooltip.FUITooltipNode))
			{
				var offset_y = y_diff_t - mTopConstraint.Constraint.GetExtent(FNode.Sides.CenterY);
				_top += offset_y;
			}
		}
		
		_top += mTopConstraint.ConstraintOffset;

		mTopConstraint.Constraint.InteralExtentsMode = extentMode;
		
		extentMode = mBottomConstraint.Constraint.InteralExtentsMode;
		
		if(InteralExtentsMode == true)
		{
			mBottomConstraint.Constraint.InteralExtentsMode = true;
		}
		
		float _bottom =mBottomConstraint.Constraint.GetExtent(mBottomConstraint.ConstraintSide);
		
		if(mBottomConstraint.Constraint == mParent)
		{
			var y_diff_b = mBottomConstraint.Constraint.Position.y;
			_bottom -= y_diff_b;
			
			if(!(mBottomConstraint.Constraint is FUICollider) || !(this is FUITooltip.FUITooltipNode))
			{
				var offset_y = y_diff_b - mBottomConstraint.Constraint.GetExtent(FNode.Sides.CenterY);
				_bottom += offset_y;
			}
		}

		_bottom += mBottomConstraint.ConstraintOffset;
		
		mBottomConstraint.Constraint.InteralExtentsMode = extentMode;
		
		// Rect.Set takes x, y, width, height. Example: left 10, right 50, bottom 5, top 25 gives a
		// rect of (10, 5, 40, 20).
		_mExtentsDoNotCallDirectly.Set(_left, _bottom, _right - _left, _top - _bottom);
		
		return true;
	}
	
	public void SetExtentsToScreen()
	{
		_mExtentsDoNotCallDirectly.Set(-Futile.Screen.HalfWidth, -Futile.Screen.HalfHeight, Futile.Screen.Width, Futile.Screen.Height);
	}
	
	public void SetExtents(float left, float top, float width, float height)
	{
		_mExtentsDoNotCallDirectly.Set(left, top, width, height);
	}
	
	#endregion
	
    #region Disposal
	
	~FNode() {
		Dispose(false);
	}

	public void Dispose() {
		Dispose(true);
		System.GC.SuppressFinalize(this);
    }
	
	public virtual void Dispose(bool disposing) {
		if(disposing && this.mChildNodes != null)
		{
			for (int i = 0; i < this.mChildNodes.Count; i++) {
				if(this.mChildNodes[i] != null)
				{
					this.mChildNodes[i].Dispose (disposing);
				}
			}
		}
		
		// Dispose() disposes the children first. The finalizer leaves them to their own finalizers:
		// it runs on its own thread while the main thread's queue may be unparenting them from this
		// list. The actual unhooking is queued for later, so DelayedDispose may run after other
		// code has touched the node.
		FDelayedDestroyQueue.RequestDelayedDispose(this);
	}
	
	// can be called more than once
	public virtual void DelayedDispose()
	{	
		Unparent();
		RemoveConstraints();
		if(mOnStage) {
			HandleRemovedFromStage();
		}
		if(mStage != null) {
			mStage.RemoveChild(this);
			mStage = null;
		}
		Go.killAllAbstractTweensWithTarget(this);
	}
	
	#endregion
	#region Animation
	
	public virtual float PlayAnim(string name, bool recursive) {
		float anim = 0.0f;
		if (recursive) {
			for (int i = 0; i < mChildNodes.Count; i++) {
				anim = Mathf.Max(mChildNodes[i].PlayAnim(name, recursive), anim);
			}
		}
		return anim;
	}
	
	public virtual float GetAnimLength(string name, bool recursive) {
		float anim = 0.0f;
		if (recursive) {
			for (int i = 0; i < mChildNodes.Count; i++) {
				anim = Mathf.Max(mChildNodes[i].GetAnimLength(name, recursive), anim);
			}
		}
		return anim;
	}
	
	public virtual void SetAnimSpeed(float speed, bool recursive) {
		if (recursive) {
			for (int i = 0; i < mChildNodes.Count; i++) {
				mChildNodes[i].SetAnimSpeed(speed, recursive);
			}
		}
	}
	
	public virtual FAnimState PlayAnimType(int animType, float animSpeed, bool recursive, IAnimTagResponder responder) {
		FAnimState anim = null;
		if (recursive) {
			for (int i = 0; i < mChildNodes.Count; i++) {
				var childAnim = mChildNodes[i].PlayAnimType(animType, animSpeed, recursive, responder);
				if(childAnim != null) {
				     if(anim == null || childAnim.Duration > anim.Duration) {
				          anim = childAnim;
				     }
				}
			}
		}
		return anim;
	}
	
	
	#endregion
	
	#region Entity Implementation
	
	public Coroutine StartCoroutine(System.Collections.IEnumerator routine) {
		return Futile.Instance.StartCoroutine(routine);
	}
	
	public void BeginLifespan(float timeInSeconds) {
		this.StartCoroutine(DoLifespan(timeInSeconds));
	}
	
	protected System.Collections.IEnumerator DoLifespan(float timeInSeconds) {
		yield return new WaitForSeconds(timeInSeconds);
		Dispose();
	}
	
	public virtual void UpdateActions() {
		this.mEntityActionList.UpdateActions(Time.deltaTime);
		if (this.mEntityActionList.Count <= 0) {
			Futile.Instance.RemoveSignalUpdate(UpdateActions);
		}
	}
	
	public bool HasAction(FEntityAction action) {
		return this.mEntityActionList != null && this.mEntityActionList.HasAction(action);
	}
		
	public void AddAction(FEntityAction action) {
		// The update hook is registered only when the list goes from empty to one action while on
		// stage. HandleAddedToStage registers it for actions added off stage.
		bool firstAction = this.mEntityActionList.Count == 0;
		if (this.mEntityActionList.AddAction(action)) {
			if (firstAction && this.OnStage) {
				Futile.Instance.AddSignalUpdate(UpdateActions);
			}
		}
	}
	
	public void RemoveAction(FEntityAction action) {
		this.mEntityActionList.RemoveAction(action);
		if (this.mEntityActionList.Count <= 0) {
			Futile.Instance.RemoveSignalUpdate(UpdateActions);
		}
	}
	
	public void RemoveAllActions() {
		int i = 0;
		while(i<this.mEntityActionList.Count)
		{
			// The index only advances when a removal fails, so actions that refuse removal are
			// skipped and the loop still ends.
			if(!this.mEntityActionList.RemoveAction(this.mEntityActionList.Actions[i]))
			{
				i++;
			}
		}
		
		if (this.mEntityActionList.Count <= 0 && Futile.Instance != null) {
			Futile.Instance.RemoveSignalUpdate(UpdateActions);
		}
	}
	
	public void RemoveAllActionsRecursive(bool stopActions) {
		if (stopActions) {
			StopAllActions();	
		}
		this.RemoveAllActions();
		for (int i = 0; i < this.mChildNodes.Count; i++) {
			this.mChildNodes[i].RemoveAllActionsRecursive(stopActions);
		}
	}
	
	public void StopAllActions(bool fromDamage = false) {
		this.mEntityActionList.StopAllActions(fromDamage);
		if (this.mEntityActionList.Count <= 0) {
			Futile.Instance.RemoveSignalUpdate(UpdateActions);
		}
	}
	
	public void FinishAllActions() {
		this.mEntityActionList.FinishAllActions();
		RemoveAllActions();
	}
	
	public void StopTweenActionsOfProperty(string propertyName) {
		this.mEntityActionList.StopTweenActionsOfProperty(propertyName);
		if (this.mEntityActionList.Count <= 0) {
			Futile.Instance.RemoveSignalUpdate(UpdateActions);
		}
	}

	#endregion
	
	#region Animator Parameters
	
	/// <summary>
	/// Passes a bool animator parameter down to the children. Override to apply it.
	/// </summary>
	public virtual void SetAnimatorBool(string paramName, bool paramValue, bool recursive = true) {
		if(recursive) {
			for (int i = 0; i < mChildNodes.Count; i++) {
				mChildNodes[i].SetAnimatorBool(paramName, paramValue, recursive);
			}
		}
	}
	
	/// <summary>
	/// Passes a float animator parameter down to the children. Override to apply it.
	/// </summary>
	public virtual void SetAnimatorFloat(string paramName, float paramValue, bool recursive = true) {
		if(recursive) {
			for (int i = 0; i < mChildNodes.Count; i++) {
				mChildNodes[i].SetAnimatorFloat(paramName, paramValue, recursive);
			}
		}
	}
	
	/// <summary>
	/// Passes an int animator parameter down to the children. Override to apply it.
	/// </summary>
	public virtual void SetAnimatorInt(string paramName, int paramValue, bool recursive = true) {
		if(recursive) {
			for (int i = 0; i < mChildNodes.Count; i++) {
				mChildNodes[i].SetAnimatorInt(paramName, paramValue, recursive);
			}
		}
	}
	
    #endregion
	
	#region Side Utilities
	
	public static bool IsSideHorizontal(FNode.Sides side) {
		return side == FNode.Sides.Left || side == FNode.Sides.Right || side == FNode.Sides.CenterX;
	}
	
	public static bool IsSideVertical(FNode.Sides side) {
		return side == FNode.Sides.Top || side == FNode.Sides.Bottom || side == FNode.Sides.CenterY;
	}
	#endregion
	
	#region Generic Node Utilities
	public override string ToString () {
		string namePart = string.IsNullOrEmpty(Name) ? "(" : (Name + " (");
		
		string specifPart = GetStringDetails();
		
		string classPart;
		
		if (string.IsNullOrEmpty(specifPart)) {
			classPart = namePart + GetType().ToString();
		} else {
			classPart = namePart + GetType().ToString() + ": " + specifPart;
		}
		
		return classPart + " " + GetRecursiveChildCount() + ")";
	}
	
	public virtual string GetStringDetails()
	{
		return "";
	}
	
	public T FindNodeOfType<T>() where T : FNode
	{
		if(typeof(T).IsAssignableFrom(this.GetType()))
		{
			return this as T;
		}
		
		for(int i = 0; i < mChildNodes.Count; ++i)
		{
			FNode child = mChildNodes[i];
			
			FNode resultNode = child.FindNodeOfType<T>();
			
			if(resultNode != null)
			{
				return resultNode as T;
			}
		}
		
		return default(T);
	}
	
	//assumes a rectangular node
	public virtual bool ContainsPoint(Vector2 point) {
		//local point
    	var convertedPoint = GlobalToLocal(point);
		
		Rect extents = Extents;
		
		return convertedPoint.x >= extents.xMin && convertedPoint.x <= extents.xMax && convertedPoint.y >= extents.yMin && convertedPoint.y <= extents.yMax;
	}
	public FNode FindChildWithName(string name, bool recurse) {
		for (int i = 0; i < mChildNodes.Count; i++) {
			if (mChildNodes[i].Name == name) {
				return mChildNodes[i];	
			} else if(recurse) {
				FNode foundNode = mChildNodes[i].FindChildWithName(name, recurse);
				if(foundNode != null) {
					return foundNode;
				}
			}
		}
		return null;
	}
	
	public int GetRecursiveChildCount() {
		int total = GetChildCount();
		for (int i = 0; i < mChildNodes.Count; i++) {
			total += mChildNodes[i].GetRecursiveChildCount();
		}
		return total;
	}
	
	public bool HasParentInHierarchy(FNode parentToCheck) {
		for(FNode node = mParent; node != null; node = node.mParent) {
			if(node == parentToCheck) {
				return true;
			}
		}
		return false;
	}

	public bool HasChild(FNode node) {
		for (int i = 0; i < mChildNodes.Count; i++) {
			if (mChildNodes[i] == node) {
				return true;
			}
			if (mChildNodes[i].HasChild(node)) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// empty method meant to be implemented for refreshing content on a global basis.
	/// </summary>
	public virtual void Refresh() {
	}
	
	public void KillTweens(bool recursive) {
		Go.killAllTweensWithTarget(this);
		Go.killAllAbstractTweensWithTarget(this);
		
		if (recursive) {
			for (int i = 0; i < mChildNodes.Count; i++) {
				mChildNodes[i].KillTweens(recursive);
			}
		}
	}
		
	public static void Cleanup(FNode node) {
		if(node != null) {
			node.Unparent();
			node.RemoveConstraints();
			node.Dispose();
		}
	}
	
	public FNode GetSepiaUnderNode() {
		
		if(SepiaUnder)
		{
			return this;
		}
		
		// cull offscreen subtrees
		if(FConfigCore.CullNodesX && !MatrixIsDirty) {
			float width = Width;
			float tx = ConcatenatedMatrix.tx;
			// Same ±2000 cull band as the redraw pass, so off-screen subtrees are not searched.
			if (tx + width < -2000.0f || 
				tx - width > 2000.0f) {
				return null;
			}
		}
		
		// Searches from the last child, which is drawn on top, to the first, so the topmost
		// matching node wins.
		for(int i = mChildNodes.Count - 1; i >= 0; --i)
		{
			if(mChildNodes[i].Visible)
			{
				FNode result = mChildNodes[i].GetSepiaUnderNode();
				
				if(result != null)
				{
					return result;
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Clears the render layer tracking of this node.
	/// </summary>
	/// <param name="prevLayer">Previous layer.</param>
	/// <param name="renderLayer">Render layer.</param>
	protected void Bookkeeping1(FRenderLayer prevLayer, FRenderLayerSpriteAtlas renderLayer) {
		ClearRenderLayerTracking();
	}
	
	/// <summary>
	/// Binds this node to the render layer and releases the previous layer when it has no bound nodes left.
	/// </summary>
	/// <param name="prevLayer">Previous layer.</param>
	/// <param name="renderLayer">Render layer.</param>
	protected void Bookkeeping(FRenderLayer prevLayer, FRenderLayerSpriteAtlas renderLayer) {
		if (!renderLayer.mBoundNodes.Contains(this)) {
			renderLayer.mBoundNodes.Add(this);
		}
			
		// A previous layer that no longer has bound nodes is handed back to the renderer. This
		// needs mStage to be set.
		if (prevLayer != null && prevLayer != renderLayer) {
			prevLayer.mBoundNodes.Remove(this);
			if (prevLayer.mBoundNodes.Count == 0) {
				mStage.Renderer.ReleaseLiveLayer(prevLayer, false, false);
			}
		}
	}
	#endregion
	#region Root Motion
	
	public virtual void SetRootMotionRecursive()
	{
		if(!RootMotionEnabled)
		{
			return;
		}
		
		UseRootMotion = true;
		
		for(int i = 0; i < mChildNodes.Count; ++i)
		{
			mChildNodes[i].SetRootMotionRecursive();
		}		
	}
	
	public virtual void SetRootMotionRecursiveThisAsRoot()
	{
		if(!RootMotionEnabled)
		{
			return;
		}
		
		UseRootMotion = true;
		
		
		for(int i = 0; i < mChildNodes.Count; ++i)
		{
			mChildNodes[i].SetRootMotionRecursive(this);
		}		

		
	}
	
	public virtual void DisableRootMotionRecursive()
	{
		UseRootMotion = false;
		
		mMotionParentRef = null;
		
		for(int i = 0; i < mChildNodes.Count; ++i)
		{
			mChildNodes[i].DisableRootMotionRecursive();
		
		}		
	}
	
	public virtual void SetRootMotionRecursive(FNode refMotion)
	{
		if(!RootMotionEnabled)
		{
			return;
		}
		
		UseRootMotion = true;
		
		// The first motion parent assigned is kept. Nested calls do not overwrite a reference that
		// is already set.
		if (mMotionParentRef == null) {
			mMotionParentRef = refMotion;
		}
		
		for(int i = 0; i < mChildNodes.Count; ++i)
		{
			mChildNodes[i].SetRootMotionRecursive(refMotion);
		}		
	}
	
	public static bool RootMotionEnabled = false;
	
	public void SetRootMotionDirtyRecursive()
	{
		RootPositionDirty = true;
		
		for(int i = 0; i < mChildNodes.Count; ++i)
		{
			
			mChildNodes[i].SetRootMotionDirtyRecursive();
		}		
	}
	
	#endregion
	
	#region Various Cheats
	
	public void SetMatrixDirtyRecursive()
	{
		mMatrixIsDirty = true;
		
		for(int i = 0; i < mChildNodes.Count; ++i)
		{
			
			mChildNodes[i].SetMatrixDirtyRecursive();
		}		
	}

	public void SetMatrixDirty() {
		mMatrixIsDirty = true;
	}
	#endregion
	
	public void SetNestedClippingRecursive(bool enabled) {
		NestedClipping = enabled;
		
		for(int i = 0; i < mChildNodes.Count; ++i)
		{
			mChildNodes[i].SetNestedClippingRecursive(enabled);
		}
	}

	#region Ownership

	protected int mOwnerPlayerID = -1; // no ownership

	public virtual void SetOwnerPlayerID(int ownerPID)
	{
		mOwnerPlayerID = ownerPID;
	}

	public bool AnyParentHasSnapOff ()
	{
		for (FNode node = mParent; node != null; node = node.mParent) {
			if (!node.SnapPosition) {
				return true;
			}
		} 
		return false;
	}

	public virtual bool TabPrev () {
		if (TabOrder == null || TabOrder.Count == 0) {
			return false;
		}
		if (Futile.FocusNode == null) {
			int index = TabOrder.Count - 1;
			Futile.SetFocusNode(TabOrder[index]);
			return true;
		}
		int first = 0;
		int focusIndex = TabOrder.IndexOf(Futile.FocusNode);
		// Going back from the first entry, or from a focus node that is not in the list (IndexOf
		// returns -1), clears focus and does not wrap.
		if (focusIndex <= first) {
			Futile.ClearFocusNode();
			return true;
		}
		int nextIndex = focusIndex - 1;
		Futile.SetFocusNode(TabOrder[nextIndex]);
		return true;
	}

	public virtual bool TabNext () {
		if (TabOrder == null || TabOrder.Count == 0) {
			return false;
		}
		if (Futile.FocusNode == null) {
			int index = 0;
			Futile.SetFocusNode(TabOrder[index]);
			return true;
		}
		int last = TabOrder.Count - 1;
		// IndexOf returns -1 for a focus node not in the list, so +1 lands on entry 0. Past the
		// last entry it wraps to 0.
		int focusIndex = TabOrder.IndexOf(Futile.FocusNode) + 1;
		if (focusIndex > last) {
			focusIndex = 0;
		}
		Futile.SetFocusNode(TabOrder[focusIndex]);
		return true;
	}

	public virtual void AddToTabOrder (FNode node) {
		if (TabOrder == null) {
			TabOrder = new List<FNode>();
		}
		TabOrder.Add(node);
	}

	public virtual void ClearTabOrder () {
		if (TabOrder != null) {
			TabOrder.Clear();
		}
	}

	#endregion
}
