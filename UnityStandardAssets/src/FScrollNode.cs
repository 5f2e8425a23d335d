/*
 * Turns touches on a collider that fills this node into scrolling, flinging and pinch-zooming of
 * one child node, with rubber-band tension past the limits and timed animated scrolls. The
 * collider's press, move, release, cancel and extra-finger signals feed HandleTapStart,
 * HandleTapMove, HandleTapEnd and HandleAdditionalTouch. These pass taps on to touchable children
 * until the drag threshold is crossed, and then take the touch over. HandleUpdate runs only while
 * the node is on stage; it advances the glide, springs position and scale back inside their
 * limits, and steps any animation. Every move goes through SetScrollPositionInternal, which
 * records whether the content is out of bounds and raises ScrolledEvent; the scroll limits are
 * symmetric around zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FScrollNode : FNode
{
    		/// <summary>
    		/// Pixels a touch must travel from where it was pressed before scrolling takes over;
    		/// the constructor copies this value into DragThreshold.
    		/// </summary>
    		public const float cDefaultDragThreshold = 15.0f;
		/// <summary>
		/// Larger values make dragging past a limit stiffer: the drag step is multiplied by exp(-8
		/// * overshoot / viewport size).
		/// </summary>
		public const float cTensionExponent = 8.0f;
		public const float cRestoreExponent = 1.5f;
		public const float cMinRestoreFactor = 6.0f;
		/// <summary>
		/// Fraction of glide velocity removed per second, applied as deltaTime * 3.5 each frame,
		/// which is about 5.8% of the speed per frame at 60 fps.
		/// </summary>
		public const float cGlideDrag = 3.5f;
		public const float cMaxGlideSpeed = 5000.0f;
		/// <summary>
		/// Seconds of drag history kept for the fling velocity; older samples are dropped, and
		/// newer ones are weighted more.
		/// </summary>
		public const float cGlideSetWindow = 0.25f;
		/// <summary>
		/// Lower bound on the distance between two fingers, so that a pinch ratio never divides by
		/// a near-zero distance.
		/// </summary>
		public const float cMinZoomDistance = 5.0f;
		public const float cZoomTensionExponent = 10.0f;
		public const float cZoomRestoreExponent = 5.5f;
		public const float cMinZoomRestoreFactor = 12.0f;
		public const float cZoomTensionDistance = 2.0f;
		/// <summary>
		/// Content at most 0.75 px larger than the area is treated as fitting, and drag movement on
		/// that axis is zeroed.
		/// </summary>
		public const float cMatchedSizeEpsilon = 0.75f;
		public const float cGlideCutoffSpeed = 30;

		protected float mWidth;
		protected float mHeight;

		protected FUICollider mCollider;
		/// <summary>
		/// Touchable child found under the press. It later receives the cancel when a drag starts,
		/// or the release when the touch stays a tap.
		/// </summary>
		protected FSingleTouchableInterface mTouchStartChildNode;

		protected Vector2 mDragStartScrollPos;

		/// <summary>
		/// Set only when a press is accepted while dragging is allowed; HandleTapEnd uses it to
		/// tell a real release from a stray one.
		/// </summary>
		protected bool mTouchStarted = false;
		protected bool mDragging = false;
		/// <summary>
		/// True when the last move left the content past a limit; while it is set, HandleUpdate
		/// pulls the content back each frame.
		/// </summary>
		protected bool mOutOfBounds = false;
		protected bool mAllowDragging = true;

		/// <summary>
		/// Until dragging begins this stays at the press point, so the threshold test in
		/// HandleTapMove measures the total travel, not the per-frame step.
		/// </summary>
		protected Vector2 mLastDragUpdatePos;
		protected float mLastDragUpdateTime = 0;
		protected float mLastUpdateTime = 0;

		//The node we actually scroll
		protected FNode mNodeToScroll;

		/// <summary>
		/// Recent drag velocity samples, each stamped with real time; they are averaged into the
		/// fling velocity on release.
		/// </summary>
		protected List<FVelocityEntry> mVelocityEntries = new List<FVelocityEntry>();

		#region Zoom Variables
		/// <summary>
		/// True while a second finger is down; first-finger moves then zoom instead of panning.
		/// </summary>
		protected bool mSecondTouch;
		protected Vector2 mSecondTouchPos;
		protected Vector2 mSecondTouchLocalPos;
		protected Vector2 mFirstTouchLocalPos;
		/// <summary>
		/// Finger spacing at the last zoom step; each new pinch ratio is measured against it.
		/// </summary>
		protected float mLastSecondTouchDistance;
		protected bool mZoomOutOfBounds = false;
		#endregion

		#region X/Y scroll variables
		/// <summary>
		/// Glide velocity in pixels per second, set on release and decayed by drag in HandleUpdate.
		/// </summary>
		protected Vector2 mVelocity = new Vector2(0, 0);
		protected bool mGliding = false;

		protected bool mWasZooming = false;

		protected bool mCanScrollX = true;
		protected bool mCanScrollY = true;

		protected float mMinZoomScale = 0.5f;
		protected float mMaxZoomScale = 2.0f;

		/// <summary>
		/// Hard zoom limits are applied only when positive, so the default of -1 turns them off.
		/// </summary>
		protected float mHardMinZoomScale = -1.0f;
		protected float mHardMaxZoomScale = -1.0f;

		public bool mCanZoom = true;

		protected bool mCanScrollWhenWidthFits = false;
		protected bool mCanScrollWhenHeightFits = false;

		/// <summary>
		/// When content fits on an axis, either of these flags (or the matching CanScrollWhen flag)
		/// widens the limits to the gap, so the content can move inside the area.
		/// </summary>
		protected bool mCanScrollAgainstTensionWhenWidthFits = false;
		protected bool mCanScrollAgainstTensionWhenHeightFits = false;

		/// <summary>
		/// Raised after every change of scroll position, including each frame of glide, spring-back
		/// and animation.
		/// </summary>
		public Action ScrolledEvent;
		#endregion

		/// <summary> Get the node being scrolled by this control node.</summary>
		public FNode NodeToScroll { get { return mNodeToScroll; } }

		/// <summary>The collider controlling the touch area of the scrollable area.</summary>
		public FUICollider Collider { get { return mCollider; } }

		/// <summary>The width of this scrollable area.</summary>
		public override float Width
		{
			get
			{
				return mWidth;
			}
			set
			{
				mWidth = value;
			}
		}

		/// <summary>The height of this scrollable area.</summary>
		public override float Height
		{
			get
			{
				return mHeight;
			}
			set
			{
				mHeight = value;
			}
		}

		/// <summary>
		/// The threshold of pixels from when a touch started and is dragged that triggers the scroll node to start dragging.
		/// 
		/// Generally this should be at least a little larger than a child node touch threshold or things might scroll
		/// before a child is able to realize when their touch should be cancelled.
		/// </summary>
		public float DragThreshold { get; set; }

		/// <summary>Gets the node that was found in the initial touch (If any)</summary>
		public FNode TouchStartChildNode
		{
			get
			{
				if (mTouchStartChildNode == null) return null;
				return mTouchStartChildNode.SingleTouchableNode;
			}
		}

		/// <summary>Turns x scroll on and off. Node will not be able to scroll in x direction if this property is set to false.</summary>
		public bool CanScrollX
		{
			get
			{
				return mCanScrollX;
			}
			set
			{
				mCanScrollX = value;
			}
		}

		/// <summary>Turns y scroll on and off. Node will not be able to scroll in y direction if this property is set to false.</summary>
		public bool CanScrollY
		{
			get
			{
				return mCanScrollY;
			}
			set
			{
				mCanScrollY = value;
			}
		}

		/// <summary>
		/// returns whether or not the contents are larger than the scroll area in the Y dimension
		/// </summary>
		public bool ScrollableInHeight
		{
			get
			{
				// Compares the scaled content height with the area, so zooming in can make content
				// scrollable that was not before.
				return mNodeToScroll.Height * mNodeToScroll.Scale > this.Height;
			}
		}

		/// <summary>
		/// returns whether or not the contents are larger than the scroll area in the X dimension
		/// </summary>
		public bool ScrollableInWidth
		{
			get
			{
				return mNodeToScroll.Width * mNodeToScroll.Scale > this.Width;
			}
		}

		/// <summary>
		/// returns the non-zoomed node height to scroll
		/// </summary>
		public float ScrollNodeHeight
		{
			get
			{
				return (mNodeToScroll.Height * mNodeToScroll.Scale);
			}
		}

		/// <summary>
		/// returns the non-zoomed node width to scroll
		/// </summary>
		public float ScrollNodeWidth
		{
			get
			{
				return (mNodeToScroll.Width * mNodeToScroll.Scale);
			}
		}

		/// <summary>Minimum zoom scale. Will stop the node at this scale as the node is zoomed into.</summary>
		public float MinZoomScale
		{
			get
			{
				return mMinZoomScale;
			}
			set
			{
				mMinZoomScale = value;
			}
		}

		/// <summary>Maximum zoom scale. Will stop the node at this scale as the node is zoomed out.</summary>
		public float MaxZoomScale
		{
			get
			{
				return mMaxZoomScale;
			}
			set
			{
				mMaxZoomScale = value;
			}
		}

		/// <summary>The minimum zoom scale hard limit. Below this, scale will stop. min/max scale is a softer boundry that has a tension area.</summary>
		public float HardMinZoomScale
		{
			get
			{
				return mHardMinZoomScale;
			}
			set
			{
				mHardMinZoomScale = value;
			}
		}

		/// <summary>The maximum zoom scale hard limit. Above this, scale will stop. min/max scale is a softer boundry that has a tension area.</summary>
		public float HardMaxZoomScale
		{
			get
			{
				return mHardMaxZoomScale;
			}
			set
			{
				mHardMaxZoomScale = value;
			}
		}

		/// <summary>Can touch input zoom?</summary>
		public bool CanZoom
		{
			get
			{
				return mCanZoom;
			}
			set
			{
				mCanZoom = value;
			}
		}

		/// <summary> if scrollable width is smaller than this scroll view's size, are scrolls still allowed in X? </summary>
		public bool CanScrollWhenWidthFits
		{
			get
			{
				return mCanScrollWhenWidthFits;
			}
			set
			{
				mCanScrollWhenWidthFits = value;
			}
		}

		/// <summary> if scrollable height is smaller than this scroll view's size, are scrolls still allowed in Y? </summary>
		public bool CanScrollWhenHeightFits
		{
			get
			{
				return mCanScrollWhenHeightFits;
			}
			set
			{
				mCanScrollWhenHeightFits = value;
			}
		}

		/// <summary>
		/// CanScrollAgainstTensionWhenWidthFits :
		///     if scrollable width is smaller than this scroll view's size,
		///        when you reach the end bumber your finger does, but does not actually move
		/// notes: when A_and_B are true, you can't drag at all and no bumping should occur
		/// </summary>
		public bool CanScrollAgainstTensionWhenWidthFits
		{
			get
			{
				return mCanScrollAgainstTensionWhenWidthFits;
			}
			set
			{
				mCanScrollAgainstTensionWhenWidthFits = value;
			}
		}

		/// <summary>
		/// CanScrollAgainstTensionWhenHeightFits :
		///     if scrollable height is smaller than this scroll view's size,
		///        when you reach the end bumber your finger does, but does not actually move
		/// notes: when A_and_B are true, you can't drag at all and no bumping should occur
		/// </summary>
		public bool CanScrollAgainstTensionWhenHeightFits
		{
			get
			{
				return mCanScrollAgainstTensionWhenHeightFits;
			}
			set
			{
				mCanScrollAgainstTensionWhenHeightFits = value;
			}
		}

		/// <summary>The current scroll position</summary>
		public Vector2 ScrollPosition
		{
			get
			{
				return (mNodeToScroll != null ? mNodeToScroll.Position : Vector2.zero);
			}
		}

		/// <summary>How big the contained node is</summary>
		public Vector2 NodeToScrollSize
		{
			get
			{
				// With no content node this reports a size of one by one instead of zero.
				return (mNodeToScroll != null ? new Vector2(mNodeToScroll.Width * mNodeToScroll.Scale,mNodeToScroll.Height * mNodeToScroll.Scale) : Vector2.one);
			}
		}

		/// <summary>Scale of the node being scrolled</summary>
		public float NodeToScrollScale
		{
			get
			{
				return (mNodeToScroll != null ? mNodeToScroll.Scale : 0);
			}
		}

		/// <summary>
		/// Scale of the node being scrolled
		/// deprecated -- use NodeToScrollScale
		/// </summary>
		public float ZoomScale
		{
			get
			{
				return (mNodeToScroll != null ? mNodeToScroll.Scale : 0);
			}
		}

		public bool AllowDragging
		{
			get
			{
				return mAllowDragging;
			}
			set
			{
				mAllowDragging = value;
			}
		}

		public Action ScrollCompleteAction { get; set; }

		/// <summary>
		/// Removing the action before adding it keeps at most one copy on the delegate.
		/// StopAnimating calls the delegate once and then clears it, so each action fires only
		/// once.
		/// </summary>
		public void AddScrollCompleteAction(Action action)
		{
			ScrollCompleteAction -= action;
			ScrollCompleteAction += action;
		}

		#region Animation Vars
		protected Vector2 mAnimationStartPosition = Vector2.zero;
		protected Vector2 mAnimationEndPosition = Vector2.zero;
		protected Vector2 mAnimationVelocity = Vector2.zero;
		protected float mAnimationDuration = 0;
		protected bool mIsAnimating = false;

		/// <summary>
		/// Pixels per second used to derive the duration of an animation; a negative value gives a
		/// fixed one-second duration.
		/// </summary>
		public float DefaultAnimationSpeed { get; set; }

		public bool IsAnimating { get { return mIsAnimating; } }

		public bool IsDragging { get { return mDragging; } }
		#endregion

		/// <summary>
		/// When true, each position change and each end of animation re-applies root motion from
		/// the content node to its descendants.
		/// </summary>
		public bool ItemsUseScrollNodeAsRootMotionParent = false;


		/// <summary>
		/// The collider is parented here and sized to fill the node, so it catches every touch on
		/// the area. Cancel goes to the same handler as release, so a cancelled touch also ends a
		/// drag and can start a glide.
		/// </summary>
		public FScrollNode(string name) : base(name)
		{
			mNodeToScroll = null;

			DragThreshold = cDefaultDragThreshold;

			mCollider = new FUICollider( Name + "Collider", true );
			mCollider.SetParent(this);
			mCollider.ExpandToFill(this);

			mCollider.AddSignalPress(HandleTapStart);
			mCollider.AddSignalMove(HandleTapMove);
			mCollider.AddSignalRelease(HandleTapEnd);
			mCollider.AddSignalCancel(HandleTapEnd);
			mCollider.AddSignalAdditionalTouch(HandleAdditionalTouch);

			DefaultAnimationSpeed = 3500.0f;
		}
		
		/// <summary>
		/// The given node becomes the only scrolled content and is added as a child, so it moves
		/// with this node.
		/// </summary>
		public FScrollNode(string name, FNode nodeToScroll) : this(name)
		{
			mNodeToScroll = nodeToScroll;
			
			AddChild(mNodeToScroll);
		}

		/// <summary>
		/// Runs only when constraints exist and extents were computed; the node then takes the
		/// rect's center as its position and the rect's size as its width and height.
		/// </summary>
		public override void SelfResizeExtents()
		{
			if( HasConstraints() && CalculateExtents() )
			{
				Rect res = GetExtentsForSelfResizeOverload();
				Position = res.center;
				Width = res.width;
				Height = res.height;
			}
		}
		
		/// <summary>
		/// Stops glide, drag and animation first; otherwise the next update would move the content
		/// away from zero again.
		/// </summary>
		public void InitScrollPosition()
		{
			StopMovement();
			mNodeToScroll.Position = Vector2.zero;
		}

		/// <summary>
		/// Last position that was requested; a new value marks the frame as not idle, which resets
		/// the preload counter in HandleUpdate.
		/// </summary>
		private Vector2 mLastPos = Vector3.zero;
		public Vector2 LastPos
		{
			get
			{
				return mLastPos;
			}
		}
		
		/// <summary>
		/// Single path for every position change. With bound true the position is clamped and the
		/// out-of-bounds flag cleared. With bound false the position is kept as given and the flag
		/// records whether it lies past a limit, which HandleUpdate then springs back.
		/// </summary>
		protected void SetScrollPositionInternal(Vector2 scrollPos, bool bound)
		{
			if(mLastPos != scrollPos)
			{
				mLastPos = scrollPos;
				mIsIdle = false;
			}

			// The limits are read before the clamp. They depend on the current content scale, so a
			// zoom changes them.
			float leftBounds = GetMinScrollX();
			float rightBounds = GetMaxScrollX();
			float bottomBounds = GetMinScrollY();
			float topBounds = GetMaxScrollY();
			
			if(bound == true)
			{
				if(scrollPos.x < leftBounds)
				{
					scrollPos.x = leftBounds;
				}
				else if(scrollPos.x > rightBounds)
				{
					scrollPos.x = rightBounds;
				}
				
				if(scrollPos.y < bottomBounds)
				{
					scrollPos.y = bottomBounds;
				}
				else if(scrollPos.y > topBounds)
				{
					scrollPos.y = topBounds;
				}
				
				mOutOfBounds = false;
			}
			else
			{
				if(scrollPos.x < leftBounds || scrollPos.x > rightBounds || scrollPos.y < bottomBounds || scrollPos.y > topBounds)
				{
					mOutOfBounds = true;
				}
				else
				{
					mOutOfBounds = false;
				}
			}

			// Root motion is re-applied before the move so that the dirty marking below reaches
			// the whole content tree.
			if (ItemsUseScrollNodeAsRootMotionParent)
			{
				mNodeToScroll.SetRootMotionRecursive(mNodeToScroll);
			}

            mNodeToScroll.SetMatrixDirty();

			mNodeToScroll.Position = scrollPos;

			// Content using root motion marks its subtree dirty that way; otherwise node and
			// matrices are marked dirty recursively, so children redraw at the new offset.
			if(mNodeToScroll.UseRootMotion)
			{
				mNodeToScroll.SetRootMotionDirtyRecursive();
			}
			else 
			{
				mNodeToScroll.MarkDirty();
				mNodeToScroll.SetMatrixDirtyRecursive();
			}

			if(ScrolledEvent != null)
			{
				ScrolledEvent();
			}

			mIsIdle = false;

		}
		
		protected void SetScrollPositionInternal(float x, float y)
		{
			SetScrollPositionInternal(new Vector2(x,y), false);
		}
		
		public void SetScrollPosition(Vector2 scrollPos)
		{
			SetScrollPositionInternal(scrollPos, false);
		}
		
		public void SetScrollPosition(float x, float y)
		{
			SetScrollPositionInternal(new Vector2(x,y), false);
		}
		
		/// <summary>
		/// Left scroll limit. Content wider than the area gives half the negative overflow: area
		/// 300 and content 500 give -100, with max +100. Content that fits gives zero unless a
		/// fits-flag is set; then it is half the gap, so 200 in 300 gives -50 and max +50.
		/// </summary>
		public float GetMinScrollX()
		{
			float minScroll = 0;

			if(CanScrollX && mNodeToScroll != null)
			{
				float containedNodeScale = mNodeToScroll.Width * mNodeToScroll.Scale;
				if(containedNodeScale > Width)
				{
					minScroll = 0.5f * (Width - containedNodeScale);
				}
				else if( CanScrollWhenWidthFits || CanScrollAgainstTensionWhenWidthFits )
				{
					//if we allow scroll when the width fits, it can scroll from one side to another - but seperate it 
					minScroll = 0.5f * (containedNodeScale - Width);
				}
			}		
			
			return minScroll;
		}
		
		/// <summary>
		/// Mirror of GetMinScrollX, so for any size the two limits are negatives of each other.
		/// </summary>
		public float GetMaxScrollX()
		{
			float maxScroll = 0;

			if(CanScrollX && mNodeToScroll != null)
			{
				float containedNodeScale = mNodeToScroll.Width * mNodeToScroll.Scale;
				if(containedNodeScale > Width)
				{
					maxScroll = 0.5f * (containedNodeScale - Width);
				}
				else if( CanScrollWhenWidthFits || CanScrollAgainstTensionWhenWidthFits )
				{
					maxScroll = 0.5f * (Width - containedNodeScale);
				}
			}
			
			return maxScroll;
		}
		
		/// <summary>
		/// Same rule as GetMinScrollX, using height, the height fits-flags and CanScrollY.
		/// </summary>
		public float GetMinScrollY()
		{
			float minScroll = 0;
			if(CanScrollY && mNodeToScroll != null)
			{
				float containedNodeScale = mNodeToScroll.Height * mNodeToScroll.Scale;
				if(containedNodeScale > Height)
				{
					minScroll = 0.5f * (Height - containedNodeScale);
				}
				else if( CanScrollWhenHeightFits || CanScrollAgainstTensionWhenHeightFits )
				{
					minScroll = 0.5f * (containedNodeScale - Height);
				}
			}
			
			return minScroll;
		}
		
		public float GetMaxScrollY()
		{
			float maxScroll = 0;
			if(CanScrollY && mNodeToScroll != null)
			{
				float containedNodeScale = mNodeToScroll.Height * mNodeToScroll.Scale;
				if(containedNodeScale > Height)
				{
					maxScroll = 0.5f * (containedNodeScale - Height);
				}
				else if( CanScrollWhenHeightFits || CanScrollAgainstTensionWhenHeightFits )
				{
					maxScroll = 0.5f * (Height - containedNodeScale);
				}
			}
			return maxScroll;
		}

		/// <summary>
		/// True within one pixel of the minimum Y limit, which ScrollToTop also targets.
		/// </summary>
		public bool IsAtTop()
		{
			return this.ScrollPosition.y - 1 < GetMinScrollY();
		}

		public bool IsAtBottom()
		{
			return this.ScrollPosition.y + 1 > GetMaxScrollY();
		}

		/// <summary>
		/// The left edge corresponds to the maximum X limit: a larger content X moves the content
		/// right and shows its left side.
		/// </summary>
		public bool IsAtLeft()
		{
			return this.ScrollPosition.x + 1 > GetMaxScrollX();
		}

		public bool IsAtRight()
		{
			return this.ScrollPosition.x - 1 < GetMinScrollX();
		}

		/// <summary>
		/// Constraints are resized before the limits are read, so the limits match the current
		/// layout. Movement is stopped both before and after the jump, so no leftover glide or
		/// spring-back moves the content afterwards.
		/// </summary>
		public void ScrollToLeft()
		{
			StopMovement();

			mNodeToScroll.ResizeConstraintsInGraph();
			SetScrollPositionInternal(GetMaxScrollX(), GetMinScrollY());			

			StopMovement();
		}

		public void ScrollToRight()
		{
			StopMovement();

			mNodeToScroll.ResizeConstraintsInGraph();
			SetScrollPositionInternal(GetMinScrollX(), GetMinScrollY());

			StopMovement();
		}

		public void ScrollToTop()
		{
			StopMovement();
			
			mNodeToScroll.ResizeConstraintsInGraph();
			SetScrollPositionInternal(GetMinScrollX(), GetMinScrollY());
			
			StopMovement();
		}

		public void ScrollToBottom()
		{
			StopMovement();

			mNodeToScroll.ResizeConstraintsInGraph();
			SetScrollPositionInternal(GetMinScrollX(), GetMaxScrollY());

			StopMovement();
		}

		/// <summary>
		/// Moves toward the minimum Y limit and never past it. X is reset to GetMinScrollX whether
		/// or not it animates.
		/// </summary>
		public void ScrollUp(float amount, bool animate = false)
		{
			if( mNodeToScroll == null ) return;

			float newUp = Mathf.Max(mNodeToScroll.Position.y - amount, GetMinScrollY());

			if( animate )
				AnimateToScrollPosition(new Vector2(GetMinScrollX(), newUp));
			else
				SetScrollPositionInternal(GetMinScrollX(), newUp);
		}

		/// <summary>
		/// Moves toward the maximum Y limit, clamped there, and resets X to GetMinScrollX.
		/// </summary>
		public void ScrollDown(float amount, bool animate = false)
		{
			if( mNodeToScroll == null ) return;
			
			float newDown = Mathf.Min(mNodeToScroll.Position.y + amount, GetMaxScrollY());
			
			if( animate )
				AnimateToScrollPosition(new Vector2(GetMinScrollX(), newDown));
			else
				SetScrollPositionInternal(GetMinScrollX(), newDown);
		}

		/// <summary>
		/// A positive amount raises X toward the maximum limit, which shows more of the left side;
		/// Y is reset to GetMinScrollY.
		/// </summary>
		public void ScrollLeft(float amount, bool animate)
		{
			if( mNodeToScroll == null ) return;
			
			float newLeft = Mathf.Min(mNodeToScroll.Position.x + amount, GetMaxScrollX());
			
			if( animate )
				AnimateToScrollPosition(new Vector2(newLeft, GetMinScrollY()));
			else
				SetScrollPositionInternal(newLeft, GetMinScrollY());
		}

		/// <summary>
		/// A positive amount lowers X toward the minimum limit; Y is reset to GetMinScrollY.
		/// </summary>
		public void ScrollRight(float amount, bool animate)
		{
			if( mNodeToScroll == null ) return;
			
			float newRight = Mathf.Max(mNodeToScroll.Position.x - amount, GetMinScrollX());
			
			if( animate )
				AnimateToScrollPosition(new Vector2(newRight, GetMinScrollY()));
			else
				SetScrollPositionInternal(newRight, GetMinScrollY());
		}

		/// <summary>
		/// Steps by one full area height, clamped at the minimum Y limit, with X reset to
		/// GetMinScrollX.
		/// </summary>
		public void PageUp(bool animate)
		{
			if( mNodeToScroll == null ) return;
			
			float newUp = Math.Max(mNodeToScroll.Position.y - Height, GetMinScrollY());
			
			if( animate )
				AnimateToScrollPosition(new Vector2(GetMinScrollX(), newUp));
			else
				SetScrollPositionInternal(GetMinScrollX(), newUp);
		}

		public void PageDown(bool animate)
		{
			if( mNodeToScroll == null ) return;
			
			float newDown = Math.Min(mNodeToScroll.Position.y + Height, GetMaxScrollY());
			
			if( animate )
				AnimateToScrollPosition(new Vector2(GetMinScrollX(), newDown));
			else
				SetScrollPositionInternal(GetMinScrollX(), newDown);
		}

		public void PageLeft(bool animate)
		{
			if( mNodeToScroll == null ) return;
			
			float newLeft = Math.Min(mNodeToScroll.Position.x + Width, GetMaxScrollX());
			
			if( animate )
				AnimateToScrollPosition(new Vector2(newLeft, GetMinScrollY()));
			else
				SetScrollPositionInternal(newLeft, GetMinScrollY());
		}

		public void PageRight(bool animate)
		{
			if( mNodeToScroll == null ) return;
			
			float newRight = Math.Max(mNodeToScroll.Position.x - Width, GetMinScrollX());
			
			if( animate )
				AnimateToScrollPosition(new Vector2(newRight, GetMinScrollY()));
			else
				SetScrollPositionInternal(newRight, GetMinScrollY());
		}

		/// <summary>
		/// Maps p from 0 to 1 onto X from the maximum limit to the minimum limit. The mapping
		/// relies on the limits being symmetric around zero, as the getters make them.
		/// </summary>
		public void ScrollToPercentageX(float p)
		{
			if( mNodeToScroll == null )
			{
				return;
			}

			float min = GetMinScrollX();
			float max = GetMaxScrollX();
			float diff = max - min;

			// With limits -100 and 100 the difference is 200, and p = 0.25 gives 50 - 100 = -50,
			// which is negated to 50. Values of p outside 0 to 1 are clamped below.
			float xPos = (diff*p) - (diff * 0.5f);
			xPos = -xPos;

			if(xPos < min)
			{
				xPos = min;
			}
			else if(xPos > max)
			{
				xPos = max;
			}

			SetScrollPositionInternal(xPos, mNodeToScroll.Position.y);
		}

		/// <summary>
		/// Unlike X, Y is not negated, so p = 0 gives the minimum (top) limit and p = 1 gives the
		/// maximum.
		/// </summary>
		public void ScrollToPercentageY(float p)
		{
			if( mNodeToScroll == null )
			{
				return;
			}

			float min = GetMinScrollY();
			float max = GetMaxScrollY();
			float diff = max - min;

			float yPos = (diff*p) - (diff * 0.5f);
			if(yPos < min)
			{
				yPos = min;
			}
			else if(yPos > max)
			{
				yPos = max;
			}

			SetScrollPositionInternal(mNodeToScroll.Position.x, yPos);
		}
		
		/// <summary>
		/// Tries to fit the box in the scroll box.
		/// 
		/// Will go to the bottom left if the box is bigger than the scroll box.
		/// </summary>
		/// <param name='animate'>
		/// Whether it should be animated.
		/// </param>
		public void ScrollToBox(Vector2 leftBottom, Vector2 rightTop, bool animate)
		{
			// The visible window is taken as the content position plus or minus half the area
			// size. Each axis moves only when one edge of the box lies outside that window, and
			// the left or bottom edge wins when both do. X is negated before and after the test.
			if( mNodeToScroll == null ) return;
			
			Vector2 halfsize = new Vector2(this.Width * 0.5f, this.Height * 0.5f);
			Vector2 maxScroll = mNodeToScroll.Position + halfsize;
			Vector2 minScroll = mNodeToScroll.Position - halfsize;
			
			Vector2 newPos = new Vector2(-mNodeToScroll.Position.x, mNodeToScroll.Position.y);
			
			if( CanScrollX )
			{
				if( leftBottom.x < minScroll.x )
				{
					newPos.x = leftBottom.x + halfsize.x;
				}
				else if( rightTop.x > maxScroll.x )
				{
					newPos.x = rightTop.x - halfsize.x;
				}
			}
			
			if( CanScrollY )
			{
				if( leftBottom.y < minScroll.y )
				{
					newPos.y = leftBottom.y + halfsize.y;
				}
				else if( rightTop.y > maxScroll.y )
				{
					newPos.y = rightTop.y - halfsize.y;
				}
			}

			newPos.x = -newPos.x;
			if(animate) AnimateToScrollPosition( newPos );
			else SetScrollPositionInternal( newPos, false );
		}
		
		/// <summary>
		/// To bring content point pos to the center, the content moves by the negated, scaled
		/// point: scale 2 and pos (10, -5) give (-20, 10). The result is clamped to the limits
		/// unless out-of-bounds results are allowed.
		/// </summary>
		public Vector2 GetScrollPositionForCentering(Vector2 pos, bool allowOutOfBounds)
		{
			Vector2 ret = Vector2.zero;
			
			if(mNodeToScroll != null)
			{
				ret = -(mNodeToScroll.Scale) * pos;
				
				if(allowOutOfBounds == false)
				{
					ret = ClampScrollPos(ret);
				}
			}
			
			return ret;
		}

		/// <summary>
		/// Pressing during a fast glide (over 30 px/s) catches the content: it becomes a drag at
		/// once, and children are not offered the touch. Any glide is stopped either way.
		/// </summary>
		protected virtual void HandleTapStart(FUICollider collider, FTouch touch)
		{
			if( mNodeToScroll == null )
			{
				return;
			}

			if (mAllowDragging) 
			{
				StopAnimating ();
				mTouchStarted = true;
				mDragStartScrollPos = mNodeToScroll.Position;
				mLastDragUpdatePos = touch.Position;
				mLastDragUpdateTime = Time.realtimeSinceStartup;
				mVelocityEntries.Clear ();
				if (mGliding) {
					if (mVelocity.sqrMagnitude > 30 * 30) {
						mDragging = true;
					}
					mVelocity = Vector2.zero;
					mGliding = false;
				}
			}
			// When no drag is under way, the press is offered to children below this node,
			// skipping the collider. The child that takes it is kept for a later cancel or
			// release, without becoming the input manager's single touchable yet.
			if( !mDragging )
			{
				{
                    RecurseProcessTouch( touch,Futile.Root,ref mTouchStartChildNode,mCollider,this, false);
                }
			}
		}


		/// <summary>
		/// Recursively passes a touch to the nodes below n, children first.
		/// </summary>
		/// <param name="t">T. touch to be popagated</param>
		/// <param name="n">N. the parent node</param>
		/// <param name="inProgressTouchable">In progress touchable.</param>
		
		private void RecurseProcessTouch( FTouch t, FNode n, ref FSingleTouchableInterface inProgressTouchable, FSingleTouchableInterface ignoreMe = null, FNode requiredAncestor = null, bool setSingleTouchable = true)
		{
			// Offers the touch depth-first, visiting children from the last index to the first and
			// each subtree before its parent, and stops as soon as the touch is consumed.
			if( n == null )
			{
				return;
			}
			
			if( t == null )
			{
				return;
			}
			
			if( t.Consumed )
			{
				return;
			}
			
			//handle touchable children first - they might need first dibs
			for( int i = n.GetChildCount()-1 ; i >= 0 ; i-- )
			{
				// Checking for consumption after each child keeps a touch taken deep in the tree
				// from also reaching siblings or ancestors.
				RecurseProcessTouch( t, n.GetChildAt( i ), ref inProgressTouchable, ignoreMe, requiredAncestor, setSingleTouchable );
				
				if( t.Consumed )
				{
					return;
				}
			}
			
			// A node that does not implement the touchable interface is still passed on, as a null
			// touchable.
			FSingleTouchableInterface sti = n as FSingleTouchableInterface;
			if( n != null )
			{
				FInputManager.Instance.ProcessSingleTouch( t, sti, ref inProgressTouchable, ignoreMe, requiredAncestor, setSingleTouchable );
			}
		}
		

		/// <summary>
		/// Computes the new position when moved by a certain delta. 
		/// 
		/// This handles the tension effect where moving out of bounds will tension back in bounds.
		/// </summary>
		/// <returns>
		/// The new position.
		/// </returns>
		/// <param name='delta'>
		/// Delta of position.
		/// </param>
		protected Vector2 ComputeTensionedNewPos(Vector2 delta)
		{
			// Only the part of the step that pushes further past a limit is damped; a step back
			// toward the range passes unchanged.
			if( mNodeToScroll == null )
			{
				return Vector2.zero;
			}

			Vector2 newPos = mNodeToScroll.Position + delta;

			//tension
			float xOut = 0;
			float yOut = 0;

			float minX = GetMinScrollX();
			float maxX = GetMaxScrollX();
			if(newPos.x < minX && delta.x < 0)
			{
				// Overshoot as a fraction of the area width: with width 300 and a 30 px overshoot,
				// xOut is 0.1, exp(-0.8) is about 0.45, and the step shrinks to 45%.
				xOut = (minX - newPos.x) / Width;
			}
			else if(newPos.x > maxX && delta.x > 0)
			{
				xOut = (newPos.x - maxX) / Width;
			}

			float minY = GetMinScrollY();
			float maxY = GetMaxScrollY();
			if(newPos.y < minY && delta.y < 0)
			{
				yOut = (minY - newPos.y) / Height;
			}
			else if(newPos.y > maxY && delta.y > 0)
			{
				yOut = (newPos.y - maxY) / Height;
			}

			// The damped step is added to the old position, not to the overshooting one, so the
			// content slows smoothly as it moves further past the limit.
			delta.x *= Mathf.Exp(-xOut * cTensionExponent);
			delta.y *= Mathf.Exp(-yOut * cTensionExponent);
			
			newPos = mNodeToScroll.Position + delta;
			return newPos;

		}

		/// <summary>
		/// Pans by finger movement since the last update. The first move past DragThreshold cancels
		/// the child's touch, and the collider takes the touch over.
		/// </summary>
		protected virtual void HandleTapMove(FUICollider collider, FTouch touch)
		{
			if( mNodeToScroll == null )
			{
				return;
			}
			
			// During an animation, moves are ignored completely, including the threshold check.
			if( !mAllowDragging || mIsAnimating )
			{
				return;
			}

			Vector2 delta = touch.Position - mLastDragUpdatePos;

			if(CanScrollX == false)
			{
				delta.x = 0;
			}
			else if(CanScrollWhenWidthFits == false && CanScrollAgainstTensionWhenWidthFits == false)
			{	
				// An axis whose content fits, within cMatchedSizeEpsilon, is frozen unless a
				// fits-flag allows movement on it.
				if( (mNodeToScroll.Width * mNodeToScroll.Scale - Width) < cMatchedSizeEpsilon )
				{
					delta.x = 0;
				}
			}

			if(CanScrollY == false)
			{
				delta.y = 0;
			}
			else if(CanScrollWhenHeightFits == false && CanScrollAgainstTensionWhenHeightFits == false)
			{
				if( (mNodeToScroll.Height * mNodeToScroll.Scale - Height) < cMatchedSizeEpsilon )
				{
					delta.y = 0;
				}
			}
            // Below the threshold the drag update position is not advanced, so small moves add up
            // until their total from the press crosses the threshold.
            if (!mDragging)
            {
                if (delta.magnitude < DragThreshold)
                {
                    return;
                }
            }

			if(!mDragging )
			{
				// The same touch is sent back through the tree with its phase set to Canceled. The
				// press child is made the single touchable for the call, so it can drop its
				// pressed state before the collider takes over.
				FTouch cancelTouch = touch;
				cancelTouch.Phase = TouchPhase.Canceled;
				
				FInputManager.Instance.TheSingleTouchable = mTouchStartChildNode;
				
				FSingleTouchableInterface ignoredTouchable = null;
				RecurseProcessTouch(cancelTouch,Futile.Root,ref ignoredTouchable,mCollider,this,true);
				
				// From here on the collider is the single touchable, so later moves and the
				// release come to this node.
				FInputManager.Instance.TheSingleTouchable = mCollider;
				
				mDragging = true;
			}

			float now = Time.realtimeSinceStartup;
			
			//special
			if(mSecondTouch == true)
			{
				//process zoom
				ProcessZoom(touch.Position, true);
				
				// While pinching, the first finger's movement is used for zoom and not for
				// panning. The update position and time still advance, so the step is not applied
				// again when the pinch ends.
				mLastDragUpdatePos = touch.Position;
				mFirstTouchLocalPos = mNodeToScroll.LocalToLocal(this, mLastDragUpdatePos);
				mLastDragUpdateTime = now;
				return;
			}
			
			// The new position is kept even when it lies past a limit; the tension keeps the
			// overshoot small, and HandleUpdate pulls it back after release.
			Vector2 newPos = ComputeTensionedNewPos(delta);
			
			//always set since all out of bounds scenarios are taken care of abover or in update
			SetScrollPositionInternal(newPos, false);
			
			// Samples are in pixels per second: 12 px in 0.016 s gives 750 px/s. Moves with no
			// measurable time gap are skipped, so the division never uses zero.
			float timeDelta = now - mLastDragUpdateTime;
			if(timeDelta > FMath.Epsilon)
			{
				FVelocityEntry velEntry = new FVelocityEntry();
				velEntry.Time = now;
				velEntry.Velocity = delta / timeDelta;
				mVelocityEntries.Add(velEntry);
			}
			RemoveOldVelocityEntries();
			
			mLastDragUpdateTime = now;
			mLastDragUpdatePos = touch.Position;

		}

		/// <summary>
		/// Ends a touch. A press that was never dragged is passed on to the child as a tap release.
		/// A drag becomes a glide, whose velocity is the weighted average of the recent samples.
		/// After a pinch there is no glide.
		/// </summary>
		protected virtual void HandleTapEnd(FUICollider collider, FTouch touch)
		{
			mSecondTouch = false;

			// A release without an accepted press returns early when dragging is allowed, leaving
			// the drag state as it was.
			if( !mTouchStarted )
			{
				if(mAllowDragging)
				{
					mWasZooming = false;
					return;
				}
			}
			// The press child is made the single touchable again, so the release reaches the child
			// that saw the press.
			if( !mDragging )
			{
				FInputManager.Instance.TheSingleTouchable = mTouchStartChildNode;

				FSingleTouchableInterface ignoredTouchable = null;
				RecurseProcessTouch( touch,Futile.Root,ref ignoredTouchable,mCollider,this, true );
			}
			else
			{
				mVelocity = Vector2.zero;
				
				// After a pinch, the samples mix pan and zoom movement, so they are discarded and
				// the content stays in place.
				if(mWasZooming) 
				{
					mVelocityEntries.Clear();
					mGliding = false;
				}
				else 
				{
					//process last remaining bits of movement
					this.HandleTapMove(collider, touch);
					
					// The final move is applied first, so the release position also adds a
					// velocity sample.
					mGliding = true;
					if(mVelocityEntries.Count > 0)
					{
						float now = Time.realtimeSinceStartup;
						
						float totalWeight = 0;
						for(int i = 0; i < mVelocityEntries.Count; i++)
						{
							// Weight falls with age: (1 - age/0.25) squared, raised to at least
							// 0.1 by Lerp. A new sample weighs 1; one 0.125 s old weighs 0.1 + 0.9
							// * 0.25 = 0.325.
							float weightLinear = 1.0f - ((now - mVelocityEntries[i].Time) / cGlideSetWindow);
							float weight = weightLinear * weightLinear;
							
							float minWeight = 0.1f;
							weight = Mathf.Lerp(minWeight, 1, weight);
							totalWeight += weight;
							
							mVelocity += weight * mVelocityEntries[i].Velocity;
						}
						// Dividing by the summed weights turns the weighted sum into an average;
						// total weight is positive whenever any sample exists.
						mVelocity /= totalWeight;
					}
				}
			}
			
			mDragging = false;
			mTouchStarted = false;
			mWasZooming = false;
			
			mVelocityEntries.Clear();  
		}

		/// <summary>
		/// Per-frame updates are subscribed only while on stage and unsubscribed on removal, so
		/// glide, spring-back and animation pause while the node is off stage.
		/// </summary>
		public override void HandleAddedToStage ()
		{
			base.HandleAddedToStage ();
			
			Futile.Instance.AddSignalUpdate(HandleUpdate);
		}

		public override void HandleRemovedFromStage ()
		{
			base.HandleRemovedFromStage ();
			
			Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		}
	
		/// <summary>
		/// Set true at the start of each frame and cleared by any scroll movement; after more than
		/// ten idle frames in a row, DoOnePreload runs each frame.
		/// </summary>
		bool mIsIdle;
		int mIdleCount = 0;
	
		protected override void HandleUpdate ()
		{
			// Set before the base update, so any scroll movement in that update also counts
			// against idleness.
			mIsIdle = true;
			base.HandleUpdate ();
			
			float now = Time.realtimeSinceStartup;
			float deltaTime = now - mLastUpdateTime;
			mLastUpdateTime = now;
			// Real time is capped at 0.1 s per frame, so a stall does not make the glide or
			// spring-back jump.
			if(deltaTime > 0.1f)
			{
				deltaTime = 0.1f;
			}
			
			// While a finger drags, the finger alone positions the content; this update adds no
			// motion.
			if(mDragging)
			{
				return;
			}
			
			if(mNodeToScroll == null)
			{
				return;
			}
			
			if(mIsAnimating)
			{
				UpdateAnimation(deltaTime);
			}
			
			// Spring-back. Each axis moves a fraction of its gap to the nearest limit. The
			// fraction 1 - exp(...) is below 1, so the cMinRestoreFactor floor of 6 applies, and
			// each frame moves 6 * deltaTime of the gap, about 10% at 60 fps: a 40 px gap closes
			// by 4 px.
			if(mOutOfBounds == true && mIsAnimating == false)
			{
				float xWeight = 0;
				float yWeight = 0;
				
				Vector2 pos = mNodeToScroll.Position;
				Vector2 dest = Vector2.zero;
				
				float minX = GetMinScrollX();
				float maxX = GetMaxScrollX();
				if(pos.x < minX)
				{
					dest.x = minX - pos.x;	
				}
				else if(pos.x > maxX)
				{
					dest.x = maxX - pos.x;
				}
				
				float minY = GetMinScrollY();
				float maxY = GetMaxScrollY();
				if(pos.y < minY)
				{
					dest.y = minY - pos.y;
				}
				else if(pos.y > maxY)
				{
					dest.y = maxY - pos.y;
				}
				
				xWeight = Mathf.Abs(dest.x) / Width;
				yWeight = Mathf.Abs(dest.y) / Height;
				
				xWeight = 1 - (Mathf.Exp(-xWeight * cRestoreExponent));
				yWeight = 1 - (Mathf.Exp(-yWeight * cRestoreExponent));
									
				if(xWeight < cMinRestoreFactor)
				{
					xWeight = cMinRestoreFactor;
				}
				
				if(yWeight < cMinRestoreFactor)
				{
					yWeight = cMinRestoreFactor;
				}
				
				dest.x *= deltaTime * xWeight;
				dest.y *= deltaTime * yWeight;
				
				// While gliding, the pull toward the limit is converted to a velocity and
				// subtracted from any velocity pointing outward, and an axis that would reverse is
				// stopped at zero, so the fling ends at the limit instead of bouncing.
				if(mGliding == true)
				{
					Vector2 gravity = (1 / deltaTime) * dest;
					if(mVelocity.x < 0 && gravity.x > 0)
					{
						mVelocity.x += gravity.x;
						if(mVelocity.x > 0)
						{
							mVelocity.x = 0;
						}
					}
					else if(mVelocity.x > 0 && gravity.x < 0)
					{
						mVelocity.x += gravity.x;
						if(mVelocity.x < 0)
						{
							mVelocity.x = 0;
						}
					}

					else if(mVelocity.y < 0 && gravity.y > 0)
					{
						mVelocity.y += gravity.y;
						if(mVelocity.y > 0)
						{
							mVelocity.y = 0;
						}
					}
					else if(mVelocity.y > 0 && gravity.y < 0)
					{
						mVelocity.y += gravity.y;
						if(mVelocity.y < 0)
						{
							mVelocity.y = 0;
						}
					}
				}
				
				SetScrollPositionInternal(mNodeToScroll.Position + dest, false);
			}
			
			// Zoom spring-back works like the position one: the factor is floored at 12, so each
			// frame closes 12 * deltaTime of the gap to the nearest zoom limit, about 20% at 60
			// fps.
			if(mZoomOutOfBounds == true && mIsAnimating == false)
			{
				float scaleFactor = 0;
				float currentScale = mNodeToScroll.Scale;
				
				float scaleDest = 0;
				
				if(currentScale < MinZoomScale)
				{
					scaleDest = MinZoomScale - currentScale;
				}
				else if(currentScale > MaxZoomScale)
				{
					scaleDest = MaxZoomScale - currentScale;
				}
				
				scaleFactor = Mathf.Abs(scaleDest)/2;
				scaleFactor = 1 - (Mathf.Exp(-scaleFactor * cZoomRestoreExponent));
				
				if(scaleFactor < cMinZoomRestoreFactor)
				{
					scaleFactor = cMinZoomRestoreFactor;
				}
				
				scaleDest *= deltaTime * scaleFactor;
				SetZoomScale(mNodeToScroll.Scale + scaleDest);
				
			}
			
			// The position advances with the velocity from before this frame's drag is applied.
			// Each axis stops at zero if drag would reverse it, and is capped at cMaxGlideSpeed.
			if(mGliding == true && mIsAnimating == false)
			{
				Vector2 pos = mNodeToScroll.Position;
				pos += deltaTime * mVelocity;
				
				Vector2 drag = deltaTime * cGlideDrag * mVelocity;
				mVelocity -= drag;
				if(drag.x > 0 && mVelocity.x < 0)
				{
					mVelocity.x = 0;
				}
				if(drag.x < 0 && mVelocity.x > 0)
				{
					mVelocity.x = 0;
				}
				if(drag.y > 0 && mVelocity.y < 0)
				{
					mVelocity.y = 0;
				}
				if(drag.y < 0 && mVelocity.y > 0)
				{
					mVelocity.y = 0;
				}
				
				if(mVelocity.x > cMaxGlideSpeed)
				{
					mVelocity.x = cMaxGlideSpeed;
				}
				if(mVelocity.x < -cMaxGlideSpeed)
				{
					mVelocity.x = -cMaxGlideSpeed;
				}
				if(mVelocity.y > cMaxGlideSpeed)
				{
					mVelocity.y = cMaxGlideSpeed;
				}
				if(mVelocity.y < -cMaxGlideSpeed)
				{
					mVelocity.y = -cMaxGlideSpeed;
				}
				
				SetScrollPositionInternal(pos, false);
				
				// Gliding stops below 0.1 px/s; the exponential drag alone would only approach
				// zero.
				if(mVelocity.magnitude < 0.1f)
				{
					mGliding = false;
				}
			}
			
			// The matrix is updated first, so the two finger positions are converted into content
			// space with the current offset and scale, ready for the next zoom step.
			mNodeToScroll.UpdateMatrix();
			mSecondTouchLocalPos = mNodeToScroll.LocalToLocal(this, mSecondTouchPos);
			mFirstTouchLocalPos = mNodeToScroll.LocalToLocal(this, mLastDragUpdatePos);
			
			// With list deallocation enabled in the config, subclasses are asked every frame to
			// release up to 4 items.
			if ( mCanAutoExpand && FConfigCore.DeallocateListItems )
			{
                DoDeallocation( 4 );
			}

            if( mIsIdle && mCanAutoExpand )
            {
                mIdleCount++;
                if( mIdleCount > 10 )
                {
                    DoOnePreload();
                }
            }
            else
            {
                mIdleCount = 0;
            }
		}

	    private bool mCanAutoExpand = true;
        
		private void CleanupUnityAPIGarbageFromDynamicIcons()
		{
			FUtil.UnloadUnusedAssets();
			FUtil.GCCollect();
		}

        /// <summary>
        /// Hooks for subclasses; the base class does nothing when preloading or deallocating.
        /// </summary>
        protected virtual void DoOnePreload() { }
        protected virtual void DoDeallocation( int count ) { }
		
		/// <summary>
		/// Walks backward, so RemoveAt does not shift entries that are still to be checked.
		/// </summary>
		protected void RemoveOldVelocityEntries()
		{
			float now = Time.realtimeSinceStartup;
			for(int i = mVelocityEntries.Count-1; i >= 0; i--)
			{
				if(now - mVelocityEntries[i].Time > cGlideSetWindow)
				{
					mVelocityEntries.RemoveAt(i);
				}
			}
		}
		
		/// <summary>
		/// Only the finger with id 1 drives zoom. Its press starts the pinch and counts as a drag,
		/// its moves zoom with it as the moving finger, and its release or cancel ends the pinch.
		/// </summary>
		protected void HandleAdditionalTouch(FUICollider collider, FTouch touch)
		{
			if(CanZoom == true)
			{
				if(touch.FingerID == 1 )
				{
					if(touch.Phase == TouchPhase.Began)
					{
						//enable zoom
						mSecondTouch = true;
						mDragging = true;
						
						mSecondTouchPos = touch.Position;
						// The starting spacing is measured to the first finger's last position and
						// raised to cMinZoomDistance, so the first ratio stays finite.
						mLastSecondTouchDistance = Vector2.Distance(mSecondTouchPos, mLastDragUpdatePos);
						if(mLastSecondTouchDistance < cMinZoomDistance)
						{
							mLastSecondTouchDistance = cMinZoomDistance;
						}
						
						// Both finger positions are stored in content space; ProcessZoom later
						// compares them with where the fingers map after scaling.
						mNodeToScroll.UpdateMatrix();
						mFirstTouchLocalPos = mNodeToScroll.LocalToLocal(this, mLastDragUpdatePos);
						mSecondTouchLocalPos = mNodeToScroll.LocalToLocal(this, mSecondTouchPos);
						return;
					}
					if(touch.Phase == TouchPhase.Moved)
					{
						ProcessZoom(touch.Position, false);
						mSecondTouchPos = touch.Position;
						return;
					}
					if(touch.Phase == TouchPhase.Ended || touch.Phase == TouchPhase.Canceled)
					{
						mSecondTouch = false;
					}
				}
			}
		}
		
		/// <summary>
		/// Scales by the ratio of new to old finger spacing and then moves the content, so the
		/// moving finger's content point stays under it. Both stored content-space points and the
		/// spacing are refreshed for the next step.
		/// </summary>
		protected void ProcessZoom(Vector2 pos, bool firstFinger)
		{
			if(mSecondTouch && mCanZoom && mNodeToScroll != null)
			{
				mWasZooming = true;
				
				// ex1 is where the moving finger was, in content space, before this step.
				Vector2 ex1 = firstFinger ? mFirstTouchLocalPos : mSecondTouchLocalPos;
				float newDistance = firstFinger ? 
					Mathf.Max(Vector2.Distance(pos, mSecondTouchPos), cMinZoomDistance)
					: Mathf.Max(Vector2.Distance(pos, mLastDragUpdatePos), cMinZoomDistance);
				
				// Spacing of 40 after 20 at scale 1 gives a new scale of 2.
				if( mLastSecondTouchDistance > 0.1f )
				{
					//zoom
					float newScale = newDistance / mLastSecondTouchDistance * mNodeToScroll.Scale;
					
					float scaleDiff = newScale - mNodeToScroll.Scale;
					
					//tension if needed
					float zoomOut = 0;
					// Past a soft limit the overshoot is halved, and the step is damped by exp(-10
					// * that): with max 2, a step to 2.2 gives exp(-1), about 37% of the step.
					if(newScale < MinZoomScale && scaleDiff < 0)
					{
						zoomOut = (MinZoomScale - newScale)/2;
					}
					else if(newScale > MaxZoomScale && scaleDiff > 0)
					{
						zoomOut = (newScale - MaxZoomScale)/2;
					}
					scaleDiff *= Mathf.Exp(-zoomOut * cZoomTensionExponent);
					
					SetZoomScale(mNodeToScroll.Scale + scaleDiff);
					mNodeToScroll.UpdateMatrix();
				}
				
				//translate
				Vector2 ex2 = mNodeToScroll.LocalToLocal(this, pos);
				// After scaling, the same screen point maps to a different content point; shifting
				// by that difference times the scale returns the content point under the finger.
				Vector2 extentDiff = ex2 - ex1;
				
				Vector2 newPos = ComputeTensionedNewPos(mNodeToScroll.Scale * extentDiff);
				SetScrollPositionInternal(newPos, false);
				
				// The matrix is refreshed after the move, so the stored points are converted with
				// the final offset and scale.
				mNodeToScroll.UpdateMatrix();
				
				//update zoom info
				mFirstTouchLocalPos = firstFinger ? ex2 : mNodeToScroll.LocalToLocal(this, mLastDragUpdatePos);
				mSecondTouchLocalPos = firstFinger ? mNodeToScroll.LocalToLocal(this, mSecondTouchPos) : ex2;
				mLastSecondTouchDistance = newDistance;
			}
		}
		
		/// <summary>
		/// Hard limits, when positive, clamp the scale. Values between the soft and hard limits are
		/// kept but flag zoom out-of-bounds for spring-back. Position out-of-bounds is checked
		/// again, since the limits depend on scale.
		/// </summary>
		public void SetZoomScale(float scale)
		{
			if(mNodeToScroll != null)
			{
				if(mHardMinZoomScale > 0)
				{
					scale = Mathf.Max(mHardMinZoomScale, scale);
				}
				if(mHardMaxZoomScale > 0)
				{
					scale = Mathf.Min(mHardMaxZoomScale, scale);
				}
				
				mNodeToScroll.Scale = scale;
				
				mZoomOutOfBounds = scale < MinZoomScale || scale > MaxZoomScale;
				
				Vector2 pos = mNodeToScroll.Position;
				mOutOfBounds = pos.x < GetMinScrollX() || pos.x > GetMaxScrollX() || pos.y < GetMinScrollY() || pos.y > GetMaxScrollY();
			}
		}
		
		/// <summary>
		/// Clamps each axis into its scroll limits using Mathf.Clamp.
		/// </summary>
		public Vector2 ClampScrollPos(Vector2 scrollPos)
		{
			float minX = GetMinScrollX();
			float maxX = GetMaxScrollX();
			
			scrollPos.x = Mathf.Clamp(scrollPos.x, minX, maxX);
			
			float minY = GetMinScrollY();
			float maxY = GetMaxScrollY();
			
			scrollPos.y = Mathf.Clamp(scrollPos.y, minY, maxY);
			
			return scrollPos;
		}
		
		/// <summary>
		/// Ends every kind of motion: drag, glide, pending spring-back, velocity history and any
		/// animation, which also runs the one-shot completion action.
		/// </summary>
		public void StopMovement()
		{
			mOutOfBounds = false;
			mGliding = false;
			mDragging = false;
			
			mVelocityEntries.Clear();
			mVelocity.Set(0, 0);
			
			StopAnimating();
		}
		
		/// <summary>
		/// Does nothing unless an animation is running, so ScrollCompleteAction is not fired by
		/// repeated stops.
		/// </summary>
		public void StopAnimating()
		{
			if(mIsAnimating == false)
			{
				return;
			}
			
			mIsAnimating = false;
			
			mAnimationStartPosition = Vector2.zero;
			mAnimationEndPosition = Vector2.zero;
			mAnimationVelocity = Vector2.zero;
			mAnimationDuration = 0;
			
			mNodeToScroll.MarkDirtyRecursive();
			
			if( ItemsUseScrollNodeAsRootMotionParent )
			{
				mNodeToScroll.SetRootMotionRecursive(mNodeToScroll);
			}

            mNodeToScroll.SetMatrixDirty();

			// The action is cleared after it is called, so each registered action fires only once.
			if(ScrollCompleteAction != null)
			{
				ScrollCompleteAction();
				ScrollCompleteAction = null;
			}
		}
		
		protected bool AnimateToScrollPosition(Vector2 newPosition)
		{
			return AnimateToScrollPosition(newPosition, -1);
		}
		
		/// <summary>
		/// Starts a linear move at constant velocity. It is refused while dragging or gliding; a
		/// running animation first jumps to its end, clamped to the limits.
		/// </summary>
		protected bool AnimateToScrollPosition(Vector2 newPosition, float duration)
		{
			if(mDragging == true || mGliding == true)
			{
				return false;
			}
			
			if(mIsAnimating == true)
			{
				//stop,
				//finish current animation
				
				SetScrollPositionInternal(mAnimationEndPosition, true);
			}
			
			mIsAnimating = true;
			
			mAnimationStartPosition = ScrollPosition;
			mAnimationEndPosition = newPosition;
			
			mAnimationVelocity = mAnimationEndPosition - mAnimationStartPosition;
			
			// A negative duration is derived from the distance: 700 px at the default 3500 px/s
			// takes 0.2 s.
			if(duration < 0)
			{
				if(DefaultAnimationSpeed < 0)
				{
					duration = 1.0f;
				}
				else
				{
					duration = mAnimationVelocity.magnitude / DefaultAnimationSpeed;
				}
			}
			
			mAnimationVelocity /= duration;
			mAnimationDuration = duration;
			return true;
		}

		/// <summary>
		/// Steps the animation by one frame. When less time remains than the frame, it lands on the
		/// end point. The position is clamped to the limits, and reaching a limit ends the
		/// animation early.
		/// </summary>
		protected void UpdateAnimation(float deltaTime)
		{
			bool stop = false;
			float frameDelta = deltaTime;
			Vector2 newPos = Vector2.zero;
			
			if(mAnimationDuration < deltaTime)
			{
				newPos = mAnimationEndPosition;
				stop = true;
			}
			else
			{
				mAnimationDuration -= deltaTime;
				
				Vector2 frameDisplacement = mAnimationVelocity * frameDelta;
				newPos = ScrollPosition + frameDisplacement;
			}
			
			float minX = GetMinScrollX();
			float maxX = GetMaxScrollX();
			float minY = GetMinScrollY();
			float maxY = GetMaxScrollY();
			
			if(newPos.x < minX)
			{
				newPos.x = minX;
				stop = true;
			}
			else if(newPos.x > maxX)
			{
				newPos.x = maxX;
				stop = true;
			}
			
			if(newPos.y < minY)
			{
				newPos.y = minY;
				stop = true;
			}
			else if(newPos.y > maxY)
			{
				newPos.y = maxY;
				stop = true;
			}
			
			SetScrollPositionInternal(newPos, true);
			
			if(stop || mOutOfBounds)
			{
				StopAnimating();
			}
		}
}
