using System;
using UnityEngine;

/// <summary>
/// Nine-slice sprite. Sixteen slice points (4 columns x 4 rows) form up to nine quads; border quads
/// keep their texture-space size while the centre quad absorbs the scale.
/// </summary>
public class FSlicedSprite : FFacetNode {
	// === CLASS INTERNAL VARIABLES, CONSTRUCTORS ==========================================================================================
	// Dirty tracking.
	protected bool mIsMeshDirty;

	// Geometry
	protected UnityEngine.Rect mLocalRect;
	protected UnityEngine.Rect mTextureRect;

	protected float mBorderLeft;
	protected float mBorderTop;
	protected float mBorderRight;
	protected float mBorderBottom;
	protected float mBorderStretchLeft;
	protected float mBorderStretchTop;
	protected float mBorderStretchRight;
	protected float mBorderStretchBottom;
	protected bool mFlipX;
	protected bool mFlipY;

	// Anchor applied to every sliced sprite created from this point onwards.
	public static float DefaultAnchorX = 0.5f;
	public static float DefaultAnchorY = 0.5f;

	public virtual UnityEngine.Rect TextureRect {
		get {
			return mTextureRect;
		}
	}
	public virtual UnityEngine.Rect LocalRect {
		get {
			return mLocalRect;
		}
	}

	protected UnityEngine.Vector2 mLocalScale = UnityEngine.Vector2.one;
	private UnityEngine.Vector2 mLastLocalScale = UnityEngine.Vector2.zero;
	/// <summary>
	/// Width is stored as a scale factor against the element's source width, e.g. source width 50
	/// and Width = 100 gives a scale of 2. A zero texture width gives an infinite or NaN scale.
	/// </summary>
	public override float Width { get { return mLocalScale.x * mTextureRect.width; } set { float cachedVal = value / mTextureRect.width; if (cachedVal != mLocalScale.x) { mLocalScale.x = cachedVal; MatrixIsDirty = true; } } }
	public override float Height { get { return mLocalScale.y * mTextureRect.height; } set { float cachedVal = value / mTextureRect.height; if (cachedVal != mLocalScale.y) { mLocalScale.y = cachedVal; MatrixIsDirty = true; } } }

	/// <summary>
	/// Concatenated matrix with the sprite's local scale applied.
	/// </summary>
	protected FMatrix mLocalConcatenatedMatrix = new FMatrix();

	protected bool mAreLocalVerticesDirty = true;

	protected float mAnchorX = DefaultAnchorX;
	protected float mAnchorY = DefaultAnchorY;
	public virtual float AnchorX { get { return mAnchorX; } set { if (mAnchorX != value) { mAnchorX = value; mAreLocalVerticesDirty = true; } } }
	public virtual float AnchorY { get { return mAnchorY; } set { if (mAnchorY != value) { mAnchorY = value; mAreLocalVerticesDirty = true; } } }

	/// <summary>
	/// Indexed column-major: index = column * 4 + row, with column 0 at the left edge and row 0 at
	/// the bottom edge. The index lists and the flip loops depend on this layout.
	/// </summary>
	protected UnityEngine.Vector2[] mLocalVertices = new UnityEngine.Vector2[16];
	protected UnityEngine.Vector2[] mUVs = new UnityEngine.Vector2[16];
	/// <summary>
	/// Shared by every instance. Filled and read within one PopulateRenderLayerInternal call, so it
	/// relies on sprites being populated one at a time.
	/// </summary>
	protected static UnityEngine.Vector3[] mTempTransformedVertices = new UnityEngine.Vector3[16];

