/*
 * Draws a rectangle filled with a multi-stop color gradient, one quad for each pair of neighboring
 * gradient points. Changing the points, size or direction only flags the local geometry. The next
 * update pass rebuilds the local vertex and color lists, and tells the stage if the vertex count
 * changed. Rendering then moves those local vertices through the concatenated matrix and appends
 * them to a sprite-atlas render layer. It samples one UV of a single element, so the vertex colors
 * set the look.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FGradientNode : FFacetNode
{
    /// <summary>
    /// Setting the value it already has does nothing; a real change goes through Invalidate, so the
    /// geometry is rebuilt on the next HandleUpdate.
    /// </summary>
    public bool IsVertical { get { return mIsVertical; } set { if (mIsVertical != value) { mIsVertical = value; Invalidate();} } }

    protected float mWidth;
    public override float Width
    {
        get { return mWidth; }
        set
        {
            if (mWidth != value) { mWidth = value; Invalidate(); }
        }
    }

    protected float mHeight;
    public override float Height
    {
        get { return mHeight; }
        set
        {
            if (mHeight != value) { mHeight = value; Invalidate(); }
        }
    }

    protected System.Collections.Generic.List<FGradientPoint> mPoints = new System.Collections.Generic.List<FGradientPoint>();
    protected List<Vector2> mLocalVertices = new List<Vector2>();
    protected List<Color> mLocalColors = new List<Color>();

    protected bool mIsVertical = true;
    protected bool mIsMeshDirty = true;
    protected bool mAreLocalVerticesDirty = true;

    public FGradientNode(bool isVertical)
    {
        mIsVertical = isVertical;
        FAtlasElement element = Futile.AtlasManager.GetElementWithName("WhiteSquare.png", false);
        Init(element, 4);
    }

    /// <summary>
    /// Only the local-vertex flag is raised here; UpdateLocalVertices later sets mIsMeshDirty, so
    /// any change becomes visible after the next HandleUpdate, not immediately.
    /// </summary>
    public override void Invalidate()
    {
        mAreLocalVerticesDirty = true;
    }

    /// <summary>
    /// Points are kept in insertion order and never sorted, so quads run between points in the
    /// order they were added; location is a fraction of the width or height.
    /// </summary>
    public void AddPoint(float location, Color color)
    {
        mPoints.Add(new FGradientPoint(location, color));
        mAreLocalVerticesDirty = true;
    }

    public void ClearPoints()
    {
        mPoints.Clear();
        mAreLocalVerticesDirty = true;
    }

    public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
    {
        // Transformed vertices are baked into the render layer, so a matrix, depth or forced
        // change needs a full repopulate; otherwise the existing layer is only re-registered with
        // the camera.
        if (wasMatrixDirty || shouldForceDirty || shouldUpdateDepth) mIsMeshDirty = true;
        if (mIsMeshDirty || mRenderLayerDirty || (mLastRenderLayer != null && mLastRenderLayer.NeedsRerender()))
        {
            mRenderLayerDirty = false;
            PopulateRenderLayer();
        }
        else
        {
            mStage.Renderer.HackUpdateCameraRenderLayer(mLastRenderLayer);
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (mAreLocalVerticesDirty)
        {
            // A different vertex count means the stage must lay out its render layers again, so
            // the old count is kept for comparison.
            int oldVertCount = mNumberOfVerticesNeeded;
            UpdateLocalVertices();

            if (oldVertCount != mNumberOfVerticesNeeded)
            {
                mStage.HandleFacetsChanged();
            }
        }
    }

    protected virtual void UpdateLocalVertices()
    {
        mAreLocalVerticesDirty = false;
        mIsMeshDirty = true;

        mLocalVertices.Clear();
        mLocalColors.Clear();

        if (mPoints.Count < 1)
        {
            mNumberOfVerticesNeeded = 0;
            return;
        }

        // Three points give two quads and 8 vertices; a single point gives 0, the same as no
        // points, so nothing is drawn.
        mNumberOfVerticesNeeded = 4 * (mPoints.Count - 1);

        float x0 = -0.5f * Width;
        float x1 = 0.5f * Width;
        float y0 = -0.5f * Height;
        float y1 = 0.5f * Height;

        if (mIsVertical)
        {
            float span = y1 - y0;
            for (int i = 0; i < mPoints.Count - 1; i++)
            {
                // For example, Height 100 gives y0 = -50 and span 100, so a location of 0.25 puts
                // ya at -25.
                float ya = y0 + mPoints[i].Location * span;
                float yb = y0 + mPoints[i + 1].Location * span;

                mLocalVertices.Add(new Vector2(x0, ya));
                mLocalVertices.Add(new Vector2(x0, yb));
                mLocalVertices.Add(new Vector2(x1, yb));
                mLocalVertices.Add(new Vector2(x1, ya));

                // Colors follow the vertex order: the two corners at ya take point i and the two
                // at yb take point i+1, so the color blends along the vertical axis.
                mLocalColors.Add(mPoints[i].Color);
                mLocalColors.Add(mPoints[i + 1].Color);
                mLocalColors.Add(mPoints[i + 1].Color);
                mLocalColors.Add(mPoints[i].Color);
            }

        }
        else
        {
            float span = x1 - x0;
            for (int i = 0; i < mPoints.Count - 1; i++)
            {
                float xa = x0 + mPoints[i].Location * span;
                float xb = x0 + mPoints[i + 1].Location * span;

                mLocalVertices.Add(new Vector2(xa, y0));
                mLocalVertices.Add(new Vector2(xa, y1));
                mLocalVertices.Add(new Vector2(xb, y1));
                mLocalVertices.Add(new Vector2(xb, y0));

                mLocalColors.Add(mPoints[i].Color);
                mLocalColors.Add(mPoints[i].Color);
                mLocalColors.Add(mPoints[i + 1].Color);
                mLocalColors.Add(mPoints[i + 1].Color);
            }
        }
    }

    public override void PopulateRenderLayer()
    {
        if (mOnStage)
        {
            mIsMeshDirty = false;

            FRenderLayer oldLayer = mLastRenderLayer;

            FRenderLayerSpriteAtlas rl;
            mStage.Renderer.GetRenderLayerSpriteAtlas(out rl, NoRenderLayerSharing, mElement.Atlas, mShader, mNumberOfVerticesNeeded, false, mShouldSortByZ, false, default(Vector3));
            mLastRenderLayer = rl;

            Bookkeeping(oldLayer, rl);

            // The start offset is read before appending, so AddSimpleQuadList builds quads only
            // from this node's vertices.
            int combinedVerticeCount = rl.vertices.Count;
            List<Vector3> vertices = rl.vertices;
            List<Vector2> uvs = rl.uvs;
            List<Color> colors = rl.colors;
            List<Vector4> data = rl.colors2;

            Vector4 concatenatedAdditiveTintColor = (Vector4)ConcatenatedAdditiveTintColor;

            Vector3[] transformedVertices = new Vector3[mLocalVertices.Count];
            for (int i = 0; i < mLocalVertices.Count; i++)
            {
                mConcatenatedMatrix.ApplyVector3FromLocalVector2(ref transformedVertices[i], mLocalVertices[i], 0.0f);
            }

            // Every vertex uses the element's center UV, so the texture gives one flat sample and
            // the gradient comes from the vertex colors alone.
            Vector2 centerUV = 0.5f * (mElement.uvBottomLeft + mElement.uvTopRight);

            // This bound relies on mNumberOfVerticesNeeded matching mLocalVertices.Count, which
            // UpdateLocalVertices sets together.
            for (int q = 0; q < mNumberOfVerticesNeeded; q++)
            {
                vertices.Add(transformedVertices[q]);
                uvs.Add(centerUV);
                data.Add(concatenatedAdditiveTintColor);
                // Multiplying by ConcatenatedColor applies the node's inherited tint and alpha on
                // top of each gradient stop.
                colors.Add(mLocalColors[q] * ConcatenatedColor);
            }

            rl.AddSimpleQuadList(combinedVerticeCount);
        }

        base.PopulateRenderLayer();
    }

    public override void SelfResizeExtents()
    {
        if (HasConstraints() && CalculateExtents())
        {
            Rect scaledPixelRect = GetExtentsForSelfResizeOverload();
            this.Position = scaledPixelRect.center;
            // Size is set through the Width and Height setters, so a resize marks the vertices for
            // rebuilding.
            this.Width = scaledPixelRect.width;
            this.Height = scaledPixelRect.height;
        }
    }
}
