/*
 * Renders one atlas element as a single quad. SetSprite looks up the element and builds four local
 * vertices sized from the element. Width, Height and FlipSprite become local scale factors that
 * feed the local matrix. Each redraw, RedrawInternal gathers dirty state from the element, matrix,
 * alpha and render-layer tracking. When any of these calls for it, PopulateRenderLayer takes a
 * sprite-atlas layer and appends the quad's vertices, UVs and colors; otherwise only the camera
 * layer is refreshed. With root motion on, matrix changes are sent to the layer as root position,
 * scale and rotation instead of rebuilding the mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FSprite : FFacetNode
{
    public FSprite()
    {
    }

    public FSprite(string elementName)
    {
        SetSprite(elementName);
    }

    public FSprite(string name, string elementName) : base(name)
    {
        SetSprite(elementName);
    }

    public void FlipSprite(bool x, bool y = false)
    {
        // Negative factors mirror the quad through UpdateLocalMatrix, and marking the matrix dirty
        // is what gets the flip applied on the next redraw.
        this.mFlipScale.x = x ? -1.0f : 1.0f;
        this.mFlipScale.y = y ? -1.0f : 1.0f;
        this.MatrixIsDirty = true;
    }

    protected override void UpdateLocalMatrix()
    {
        // The size scale is multiplied by the flip, so a Width of 64 on a 32-wide texture with x
        // flipped pre-scales x by -2.
        this.mLocalConcatenatedMatrix.PreScale(this.mLocalScale.x * this.mFlipScale.x, this.mLocalScale.y * this.mFlipScale.y, this.mConcatenatedMatrix);
    }

    public override void HandleElementChanged()
    {
        base.HandleElementChanged();
        // A new element can have a different source size or rect, so the quad corners are rebuilt
        // on the next redraw.
        this.mLocalVerticesAreDirty = true;
    }

    public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
    {
        if (this.DebugMe) { 1.ToString(); }

        if (this.mElement != null)
        {
            // Either the element reporting a redraw or expired dynamic UVs counts as an element
            // change.
            bool elementUVsChanged = this.mElement.Redraw() || this.DynamicElementUVsExpired();
            if (elementUVsChanged)
            {
                this.HandleElementChanged();
            }
        }

        // A forced redraw with a dirty matrix under root motion does not mark the mesh here; the
        // wasMatrixDirty branch below only flags the root position in that case.
        bool shouldMarkMeshAsDirty = !(shouldForceDirty && wasMatrixDirty && UseRootMotion);
        if (shouldMarkMeshAsDirty && (shouldForceDirty || wasAlphaDirty))
        {
            this.mMeshIsDirty = true;
        }
        // Under root motion, a moved matrix only flags the root position so the layer can be
        // shifted without rebuilding the mesh; otherwise the vertices must be written again.
        if (wasMatrixDirty)
        {
            if (UseRootMotion)
            {
                RootPositionDirty = true;
            }
            else
            {
                this.mMeshIsDirty = true;
            }
        }
        if(mLocalVerticesAreDirty)
        {
            UpdateLocalVertices();
        }

        // A root-motion layer that tracks no entries, or no longer lists this node as bound, needs
        // this node's quad written again.
        if (UseRootMotion && mLastRenderLayer != null && mLastRenderLayer.mRenderLayerTracking.Count == 0) { mMeshIsDirty = true; }
        else if ((UseRootMotion == true) && (mLastRenderLayer != null) && (mLastRenderLayer.mBoundNodes.Contains(this) == false)) { mMeshIsDirty = true; }
        // Determine Root Motion Offset
        Vector3 offset = CalcRootPosition();

        if (UseRootMotion && mLastRenderLayer != null)
        {
            int frameCounter = Futile.RenderCounter;
            // If more than one entry tracks this layer and the layer was already touched this
            // render frame at a different root position, this sprite's mesh is rebuilt instead of
            // relying on that root offset.
            if ((mLastRenderLayer.mRenderLayerTracking.Count > 1) && RootPositionDirty && mLastRenderLayer.LastFrameAccessed == frameCounter && mLastRenderLayer.RootMotionPosition != offset)
            {
                mMeshIsDirty = true;
            }
            // Stamps the layer with the current render counter so later nodes in the same frame
            // can see it was already accessed.
            mLastRenderLayer.LastFrameAccessed = frameCounter;
        }
        // PopulateRenderLayer passes this stored offset when it asks the renderer for a layer.
        mLastRootMotionPosition = offset;

        if (DetectRenderLayerClosed())
        {
            this.mMeshIsDirty = true;
        }

        // mLastConcatAlpha is only set when the quad is written, so any alpha change since then
        // forces a rebuild.
        if (this.mConcatenatedAlpha != this.mLastConcatAlpha)
        {
            this.mMeshIsDirty = true;
        }

        // An empty tracking list means this node currently has no quad in any layer.
        if (mRenderLayerTracking != null && this.mRenderLayerTracking.Count == 0)
        {
            this.mRenderLayerDirty = true;
        }

        // Populate Render Layer
        if (this.mMeshIsDirty || this.mRenderLayerDirty || (this.mLastRenderLayer != null && this.mLastRenderLayer.NeedsRerender()))
        {
            if (this.DebugMe) { 1.ToString(); }

            this.mRenderLayerDirty = false;

            // The offset is recalculated with the root position marked dirty before the layer is
            // populated.
            if (UseRootMotion)
            {
                RootPositionDirty = true;
                offset = CalcRootPosition();
            }
            PopulateRenderLayer();

            RootInitialPosSet = true;
            // Resetting to identity means that, after a rebuild, any non-zero translation or
            // non-identity scale and rotation compares as changed below and is pushed to the
            // layer.
            RootMotionUpdateFMatrix.Identity();

            if (UseRootMotion && mLastRenderLayer != null)
            {
                mLastRenderLayer.UpdateLayerMeshIfNeeded();
            }
        }
        else
        {
            // When no rebuild is needed, the renderer still refreshes the camera for the last
            // layer.
            mStage.Renderer.HackUpdateCameraRenderLayer(mLastRenderLayer);
        }

        if (UseRootMotion && RootInitialPosSet && mLastRenderLayer != null)
        {
            FMatrix matrix = GetMatrixForRootMotion();

            bool shouldUpdateFMatrix = false;
            // Translation and scale/rotation are compared separately, so a pure move sends only
            // the new offset.
            if (!RootMotionUpdateFMatrix.SameTranslation(matrix))
            {
                mLastRenderLayer.SetRootPosition(offset);
                shouldUpdateFMatrix = true;
            }
            if (!RootMotionUpdateFMatrix.SameScaleRotation(matrix))
            {
                Vector3 vec = CalcRootScale();

                mLastRenderLayer.SetRootScale(vec);

                float angle = CalcRootRotation();
                // The value is converted from radians to degrees for the layer, so pi/2 becomes
                // 90.
                if (angle != 0) angle = Mathf.Rad2Deg * angle;

                mLastRenderLayer.SetRootRotation(angle);

                shouldUpdateFMatrix = true;
            }
            if (shouldUpdateFMatrix)
            {
                // The stored matrix is the reference for the next comparison.
                RootMotionUpdateFMatrix = matrix.Clone();
            }
            RootPositionDirty = false;
        }
    }

    protected override GameObject Make3DInternal(F3DTracker tracker)
    {
        // The element is refreshed first, the same way RedrawInternal does it.
        if (this.mElement != null && this.mElement.Redraw())
        {
            this.HandleElementChanged();
        }

        RecycleCounter = 0;
        FRenderLayerSpriteAtlas layer;
        // A separate 3D facet layer is requested for this atlas and shader, with the recycle
        // counter reset to zero.
        mStage.Renderer.Get3DFacetRenderLayer(out layer, Element.Atlas, mShader, mNumberOfVerticesNeeded, SecondUVs, RecycleRef, RecycleCounter);

        // Vertices are rebuilt unconditionally here, before the quad is written into that layer.
        this.UpdateLocalVertices();

        this.PopulateRenderLayerInternal(layer);

        GameObject gameObject = layer.GetRenderGO();
        // The mesh is baked, then given to the layer object's MeshFilter, which is created if
        // absent; the tracker keeps the object and its layer together.
        layer.BakeMesh3D();

        FUtil.GetOrCreateComponent<MeshFilter>(gameObject).mesh = layer.GetMesh(); // assign the mesh

        gameObject.SetActive(true);
        tracker.AddRenderLayer(gameObject, layer);

        return gameObject;
    }

    protected virtual void UpdateLocalVertices()
    {
        // The quad sits in a box of the element's source size centred on the origin, with the
        // trimmed source rect placed inside and Y counted from the bottom.
        this.mLocalVerticesAreDirty = false;

        this.mTextureRect.width = this.mElement.SourceSize.x;
        this.mTextureRect.height = this.mElement.SourceSize.y;
        this.mTextureRect.x = -0.5f * this.mTextureRect.width;
        this.mTextureRect.y = -0.5f * this.mTextureRect.height;

        float textureWidth = this.mElement.SourceRect.width;
        float textureHeight = this.mElement.SourceRect.height;
        // Example: source size 100x50 and source rect (10, 5, 80, 40) give a texture rect starting
        // at (-50, -25), so x = -40 and y = -25 + (50 - 5 - 40) = -20, and the corners span -40 to
        // 40 by -20 to 20.
        float x = this.mTextureRect.x + this.mElement.SourceRect.x;
        float y = this.mTextureRect.y + (this.mTextureRect.height - this.mElement.SourceRect.y - this.mElement.SourceRect.height);

        this.mLocalRect.x = x;
        this.mLocalRect.y = y;
        this.mLocalRect.width = textureWidth;
        this.mLocalRect.height = textureHeight;

        // The corner order is top-left, top-right, bottom-right, bottom-left, which matches the UV
        // order used in PopulateRenderLayerInternal.
        this.mLocalVertices[0].Set(x, y + textureHeight);
        this.mLocalVertices[1].Set(x + textureWidth, y + textureHeight);
        this.mLocalVertices[2].Set(x + textureWidth, y);
        this.mLocalVertices[3].Set(x, y);

        this.mMeshIsDirty = true;
    }

    public override void PopulateRenderLayer()
    {
        if (this.mElement == null)
        {
            return;
        }

        FRenderLayer oldSpriteLayer = mLastRenderLayer;
        FRenderLayerSpriteAtlas newSpriteLayer;
        // The renderer supplies a layer matching the atlas, shader, vertex count, second-UV use, z
        // sorting and root-motion settings, plus the last root offset.
        mStage.Renderer.GetRenderLayerSpriteAtlas(out newSpriteLayer, NoRenderLayerSharing, this.mElement.Atlas, mShader, mNumberOfVerticesNeeded, SecondUVs, mShouldSortByZ, UseRootMotion, mLastRootMotionPosition);

        // Bookkeeping1 runs before the quad is written, and Bookkeeping runs after
        // mLastRenderLayer points to the new layer; this order must be kept.
        Bookkeeping1(oldSpriteLayer, newSpriteLayer);
        this.PopulateRenderLayerInternal(newSpriteLayer);

        mLastRenderLayer = newSpriteLayer;

        Bookkeeping(oldSpriteLayer, newSpriteLayer);
    }

    protected void PopulateRenderLayerInternal(FRenderLayerSpriteAtlas renderLayer)
    {
        // Off stage, nothing is appended and mMeshIsDirty stays as it was, but the base populate
        // still runs.
        if (this.mOnStage)
        {
            FFutilePerfCounters.FSprite_PRLI++;
            this.mMeshIsDirty = false;

            Vector3 originOffset = Vector3.zero;

            if (UseRootMotion)
            {
                originOffset = UpdateRenderLayerAndGetOffset(renderLayer);
            }

            // The quad starts at the layer's current vertex count, and tracking records where this
            // node's vertices and indices begin and how many it uses.
            int vectorIndex = renderLayer.vertices.Count;
            int quadIndex = vectorIndex;
            int numQuads = 1;
            this.NewRLTracking(renderLayer, quadIndex, renderLayer.indexCount, numQuads * FRenderLayer.TRIS_PER_QUAD, numQuads * FRenderLayer.VERTS_PER_QUAD);
            
            List<Vector3> vertices = renderLayer.vertices;
            List<Vector2> uvs = renderLayer.uvs;
            List<Color> colors = renderLayer.colors;
            List<Vector4> colors2 = renderLayer.colors2;

            // Z is fixed at 0, and originOffset stays zero unless root motion is on.
            vertices.Add(this.mLocalConcatenatedMatrix.GetVector3FromLocalVector2(this.mLocalVertices[0], 0.00f) + originOffset);
            vertices.Add(this.mLocalConcatenatedMatrix.GetVector3FromLocalVector2(this.mLocalVertices[1], 0.00f) + originOffset);
            vertices.Add(this.mLocalConcatenatedMatrix.GetVector3FromLocalVector2(this.mLocalVertices[2], 0.00f) + originOffset);
            vertices.Add(this.mLocalConcatenatedMatrix.GetVector3FromLocalVector2(this.mLocalVertices[3], 0.00f) + originOffset);

            // Mask data is written only when the flag, the list and the mask element are all
            // present; uv3 and uv4 are padded with zeros so those channels get one entry per
            // vertex.
            if (SecondUVs && SecondUVsList != null && mMaskElement != null)
            {
                List<Vector2> uvs2 = renderLayer.uv2;
                uvs2.Add(SecondUVsList[0]);
                uvs2.Add(SecondUVsList[1]);
                uvs2.Add(SecondUVsList[2]);
                uvs2.Add(SecondUVsList[3]);

                List<Vector2> uvs3 = renderLayer.uv3;
                uvs3.Add(Vector2.zero);
                uvs3.Add(Vector2.zero);
                uvs3.Add(Vector2.zero);
                uvs3.Add(Vector2.zero);

                List<Vector4> uvs4 = renderLayer.uv4;
                uvs4.Add(Vector4.zero);
                uvs4.Add(Vector4.zero);
                uvs4.Add(Vector4.zero);
                uvs4.Add(Vector4.zero);


                renderLayer.GetSharedMaterial().SetTexture("_MaskTex", mMaskElement.Atlas.Texture);
            }

            // Custom UVs replace the element's corner UVs and use the same corner order.
            if (this.mCustomUVs == null)
            {
                uvs.Add(this.mElement.uvTopLeft);
                uvs.Add(this.mElement.uvTopRight);
                uvs.Add(this.mElement.uvBottomRight);
                uvs.Add(this.mElement.uvBottomLeft);
            }
            else
            {
                uvs.Add(this.mCustomUVs[0]);
                uvs.Add(this.mCustomUVs[1]);
                uvs.Add(this.mCustomUVs[2]);
                uvs.Add(this.mCustomUVs[3]);
            }

            // All four corners share the tint with the concatenated alpha multiplied in; the
            // additive tint goes into the second color channel.
            Color concatColor = this.mConcatenatedColor.CloneWithMultipliedAlpha(this.mConcatenatedAlpha);

            colors.Add(concatColor);
            colors.Add(concatColor);
            colors.Add(concatColor);
            colors.Add(concatColor);

            Vector4 addColor = this.ConcatenatedAdditiveTintColor;
            colors2.Add(addColor);
            colors2.Add(addColor);
            colors2.Add(addColor);
            colors2.Add(addColor);

            // This value is remembered for the alpha-change check in RedrawInternal.
            this.mLastConcatAlpha = this.mConcatenatedAlpha;

            renderLayer.AddSimpleQuadList(vectorIndex);
            renderLayer.SetLayerMeshDirty();
        }

        base.PopulateRenderLayer();
    }

    public void SetSprite(string elementName)
    {
        // hack for Phase 02 textures since collmasks cannot be shared with colorex maskbase
        if (this is FMaskedSprite)
        {
            elementName = elementName.Replace("Phase02/", "");
        }

        FAtlasElement element = Futile.AtlasManager.GetElementWithName(elementName, false);

        // Setting the same element again does nothing; a new element is initialised, its vertices
        // are rebuilt and the size is set through the Width and Height setters.
        if(element != this.Element)
        {
            this.Init(element, FRenderLayer.VERTS_PER_QUAD);
            AlphaIsDirty = true;
            this.UpdateLocalVertices();

            Width = Extents.width;
            Height = Extents.height;


        }
    }

    public override void SelfResizeExtents()
    {
        // The node resizes only when it has constraints and the extents calculation succeeds; it
        // is then centred on the extents.
        if (HasConstraints() && CalculateExtents())
        {
            Rect extents = GetExtentsForSelfResizeOverload();
            Position = extents.center;

            Width = extents.width;
            Height = extents.height;
        }
    }

    public void AllocateCustomUVs()
    {
        if (this.mCustomUVs == null)
        {
            // There is one entry per quad corner, in the order used by
            // PopulateRenderLayerInternal.
            this.mCustomUVs = new Vector2[4];
        }
    }

    public void SetCustomUVsByPercent(Vector2 min, Vector2 max)
    {
        if (this.mCustomUVs == null)
        {
            this.AllocateCustomUVs();
        }
        Vector2 minUV;
        Vector2 maxUV;

        if (!mElement.IsRotated)
        {
            // The percentages interpolate between the element's corner UVs; for example,
            // uvBottomLeft.x 0.2, uvBottomRight.x 0.4 and min.x 0.5 give 0.3.
            minUV = new Vector2(this.mElement.uvBottomLeft.x + (this.mElement.uvBottomRight.x - this.mElement.uvBottomLeft.x) * min.x, this.mElement.uvBottomLeft.y + (this.mElement.uvTopLeft.y - this.mElement.uvBottomLeft.y) * min.y);
            maxUV = new Vector2(this.mElement.uvBottomLeft.x + (this.mElement.uvBottomRight.x - this.mElement.uvBottomLeft.x) * max.x, this.mElement.uvBottomLeft.y + (this.mElement.uvTopLeft.y - this.mElement.uvBottomLeft.y) * max.y);

            this.mCustomUVs[0] = new Vector2(minUV.x, maxUV.y);
            this.mCustomUVs[1] = new Vector2(maxUV.x, maxUV.y);
            this.mCustomUVs[2] = new Vector2(maxUV.x, minUV.y);
            this.mCustomUVs[3] = new Vector2(minUV.x, minUV.y);
        }
        else
        {
            // For a rotated element the axes are swapped: percent y runs along the U span from the
            // top-left corner, and percent x runs along V, with max.x feeding the min corner.
            Vector2 minUVRotated = new Vector2(this.mElement.uvBottomLeft.x + (this.mElement.uvTopLeft.x - this.mElement.uvBottomLeft.x) * min.y, this.mElement.uvBottomLeft.y + (this.mElement.uvBottomRight.y - this.mElement.uvBottomLeft.y) * max.x);
            Vector2 maxUVRotated = new Vector2(this.mElement.uvBottomLeft.x + (this.mElement.uvTopLeft.x - this.mElement.uvBottomLeft.x) * max.y, this.mElement.uvBottomLeft.y + (this.mElement.uvBottomRight.y - this.mElement.uvBottomLeft.y) * min.x);

            this.mCustomUVs[0] = new Vector2(maxUVRotated.x, maxUVRotated.y);
            this.mCustomUVs[1] = new Vector2(maxUVRotated.x, minUVRotated.y);
            this.mCustomUVs[2] = new Vector2(minUVRotated.x, minUVRotated.y);
            this.mCustomUVs[3] = new Vector2(minUVRotated.x, maxUVRotated.y);
        }
    }

    public override bool ContainsPoint(Vector2 point)
    {
        var local = GlobalToLocal(point);

        // The hit test uses the trimmed local rect, not the full source-size box.
        return mLocalRect.Contains(local);
    }

    protected Rect mLocalRect;
    protected Rect mTextureRect;
    protected bool mMeshIsDirty = false;
    protected bool mLocalVerticesAreDirty = false;

    public virtual Rect TextureRect {
        get { return mTextureRect; }
    }
    public virtual Rect LocalRect
    {
        get { return mLocalRect; }
    }

    protected Vector2[] mCustomUVs;
    public Vector2[] CustomUVs {
        get { return mCustomUVs; }
    }
    protected Vector2 mLocalScale = Vector2.one;
    protected Vector2 mFlipScale = Vector2.one;
    protected FMatrix mLocalConcatenatedMatrix = new FMatrix();
    protected Vector2[] mLocalVertices = new Vector2[FRenderLayer.VERTS_PER_QUAD];

    protected bool SecondUVs;
    protected Vector2[] SecondUVsList;
    protected FAtlasElement mMaskElement;

    public override float Width {
        get { return this.mLocalScale.x * this.mTextureRect.width; }
        set {
            // Scale is the requested width over the texture width, so 64 over 32 gives 2; the
            // matrix is flagged only when the scale actually changes.
            float cachedScaleX = value / this.mTextureRect.width;
            if (cachedScaleX != this.mLocalScale.x)
            {
                this.mLocalScale.x = cachedScaleX;
                this.MatrixIsDirty = true;
            }
        }
    }

    public override float Height {
        get { return this.mLocalScale.y * this.mTextureRect.height; }
        set {
            // Height works the same way as Width, using the texture height.
            float cachedScaleY = value / this.mTextureRect.height;
            if (cachedScaleY != this.mLocalScale.y)
            {
                this.mLocalScale.y = cachedScaleY;
                this.MatrixIsDirty = true;
            }
        }
    }

    #region zBuffer hack
    /// <summary>
    /// These getters expose the local matrix and the size and flip scales to outside code.
    /// </summary>
    public FMatrix zLocalConcatenatedMatrix
    {
        get { return this.mLocalConcatenatedMatrix; }
    }

    public Vector2 zLocalScale
    {
        get { return this.mLocalScale; }
    }

    public Vector2 zFlipScale
    {
        get { return this.mFlipScale; }
    }
    #endregion
}