	// index lists
	private static readonly int[] cIndexListFull = new int[] { 0, 1, 5, 4, 1, 2, 6, 5, 2, 3, 7, 6, 4, 5, 9, 8, 5, 6, 10, 9, 6, 7, 11, 10, 8, 9, 13, 12, 9, 10, 14, 13, 10, 11, 15, 14 };    // shows all sections
	/// <summary>
	/// Same as the full list with the centre quad (5, 6, 10, 9) removed, giving 8 quads.
	/// </summary>
	private static readonly int[] cIndexListBorderOnly = new int[] { 0, 1, 5, 4, 1, 2, 6, 5, 2, 3, 7, 6, 4, 5, 9, 8, 6, 7, 11, 10, 8, 9, 13, 12, 9, 10, 14, 13, 10, 11, 15, 14 };    // shows borders only
	private static readonly int[] cIndexListCenterOnly = new int[] { 5, 6, 10, 9 };    // shows center only

	protected bool mShowInterior = true;
	public bool ShowInterior { get { return mShowInterior; } set { mShowInterior = value; mAreLocalVerticesDirty = true; } }

	protected bool mShowBorder = true;
	public bool ShowBorder { get { return mShowBorder; } set { mShowBorder = value; mAreLocalVerticesDirty = true; } }

	protected bool mSlicedUVs = true;
	public bool SlicedUVs { get { return mSlicedUVs; } set { mSlicedUVs = value; mAreLocalVerticesDirty = true; } }

	public bool SetHack {
		get;set;
	}

	// If an FSlicedSprite is created with no args, no element or border sizes are set until SetSprite is called.
	protected FSlicedSprite() {
		SetHack = false;
	}

	// Single border size for all sides.
	public FSlicedSprite(string elementName, float border = -1.0f)
		: this(elementName, border, border, border, border) {
	}
	public FSlicedSprite(string name, string elementName, float border = -1.0f)
		: base(name) {
		SetSprite(elementName, border, border, border, border);
	}

	// Separate border sizes per side.
	public FSlicedSprite(string elementName, float borderLeft, float borderTop, float borderRight, float borderBottom) {
		SetSprite(elementName, borderLeft, borderTop, borderRight, borderBottom);
	}
	public FSlicedSprite(string name, string elementName, float borderLeft, float borderTop, float borderRight, float borderBottom)
		: base(name) {
		SetSprite(elementName, borderLeft, borderTop, borderRight, borderBottom);
	}

	public void FlipSprite(bool x, bool y) {
		mFlipX = x;
		mFlipY = y;
		mAreLocalVerticesDirty = true;
	}


	// === NODE INFRASTRUCTURE =============================================================================================================
	protected override void UpdateLocalMatrix() {
		// Scale is applied on top of the node's concatenated matrix, so borders are divided by
		// this scale in UpdateLocalVertices to keep their on-screen size.
		mLocalConcatenatedMatrix.PreScale(mLocalScale.x, mLocalScale.y, mConcatenatedMatrix);
	}

	/// <summary>
	/// Element or element sizing has been updated. Local scale naturally enters into the math.
	/// </summary>
	public override void HandleElementChanged() {
		base.HandleElementChanged();

		mAreLocalVerticesDirty = true;
	}

	// === RENDERING =======================================================================================================================

