using System.Collections.Generic;

/// <summary>
/// A top-level node that Futile draws: each stage has its own renderer and layers and is drawn over
/// the stages before it. Nodes under a stage are placed in stage space (the stage's own transform
/// applies to the stage as a whole), so the stage passes an identity matrix down to its children
/// and its screen matrix is its own.
///
/// Depths are handed out again (and the layers rebuilt) in the first redraw after the node tree
/// under the stage changed (HandleFacetsChanged). The stage's extents are the screen, so nodes can
/// dock inside it; they follow the screen size.
/// </summary>
public class FStage : FContainer
{
	// Legacy clipping mode off: clip rects are recomputed every frame (see FNode.RedrawInternal).
	public static bool HackOldMode = false;
	// Every redraw hands out depths again and rebuilds the layers.
	public static bool DoFullDepthUpdate = false;
	// Labels rebuild their quads in every redraw.
	public static bool HackDirtyQuads = false;
	// Colliders ignore the mouse hovering over them.
	public static bool HackMouseHoverDisable = false;

	protected FRenderer mRenderer;
	protected bool mNeedsDepthUpdate = true;
	protected List<FNode> mDeferredNodes = new List<FNode>();
	protected FMatrix mIdentityMatrix = new FMatrix();
	protected FMatrix mStageInverseMatrix = new FMatrix();

	// Position among Futile's stages, -1 while not added.
	public int Index = -1;

	// Running depth handed to the nodes in draw order during a depth update.
	public int NextNodeDepth;

	public FStage(string name) : base(name)
	{
		mStage = this;
		mRenderer = new FRenderer(this);
	}

	public FRenderer Renderer
	{
		get { return mRenderer; }
	}

	public override FMatrix ConcatenatedMatrix
	{
		get { return mIdentityMatrix; }
	}

	public override FMatrix InverseConcatenatedMatrix
	{
		get { return mIdentityMatrix; }
	}

	public override FMatrix ScreenConcatenatedMatrix
	{
		get { return mConcatenatedMatrix; }
	}

	public override FMatrix ScreenInverseConcatenatedMatrix
	{
		get
		{
			mStageInverseMatrix.InvertAndCopyValues(mConcatenatedMatrix);
			return mStageInverseMatrix;
		}
	}

	public void HandleAddedToFutile()
	{
		mStage = this;
		mNeedsDepthUpdate = true;
		SetExtentsToScreen();
		Futile.Screen.AddSignalResize(HandleScreenResize);
		HandleAddedToStage();
	}

	public void HandleRemovedFromFutile()
	{
		Futile.Screen.RemoveSignalResize(HandleScreenResize);
		HandleRemovedFromStage();
		mStage = this;
		mDeferredNodes.Clear();
		mRenderer.Clear();
	}

	protected void HandleScreenResize()
	{
		SetExtentsToScreen();
		MarkDirtyRecursive();
	}

	/// <summary>
	/// Something under the stage was added, removed or reordered.
	/// </summary>
	public void HandleFacetsChanged()
	{
		mNeedsDepthUpdate = true;
	}

	/// <summary>
	/// The node is drawn after the rest of the stage, in this redraw.
	/// </summary>
	public void DeferNodeRedraw(FNode node)
	{
		if (!mDeferredNodes.Contains(node))
		{
			mDeferredNodes.Add(node);
		}
	}

	public override void Redraw(bool shouldForceDirty, bool parentMatrixDirty, bool shouldUpdateDepth)
	{
		bool updateDepth = mNeedsDepthUpdate || shouldUpdateDepth || DoFullDepthUpdate;
		mNeedsDepthUpdate = false;
		if (updateDepth)
		{
			NextNodeDepth = 0;
			shouldForceDirty = true;
		}

		UpdateMatrix();
		mRenderer.StartRender(updateDepth);
		base.Redraw(shouldForceDirty, parentMatrixDirty, updateDepth);

		// Nodes deferred while drawing can defer others, so the list is taken as it is each round.
		while (mDeferredNodes.Count > 0)
		{
			FNode[] deferred = mDeferredNodes.ToArray();
			mDeferredNodes.Clear();
			for (int i = 0; i < deferred.Length; i++)
			{
				if (deferred[i].Stage == this)
				{
					deferred[i].DeferredRedraw(shouldForceDirty, parentMatrixDirty, updateDepth);
				}
			}
		}
		mRenderer.EndRender();
	}

	/// <summary>
	/// After the frame is drawn: layers changed after their camera pass get their meshes updated.
	/// </summary>
	public void LateUpdate()
	{
		mRenderer.Update();
	}

	public void HandleUpdateTextures()
	{
		mRenderer.UpdateLayerTextures();
	}
}
