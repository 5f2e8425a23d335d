using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One batch of a stage's drawing, shown through one GameObject under the stage's object. The
/// renderer hands layers out to nodes in draw order; each frame Futile queues the layers used in
/// that order, gives them consecutive depths and draws them by moving them onto the active camera
/// layer. A layer keeps its content between frames: the nodes bound to it (mBoundNodes) write into
/// it only when they change, and record where (mRenderLayerTracking). Clear empties it and moves
/// mGeneration on, which makes older tracking records void.
///
/// Layers holding the geometry of a root-motion subtree are baked relative to the subtree's root
/// (SetBakedOffsets) and follow it by moving the layer object (SetRootPosition, SetRootScale,
/// SetRootRotation) instead of being rebuilt.
/// </summary>
public abstract class FRenderLayer
{
	public const int VERTS_PER_QUAD = 4;
	public const int TRIS_PER_QUAD = 2;

	// render queue of depth 0
	public const int cBaseRenderQueue = 3000;

	protected GameObject mGameObject;
	protected int mDepth = -1;
	protected int mCameraLayer = Futile.cInactiveCameraLayer;
	protected int mClearedFrame = -1;

	public List<FNode> mBoundNodes = new List<FNode>();
	public List<FNode.RLTracking> mRenderLayerTracking = new List<FNode.RLTracking>();
	public int mGeneration;

	public int BatchIndex;
	public bool SortingDirty;
	public int LastFrameAccessed = -1;
	public int LastFrameRendered = -1;
	public int VirtualCloseFrame = -1;

	public Vector3 RootMotionPosition { get; protected set; }

	/// <summary>
	/// Draw order within the stage's camera pass; a higher depth is drawn later (on top).
	/// </summary>
	public int depth
	{
		get { return mDepth; }
		set
		{
			if (mDepth != value)
			{
				mDepth = value;
				ApplyDepth();
			}
		}
	}

	// How many depths this layer takes from the running count.
	public virtual int NumDepthsUsed { get { return 1; } }

	protected abstract void ApplyDepth();

	/// <summary>
	/// Moves the layer's drawing onto the given camera layer.
	/// </summary>
	public virtual void SetCameraLayer(int cameraLayer)
	{
		mCameraLayer = cameraLayer;
		if (mGameObject != null)
		{
			mGameObject.layer = cameraLayer;
		}
	}

	public virtual bool IsActive()
	{
		return mGameObject != null && mGameObject.activeSelf;
	}

	public virtual void AddToWorld()
	{
		if (mGameObject != null)
		{
			mGameObject.SetActive(true);
		}
	}

	public virtual void RemoveFromWorld()
	{
		if (mGameObject != null)
		{
			mGameObject.SetActive(false);
		}
	}

	/// <summary>
	/// True in the frame the layer was emptied, so the nodes that wrote into it write again.
	/// </summary>
	public bool NeedsRerender()
	{
		return mClearedFrame == Futile.RenderCounter;
	}

	/// <summary>
	/// Empties the layer's content. The bound nodes stay bound.
	/// </summary>
	public virtual void Clear()
	{
		mRenderLayerTracking.Clear();
		mGeneration++;
		mClearedFrame = Futile.RenderCounter;
		TempClearRootPosition();
	}

	public virtual void UpdateLayerMeshIfNeeded()
	{
	}

	public virtual void UpdateTextureIfNeeded()
	{
	}

	/// <summary>
	/// The bound nodes' order changed, so the layer is drawn in a new order.
	/// </summary>
	public void SetBoundNodeSortingDirty()
	{
		SortingDirty = true;
	}

	#region Root motion

	/// <summary>
	/// Told where the root was when the geometry was baked; the layer reads none of it (the node
	/// keeps its own copy).
	/// </summary>
	public void SetBakedOffsets(Vector3 centeringOffset, Vector2 scale, float rotation)
	{
	}

	/// <summary>
	/// Puts the layer object back at the stage origin while its geometry is baked anew.
	/// </summary>
	public void TempClearRootPosition()
	{
		RootMotionPosition = Vector3.zero;
		if (mGameObject != null)
		{
			mGameObject.transform.localPosition = Vector3.zero;
			mGameObject.transform.localScale = Vector3.one;
			mGameObject.transform.localRotation = Quaternion.identity;
		}
	}

	public void SetRootPosition(Vector3 position)
	{
		RootMotionPosition = position;
		if (mGameObject != null)
		{
			mGameObject.transform.localPosition = position;
		}
	}

	public void SetRootScale(Vector3 scale)
	{
		if (mGameObject != null)
		{
			mGameObject.transform.localScale = scale;
		}
	}

	/// <summary>
	/// degrees, counter-clockwise
	/// </summary>
	public void SetRootRotation(float degrees)
	{
		if (mGameObject != null)
		{
			mGameObject.transform.localRotation = Quaternion.Euler(0f, 0f, degrees);
		}
	}

	#endregion

	public virtual void Destroy()
	{
		if (mGameObject != null)
		{
			Object.Destroy(mGameObject);
			mGameObject = null;
		}
	}

	public override string ToString()
	{
		return string.Format("{0} depth:{1} batch:{2} bound:{3} tracked:{4}", GetType().Name, mDepth, BatchIndex, mBoundNodes.Count, mRenderLayerTracking.Count);
	}
}
