/*
 * Draws a polyline as a Futile facet in two lazy stages. AddPoint, LineWidth and Invalidate only
 * mark the local geometry dirty. HandleUpdate, which is registered only while the node is on
 * stage, then rebuilds the per-segment quads and their colours in local space, and tells the stage
 * when the vertex count changes. RedrawInternal repopulates the render layer when that geometry or
 * the node's transform has changed. PopulateRenderLayer transforms the local vertices into the
 * shared layer.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A polyline drawn through Points in local space, LineWidth wide. Each segment is one quad whose
/// ends take the colours of its two points (white where Colors has no entry). After editing Points
/// or Colors directly, call Invalidate.
/// </summary>
public class FLineNode : FFacetNode
{
    /// <summary>
    /// Full width of the line; each side of the centre line is offset by half of it.
    /// </summary>
    protected float mLineWidth;
    public float LineWidth
    {
        get { return mLineWidth; }
        set { if (mLineWidth != value) { mLineWidth = value; Invalidate(); } }
    }

    public List<Vector2> Points { get; protected set; } = new List<Vector2>();
    public List<Color> Colors { get; protected set; } = new List<Color>();

    /// <summary>
    /// mLocalVertices and mLocalColors are parallel, four entries per segment.
    /// </summary>
    protected List<Vector2> mLocalVertices = new List<Vector2>();
    protected List<Color> mLocalColors = new List<Color>();
    /// <summary>
    /// Set when the render layer must be refilled from the local vertices.
    /// </summary>
    protected bool mIsMeshDirty = true;
    /// <summary>
    /// Set when the local vertices must be rebuilt from Points. Checked only in HandleUpdate.
    /// </summary>
    protected bool mAreLocalVerticesDirty = true;

    /// <summary>
    /// Draws with the atlas's white square element, so the colour comes from the points alone.
    /// </summary>
    public FLineNode(float lineWidth)
    {
        mLineWidth = lineWidth;
        FAtlasElement element = Futile.AtlasManager.GetElementWithName("WhiteSquare.png", false);
        Init(element, 0);
    }

    public void AddPoint(Vector2 point, Color color)
    {
        Points.Add(point);
        Colors.Add(color);
        Invalidate();
    }

    /// <summary>
    /// Only raises the flag; several edits in one update therefore cost a single rebuild.
    /// </summary>
    public override void Invalidate()
    {
        mAreLocalVerticesDirty = true;
    }

    public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
    {
        // World positions are baked into the layer, so a matrix change forces a repopulate even
        // when Points are unchanged.
        if (wasMatrixDirty || shouldForceDirty || shouldUpdateDepth) mIsMeshDirty = true;
        if (mIsMeshDirty || mRenderLayerDirty || (mLastRenderLayer != null && mLastRenderLayer.NeedsRerender()))
        {
            mRenderLayerDirty = false;
            PopulateRenderLayer();
        }
        else
        {
            // Nothing has changed, so the layer from the last populate is reused without rewriting
            // vertices.
            mStage.Renderer.HackUpdateCameraRenderLayer(mLastRenderLayer);
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // HandleUpdate is only called while the node is on stage, so a node off stage never
        // rebuilds its geometry.
        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }

    public override void HandleRemovedFromStage()
    {
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        base.HandleRemovedFromStage();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (mAreLocalVerticesDirty)
        {
            int oldVertCount = mNumberOfVerticesNeeded;
            UpdateLocalVertices();
            // The stage is told only when the count changes, e.g. from 4 to 8 when a third point
            // is added.
            if (oldVertCount != mNumberOfVerticesNeeded)
            {
                mStage.HandleFacetsChanged();
            }
        }
    }

    /// <summary>
    /// N points give N-1 quads; a segment of zero length is drawn as an empty quad.
    /// </summary>
    protected void UpdateLocalVertices()
    {
        mAreLocalVerticesDirty = false;
        // The new local vertices still have to reach the layer, so the next redraw repopulates it.
        mIsMeshDirty = true;

        mLocalVertices.Clear();
        mLocalColors.Clear();

        if (Points.Count < 2)
        {
            mNumberOfVerticesNeeded = 0;
            return;
        }

        // For example, 3 points give 2 quads, which is 8 vertices.
        mNumberOfVerticesNeeded = 4 * (Points.Count - 1);
        float halfWidth = 0.5f * mLineWidth;
        for (int i = 0; i < Points.Count - 1; i++)
        {
            Vector2 a = Points[i];
            Vector2 b = Points[i + 1];
            Vector2 dir = (b - a).normalized;
            // This rotates dir a quarter turn. With a = (0,0), b = (10,0) and width 4, dir is
            // (1,0) and side is (0,2), so the quad is (0,-2), (0,2), (10,2), (10,-2).
            Vector2 side = new Vector2(-dir.y, dir.x) * halfWidth;

            mLocalVertices.Add(a - side);
            mLocalVertices.Add(a + side);
            mLocalVertices.Add(b + side);
            mLocalVertices.Add(b - side);

            Color colorA = (i < Colors.Count) ? Colors[i] : Color.white;
            Color colorB = (i + 1 < Colors.Count) ? Colors[i + 1] : Color.white;
            mLocalColors.Add(colorA);
            mLocalColors.Add(colorA);
            mLocalColors.Add(colorB);
            mLocalColors.Add(colorB);
        }
    }

    public override void PopulateRenderLayer()
    {
        // Off stage, the layer is left untouched.
        if (mOnStage)
        {
            mIsMeshDirty = false;

            FRenderLayer oldLayer = mLastRenderLayer;

            FRenderLayerSpriteAtlas rl;
            mStage.Renderer.GetRenderLayerSpriteAtlas(out rl, NoRenderLayerSharing, mElement.Atlas, mShader, mNumberOfVerticesNeeded, false, mShouldSortByZ, false, default(Vector3));
            mLastRenderLayer = rl;

            Bookkeeping(oldLayer, rl);

            // This is recorded before appending, so AddSimpleQuadList is given the index where
            // this node's vertices start in a layer that may be shared.
            int combinedVerticeCount = rl.vertices.Count;
            List<Vector3> vertices = rl.vertices;
            List<Vector2> uvs = rl.uvs;
            List<Color> colors = rl.colors;
            List<Vector4> data = rl.colors2;

            Vector4 concatenatedAdditiveTintColor = (Vector4)ConcatenatedAdditiveTintColor;
            // Every vertex samples the centre of the element, so the texture adds no pattern.
            Vector2 centerUV = 0.5f * (mElement.uvBottomLeft + mElement.uvTopRight);
            Vector3 transformedVertex = Vector3.zero;

            for (int q = 0; q < mNumberOfVerticesNeeded; q++)
            {
                mConcatenatedMatrix.ApplyVector3FromLocalVector2(ref transformedVertex, mLocalVertices[q], 0.0f);
                vertices.Add(transformedVertex);
                uvs.Add(centerUV);
                data.Add(concatenatedAdditiveTintColor);
                // Each point's colour is multiplied by the node's concatenated colour, and the
                // additive tint goes into colors2.
                colors.Add(mLocalColors[q] * ConcatenatedColor);
            }

            rl.AddSimpleQuadList(combinedVerticeCount);
        }

        base.PopulateRenderLayer();
    }
}