	public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty) {
		if (mElement != null) {
			if ((mElement.Redraw() || DynamicElementUVsExpired())) {
				HandleElementChanged();
			}
		}

		// Alpha must update for tinting.
		if (!shouldForceDirty || !wasMatrixDirty || !UseRootMotion)
			if (shouldForceDirty || wasAlphaDirty) {
				mIsMeshDirty = true;
			}

		if (wasMatrixDirty) // Already some sense of dirty.
		{
			if (UseRootMotion) {
				RootPositionDirty = true;
			}
			else {
				mIsMeshDirty = true;
			}
		}

		// A scale change moves the slicer lines, because borders are divided by the scale, so the
		// vertices are rebuilt even when nothing else is flagged.
		if (mLastLocalScale != mLocalScale)
		{
			UpdateLocalVertices();
		}

		// Check whether the underlying vertices have been updated.
		if (UseRootMotion) {
			if (mAreLocalVerticesDirty) {
				UpdateLocalVertices();
			}
		}
		else if (mAreLocalVerticesDirty | wasMatrixDirty)
		{
			UpdateLocalVertices();
		}

		UnityEngine.Vector3 rootPosition = CalcRootPosition();

		// The render layer no longer tracks this node, so the mesh has to be rebuilt.
		if (UseRootMotion && (mLastRenderLayer != null)) {
			if (mLastRenderLayer.mRenderLayerTracking.Count == 0) {
				mIsMeshDirty = true;
			}
			else if (!mLastRenderLayer.mBoundNodes.Contains(this)) {
				mIsMeshDirty = true;
			}
		}

		// ROOTMOTION CACHE CORRECTNESS.
		// A shared render layer accessed again in the same frame with a different root position has to be rebuilt.
		if (UseRootMotion && (mLastRenderLayer != null)) {
			int frameNumber = Futile.RenderCounter;
			// Only matters when the layer is shared by more than one node. The same layer reached
			// twice in one frame at different root positions cannot hold both, so the mesh is
			// rebuilt.
			if ((mLastRenderLayer.mRenderLayerTracking.Count > 1) && RootPositionDirty && (mLastRenderLayer.LastFrameAccessed == frameNumber)) {
				if (mLastRenderLayer.RootMotionPosition != rootPosition) {
					mIsMeshDirty = true;
				}
			}
			mLastRenderLayer.LastFrameAccessed = frameNumber;
		}

		if (DetectRenderLayerClosed()) {
			mIsMeshDirty = true;
		}

		if (mConcatenatedAlpha != mLastConcatAlpha) {
			mIsMeshDirty = true;
		}

		if ((mRenderLayerTracking != null) && (mRenderLayerTracking.Count == 0)) {
			mRenderLayerDirty = true;
		}

		mLastRootMotionPosition = rootPosition;

		if (mIsMeshDirty || mRenderLayerDirty || (mLastRenderLayer != null && mLastRenderLayer.NeedsRerender())) {
			mRenderLayerDirty = false;

			if (UseRootMotion) {
				RootPositionDirty = true;
			}
			PopulateRenderLayer();

			RootInitialPosSet = true;
			// Resetting to identity makes the translation and scale/rotation comparisons below
			// fail, so position, scale and rotation are pushed again to the fresh layer.
			RootMotionUpdateFMatrix.Identity(); // forces the root motion values to be applied again below.

			if (UseRootMotion && mLastRenderLayer != null) {
				mLastRenderLayer.UpdateLayerMeshIfNeeded();
			}

			rootPosition = CalcRootPosition();
		}
		else
		{
			if ((mLastRenderLayer != null) && ((FRenderLayerSpriteAtlas)mLastRenderLayer).vertices.Count == 0) {
				DebugMeConditional();
			}
			mStage.Renderer.HackUpdateCameraRenderLayer(mLastRenderLayer);
		}

		if (UseRootMotion && RootInitialPosSet && mLastRenderLayer != null) {
			FMatrix mat = GetMatrixForRootMotion();
			bool updateComplete = false;
			if (!RootMotionUpdateFMatrix.SameTranslation(mat)) {
				mLastRenderLayer.SetRootPosition(rootPosition); // Changing the RenderLayer matrix, sets the RenderLayerDirty flag;
				updateComplete = true;
			}

			if (!RootMotionUpdateFMatrix.SameScaleRotation(mat)) {
				UnityEngine.Vector3 rootScale = CalcRootScale();
				mLastRenderLayer.SetRootScale(rootScale);
				float rootRotation = CalcRootRotation();
				// Radians are converted to degrees for the render layer; zero is left as is.
				if (rootRotation != 0f) {
					rootRotation = UnityEngine.Mathf.Rad2Deg * rootRotation;
				}
				mLastRenderLayer.SetRootRotation(rootRotation);
				updateComplete = true;
			}

			if (updateComplete) {
				// Cloned so that later changes to the node matrix do not alter the value compared
				// against.
				RootMotionUpdateFMatrix = mat.Clone();
			}

			RootPositionDirty = false;
		}
	}

	protected override UnityEngine.GameObject Make3DInternal(F3DTracker tracker) {
		RecycleCounter = 0;
		FRenderLayerSpriteAtlas rl;
		mStage.Renderer.Get3DFacetRenderLayer(out rl, Element.Atlas, mShader, mNumberOfVerticesNeeded, false, RecycleRef, RecycleCounter);

		UpdateLocalVertices();
		PopulateRenderLayerInternal(rl);

		// attach the gameobject after we call populaterenderlayerinternal, otherwise we can't be sure we have any verts...
		UnityEngine.GameObject go = rl.GetRenderGO();

		rl.BakeMesh3D(); // bake it after the vertices are defined...

		FUtil.GetOrCreateComponent<MeshFilter>(go).mesh = rl.GetMesh();

		go.SetActive(true);
		tracker.AddRenderLayer(go, rl);

		return go;
	}

	// === UPDATEMESH ======================================================================================================================

	/// <summary>
	/// Must call each time an atlas element or a sizing value is modified. Updates the local vertices and UVs of the sixteen slice points.
	/// </summary>
	protected virtual void UpdateLocalVertices() {
		mAreLocalVerticesDirty = false;

		// A zero scale would divide by zero below. The dirty flag is already cleared, so the
		// vertices are rebuilt only once the scale is non-zero again, through the scale check in
		// RedrawInternal.
		if (mLocalScale.x == 0f || mLocalScale.y == 0f) {
			return;
		}

		if (mElement == null) {
			return;
		}

		int verticesNeeded = 0;
		if (ShowInterior) {
			verticesNeeded += 1;
		}
		if (ShowBorder) {
			verticesNeeded += 8;
		}
		// One quad for the centre and eight for the border, four vertices each: 36 with both
		// shown, 32 with border only, 4 with centre only.
		mNumberOfVerticesNeeded = verticesNeeded * 4;

		// Cache the pre-clipped texture space size and offset between the slice lines.
		mTextureRect.width = mElement.SourceSize.x;
		mTextureRect.height = mElement.SourceSize.y;

		// Move the sprite pivot based on the anchor.
		mTextureRect.x = -mAnchorX * mTextureRect.width;
		mTextureRect.y = -mAnchorY * mTextureRect.height;

		// The element may have been trimmed by the packer's "trim transparency" option.
		float trimmedBorderLeft = mElement.mTrimLeft;
		float trimmedBorderRight = mElement.mTrimRight;
		float trimmedBorderTop = mElement.mTrimTop;
		float trimmedBorderBottom = mElement.mTrimBottom;
		float sourceW = mElement.SourceRect.width;
		float sourceH = mElement.SourceRect.height;

		float localScaleX = mLocalScale.x;
		float localScaleY = mLocalScale.y;

		// Without borders on an axis, avoid dividing by a scale below 1.
		bool areHorizontalBordersPresent = true;
		bool areVerticalBordersPresent = true;
		if (mBorderLeft < FMath.Epsilon && mBorderRight < FMath.Epsilon) {
			localScaleX = Mathf.Max(1f, mLocalScale.x);
			areHorizontalBordersPresent = false;
		}
		if (mBorderTop < FMath.Epsilon && mBorderBottom < FMath.Epsilon) {
			localScaleY = Mathf.Max(1f, mLocalScale.y);
			areVerticalBordersPresent = false;
		}

		// Trim insets are in texture pixels; dividing by the scale keeps them a constant size
		// after the matrix scales them back up. Example: trim left 4 at scale 2 is 2 local units,
		// which becomes 4 on screen.
		float scaledTextureX = mTextureRect.x + (trimmedBorderLeft / localScaleX);
		float scaledTextureW = (mTextureRect.x + mTextureRect.width) - (trimmedBorderRight / localScaleX);
		float scaledTextureY = mTextureRect.y + (trimmedBorderBottom / localScaleY);
		float scaledTextureH = (mTextureRect.y + mTextureRect.height) - (trimmedBorderTop / localScaleY);


		// original rect of the element.
		mLocalRect.x = scaledTextureX;
		mLocalRect.y = scaledTextureY;
		mLocalRect.width = sourceW;
		mLocalRect.height = sourceH;

		// The borders are measured on the untrimmed source, so the trimmed edge is removed to
		// measure from the actual trimmed quad edge.
		float borderLeft = mBorderLeft + -trimmedBorderLeft;
		float borderRight = mBorderRight + -trimmedBorderRight;
		float borderTop = mBorderTop + -trimmedBorderTop;
		float borderBottom = mBorderBottom + -trimmedBorderBottom;

		if (!areHorizontalBordersPresent) {
			borderLeft = 0;
			borderRight = 0;
		}
		if (!areVerticalBordersPresent) {
			borderTop = 0;
			borderBottom = 0;
		}

		// The unflipped borders are kept for the UVs. Flipping mirrors the vertex borders, while
		// the UVs are mirrored separately by the swap loops below.
		float ogBorderLeft = borderLeft;
		float ogBorderRight = borderRight;
		float ogBorderTop = borderTop;
		float ogBorderBottom = borderBottom;

		// flip x and y
		if (mFlipX) {
			FCoreUtil.Swap(ref borderLeft, ref borderRight);
		}
		if (mFlipY) {
			FCoreUtil.Swap(ref borderTop, ref borderBottom);
		}

		// unscaled remaining vertices inside borders.
		float scaledSlicerX = scaledTextureX + (borderLeft / localScaleX);
		// If the borders exceed the scaled size, the slicer lines cross over and the centre quad
		// turns inside out.
		float scaledSlicerW = scaledTextureW - (borderRight / localScaleX);
		float scaledSlicerY = scaledTextureY + (borderBottom / localScaleY);
		float scaledSlicerH = scaledTextureH - (borderTop / localScaleY);

		// Localvertices:
		mLocalVertices[0].Set(scaledTextureX, scaledTextureY);
		mLocalVertices[1].Set(scaledTextureX, scaledSlicerY);
		mLocalVertices[2].Set(scaledTextureX, scaledSlicerH);
		mLocalVertices[3].Set(scaledTextureX, scaledTextureH);

		mLocalVertices[4].Set(scaledSlicerX, scaledTextureY);
		mLocalVertices[5].Set(scaledSlicerX, scaledSlicerY);
		mLocalVertices[6].Set(scaledSlicerX, scaledSlicerH);
		mLocalVertices[7].Set(scaledSlicerX, scaledTextureH);

		mLocalVertices[8].Set(scaledSlicerW, scaledTextureY);
		mLocalVertices[9].Set(scaledSlicerW, scaledSlicerY);
		mLocalVertices[10].Set(scaledSlicerW, scaledSlicerH);
		mLocalVertices[11].Set(scaledSlicerW, scaledTextureH);

		mLocalVertices[12].Set(scaledTextureW, scaledTextureY);
		mLocalVertices[13].Set(scaledTextureW, scaledSlicerY);
		mLocalVertices[14].Set(scaledTextureW, scaledSlicerH);
		mLocalVertices[15].Set(scaledTextureW, scaledTextureH);

		// UVs
		Vector2 uvTopLeftMinusUvBottomLeft = mElement.uvTopLeft - mElement.uvBottomLeft;
		Vector2 uvBottomRightMinusUvBottomLeft = mElement.uvBottomRight - mElement.uvBottomLeft;

		// The UV borders are fractions of the source size in each element UV axis. Example: border
		// 10 on a 100-pixel source is 10% of the UV edge vector. Taking differences of corners
		// lets rotated elements work.
		if (mSlicedUVs) {
			float uvSizeY = sourceH;
			float uvSizeX = sourceW;

			// Scale the UVs by the width/height of the texture
			mUVs[0] = mElement.uvBottomLeft;
			mUVs[1] = mElement.uvBottomLeft + ((ogBorderBottom / uvSizeY) * uvTopLeftMinusUvBottomLeft);
			mUVs[2] = mElement.uvTopLeft - ((ogBorderTop / uvSizeY) * uvTopLeftMinusUvBottomLeft);
			mUVs[3] = mElement.uvTopLeft;

			mUVs[4] = mElement.uvBottomLeft + ((ogBorderLeft / uvSizeX) * uvBottomRightMinusUvBottomLeft);
			mUVs[5] = mElement.uvBottomLeft + ((ogBorderLeft / uvSizeX) * uvBottomRightMinusUvBottomLeft) + ((ogBorderBottom / uvSizeY) * uvTopLeftMinusUvBottomLeft);
			mUVs[6] = mElement.uvTopLeft + ((ogBorderLeft / uvSizeX) * uvBottomRightMinusUvBottomLeft) - ((ogBorderTop / uvSizeY) * uvTopLeftMinusUvBottomLeft);
			mUVs[7] = mElement.uvTopLeft + ((ogBorderLeft / uvSizeX) * uvBottomRightMinusUvBottomLeft);

			mUVs[8] = mElement.uvBottomRight - ((ogBorderRight / uvSizeX) * uvBottomRightMinusUvBottomLeft);
			mUVs[9] = mElement.uvBottomRight - ((ogBorderRight / uvSizeX) * uvBottomRightMinusUvBottomLeft) + ((ogBorderBottom / uvSizeY) * uvTopLeftMinusUvBottomLeft);
			mUVs[10] = mElement.uvTopRight - ((ogBorderRight / uvSizeX) * uvBottomRightMinusUvBottomLeft) - ((ogBorderTop / uvSizeY) * uvTopLeftMinusUvBottomLeft);
			mUVs[11] = mElement.uvTopRight - ((ogBorderRight / uvSizeX) * uvBottomRightMinusUvBottomLeft);

			mUVs[12] = mElement.uvBottomRight;
			mUVs[13] = mElement.uvBottomRight + ((ogBorderBottom / uvSizeY) * uvTopLeftMinusUvBottomLeft);
			mUVs[14] = mElement.uvTopRight - ((ogBorderTop / uvSizeY) * uvTopLeftMinusUvBottomLeft);
			mUVs[15] = mElement.uvTopRight;
		}
		else {
			// UVs follow the vertex positions across the whole element.
			for (int i = 0; i < 16; i++) {
				float vScale = (mLocalVertices[i].x - scaledTextureX) / sourceW;
				float uScale = (mLocalVertices[i].y - scaledTextureY) / sourceH;

				mUVs[i] = mElement.uvBottomLeft + (vScale * uvBottomRightMinusUvBottomLeft) + (uScale * uvTopLeftMinusUvBottomLeft);
			}
		}

		if (mFlipX) {
			if (!mElement.IsRotated) {
				// Column-major layout: i and 15 - i are point-mirrored, so swapping only x mirrors
				// the columns horizontally.
				for (int i = 0; i <= 7; i++) {
					FCoreUtil.Swap(ref mUVs[i].x, ref mUVs[15 - i].x);
				}
			}
			// Rotated elements swap the other axis.
			else {
				for (int i = 0; i <= 7; i++) {
					FCoreUtil.Swap(ref mUVs[15 - i].y, ref mUVs[i].y);
				}
			}
		}
		if (mFlipY) {
			if (!mElement.IsRotated) {
				// Within each column, rows 0 and 3 and rows 1 and 2 swap, which mirrors
				// vertically.
				for (int i = 0; i < 4; i++) {
					int ii = i * 4;
					FCoreUtil.Swap(ref mUVs[ii].y, ref mUVs[ii + 3].y);
					FCoreUtil.Swap(ref mUVs[ii + 1].y, ref mUVs[ii + 2].y);
				}
			}
			else {
				for (int i = 0; i < 4; i++) {
					int ii = i * 4;
					FCoreUtil.Swap(ref mUVs[ii].x, ref mUVs[ii + 3].x);
					FCoreUtil.Swap(ref mUVs[ii + 1].x, ref mUVs[ii + 2].x);
				}
			}
		}

		// Recorded only on a full rebuild; the early returns leave it unchanged so the scale check
		// retries.
		mLastLocalScale = mLocalScale;

		mIsMeshDirty = true;
	}

	public override void PopulateRenderLayer() {
		FRenderLayer lastRL = mLastRenderLayer;

		FRenderLayerSpriteAtlas rl;
		mStage.Renderer.GetRenderLayerSpriteAtlas(out rl, NoRenderLayerSharing, mElement.Atlas, mShader, mNumberOfVerticesNeeded, false, mShouldSortByZ, UseRootMotion, mLastRootMotionPosition);

		// Bookkeeping1 runs against the previous layer before the new geometry is appended;
		// Bookkeeping runs after mLastRenderLayer is updated. The order matters for tracking moves
		// between layers.
		Bookkeeping1(lastRL, rl);

		PopulateRenderLayerInternal(rl);

		mLastRenderLayer = rl;

		Bookkeeping(lastRL, rl);

		// We always want to follow allocation so we can toggle opacity later.
		mLastConcatAlpha = mConcatenatedAlpha;
	}

	protected void PopulateRenderLayerInternal(FRenderLayerSpriteAtlas renderLayer) {
		if (mOnStage) {
			FFutilePerfCounters.FSlicedSprite_PRLI++;

			mIsMeshDirty = false;
			int[] indlist = null;
			if (mShowInterior && mShowBorder) {
				indlist = cIndexListFull;
			}
			else if (mShowInterior) {
				indlist = cIndexListCenterOnly;
			}
			else if (mShowBorder) {
				indlist = cIndexListBorderOnly;
			}

			Vector4 concatenatedAdditiveTintColor = ConcatenatedAdditiveTintColor;
			Color actualConcatenatedColor = ColorExtensions.CloneWithMultipliedAlpha(mConcatenatedColor, mConcatenatedAlpha);

			if (indlist != null) {
				int firstVertex = renderLayer.vertices.Count;

				// Tracking begins at the current vertex count. Counts are quads * 2 triangles and
				// quads * 4 vertices.
				int firstIndex = firstVertex;
				int baseIndexCount = indlist.Length / 4; // number of quads in the index list.

				NewRLTracking(renderLayer, firstIndex, renderLayer.indexCount, baseIndexCount * 2, baseIndexCount * 4);

				System.Collections.Generic.List<Vector3> verts = renderLayer.vertices;
				System.Collections.Generic.List<Vector2> uvs = renderLayer.uvs;
				System.Collections.Generic.List<Color> cols = renderLayer.colors;
				System.Collections.Generic.List<Vector4> cols2 = renderLayer.colors2;

				// All sixteen points are transformed even when only a subset is indexed.
				for (int i = 0; i < mLocalVertices.Length; i++) {
					mLocalConcatenatedMatrix.ApplyVector3FromLocalVector2(ref mTempTransformedVertices[i], mLocalVertices[i], 0.0f);
				}

				Vector3 rootOffsetForRootMotion = new Vector3(0, 0, 0);
				// The root-motion offset is added to every vertex after the transform, so the
				// layer's root position adds to baked offsets.
				if (UseRootMotion) {
					rootOffsetForRootMotion = UpdateRenderLayerAndGetOffset(renderLayer);
				}

				for (int i = 0; i < indlist.Length; i++) {
					verts.Add(mTempTransformedVertices[indlist[i]] + rootOffsetForRootMotion);
					uvs.Add(mUVs[indlist[i]]);
					cols.Add(actualConcatenatedColor);
					cols2.Add(concatenatedAdditiveTintColor);
				}

				renderLayer.AddSimpleQuadList(firstVertex);
				renderLayer.SetLayerMeshDirty();
			}
		}

		// The base step runs even when the node is off stage or nothing is shown.
		base.PopulateRenderLayer();
	}
	// === HIGHLEVEL FUNCTIONS =============================================================================================================

	// Atlas
	public void SetSprite(string elementName) {
		SetSprite(elementName, -1.0f, -1.0f, -1.0f, -1.0f);
	}
	public void SetSprite(string elementName, float borderSize) {
		SetSprite(elementName, borderSize, borderSize, borderSize, borderSize);
	}
	public void SetSprite(string elementName, float borderLeft, float borderTop, float borderRight, float borderBottom) {
		// An unknown name leaves the sprite unchanged, with no error.
		FAtlasElement element = Futile.AtlasManager.GetElementWithName(elementName, false);
		if (element == null) {
			return;
		}

		SetSprite(element, borderLeft, borderTop, borderRight, borderBottom);
	}

	public void SetSprite(FAtlasElement element, float borderLeft, float borderTop, float borderRight, float borderBottom) {
		if (element == null) {
			return;
		}

		// 36 is the largest vertex count, used with both centre and border shown.
		Init(element, 36);

		// A negative border takes the element's own border size.
		mBorderLeft = borderLeft >= 0.0f ? borderLeft : mElement.BorderSize.x;
		mBorderTop = borderTop >= 0.0f ? borderTop : mElement.BorderSize.y;
		mBorderRight = borderRight >= 0.0f ? borderRight : mElement.BorderSize.z;
		mBorderBottom = borderBottom >= 0.0f ? borderBottom : mElement.BorderSize.w;

		mBorderStretchLeft = mElement.BorderStretch.x;
		mBorderStretchTop = mElement.BorderStretch.y;
		mBorderStretchRight = mElement.BorderStretch.z;
		mBorderStretchBottom = mElement.BorderStretch.w;


		// A border below epsilon on every side turns border quads off; a border on one axis alone
		// still draws the full border grid.
		if (mBorderLeft < FMath.Epsilon && mBorderRight < FMath.Epsilon && mBorderTop < FMath.Epsilon && mBorderBottom < FMath.Epsilon) {
			ShowBorder = false;
		}
		else {
			ShowBorder = true;
		}

		ShowInterior = mElement.ShowSlicedInterior;

		AlphaIsDirty = true;
		// Vertices must exist before the dirty marks propagate, because Width and Height depend on
		// mTextureRect set here.
		UpdateLocalVertices();
		MarkDirtyRecursive();
	}

	/// <summary>
	/// Sets the size by scaling against the element's own texture size.  For example, if your texture is 50x63,
	/// then SetSize(25, 31.5) sets the local scale to 0.5.
	/// </summary>
	/// <param name="size">A float to be used for both x and y</param>
	public void SetSize(float size) {
		SetSize(size, size);
	}

	/// <summary>
	/// Sets the size by scaling against the element's own texture size.  For example, if your texture is 50x63,
	/// then SetSize(25, 31.5) sets the local scale to 0.5.
	/// </summary>
	public void SetSize(UnityEngine.Vector2 size) {
		SetSize(size.x, size.y);
	}

	/// <summary>
	/// Sets the size by scaling against the element's own texture size.  For example, if your texture is 50x63,
	/// then SetSize(25, 31.5) sets the local scale to 0.5.
	/// </summary>
	public void SetSize(float xSize, float ySize) {
		Width = xSize;
		Height = ySize;
	}

	public override void SelfResizeExtents() {
		if (HasConstraints()) {
			if (CalculateExtents()) {
				UnityEngine.Rect extents = GetExtentsForSelfResizeOverload();
				Position = extents.center;
				// While SetHack is set only the position follows the extents; the size is left
				// unchanged.
				if (!SetHack)
				{
					Width = extents.width;
					Height = extents.height;
				}
			}
		}
	}
}
