using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Hands out a stage's render layers. While the stage is redrawn, nodes ask for a layer in draw
/// order: a node that can share goes into the current layer when it draws from the same atlas with
/// the same shader; otherwise the next layer is opened (a free one from the pool, or a new one)
/// and queued for the camera after the ones before it. Nodes that did not change put their layer
/// back in the queue with HackUpdateCameraRenderLayer. A layer that no node is bound to any more
/// goes back to the pool.
///
/// The layers' objects sit under one object per stage, which follows the stage's transform at the
/// Futile depth (GOZValue).
/// </summary>
public class FRenderer
{
	// Batch index of the layer queued last.
	public static int VirtualBatchIndex;

	protected FStage mStage;
	protected GameObject mStageObject;
	protected List<FRenderLayer> mLiveLayers = new List<FRenderLayer>();
	protected List<FRenderLayerSpriteAtlas> mFreeSpriteLayers = new List<FRenderLayerSpriteAtlas>();
	protected List<FRenderLayerGameObjects> mFreeGameObjectLayers = new List<FRenderLayerGameObjects>();
	protected FRenderLayer mCurrentLayer;
	protected int mNextBatchIndex;

	public FRenderer(FStage stage)
	{
		mStage = stage;
	}

	protected Transform LayerParent
	{
		get
		{
			if (mStageObject == null)
			{
				mStageObject = new GameObject("FStage " + mStage.Name);
				if (Futile.Instance != null)
				{
					mStageObject.transform.parent = Futile.Instance.gameObject.transform;
				}
			}
			return mStageObject.transform;
		}
	}

	/// <summary>
	/// Starts a redraw of the stage. With rebuild every layer is emptied, and the nodes (all forced
	/// dirty then) write their geometry again in draw order.
	/// </summary>
	public void StartRender(bool rebuild)
	{
		mCurrentLayer = null;
		UpdateLayerTransforms();
		if (rebuild)
		{
			for (int i = 0; i < mLiveLayers.Count; i++)
			{
				mLiveLayers[i].Clear();
			}
		}
	}

	public void EndRender()
	{
		CloseCurrentLayer();
	}

	/// <summary>
	/// The next node opens a new layer, even with the same atlas and shader.
	/// </summary>
	public void CloseCurrentLayer()
	{
		mCurrentLayer = null;
	}

	public void GetRenderLayerSpriteAtlas(out FRenderLayerSpriteAtlas layer, bool noSharing, FAtlas atlas, FShader shader, int numberOfVerticesNeeded, bool secondUVs, bool sortByZ, bool useRootMotion, Vector3 rootMotionPosition)
	{
		FRenderLayerSpriteAtlas current = mCurrentLayer as FRenderLayerSpriteAtlas;
		bool canShare = !noSharing && !sortByZ;
		if (current != null && canShare && current.AllowSharing && current.Matches(atlas, shader, secondUVs)
			&& current.UsesRootMotion == useRootMotion && (!useRootMotion || current.RootMotionPosition == rootMotionPosition))
		{
			layer = current;
		}
		else
		{
			layer = TakeSpriteLayer(atlas, shader, secondUVs);
			layer.AllowSharing = canShare;
			layer.UsesRootMotion = useRootMotion;
			MakeLive(layer);
		}
		QueueLayer(layer);
	}

	/// <summary>
	/// A layer for a baked 3D copy, outside the stage's drawing: the copy's earlier layer at that
	/// index, emptied, when it has one with the same atlas and shader, else a new one.
	/// </summary>
	public void Get3DFacetRenderLayer(out FRenderLayerSpriteAtlas layer, FAtlas atlas, FShader shader, int numberOfVerticesNeeded, bool secondUVs, F3DTracker recycleRef, int recycleCounter)
	{
		layer = recycleRef != null ? recycleRef.GetFacetLayerByIndex(recycleCounter) : null;
		if (layer != null && layer.Matches(atlas, shader, secondUVs))
		{
			layer.Clear();
			return;
		}
		layer = new FRenderLayerSpriteAtlas(atlas, shader, secondUVs, null);
		layer.AllowSharing = false;
	}

	public void GetRenderLayerGameObjects(out FRenderLayerGameObjects layer)
	{
		layer = mCurrentLayer as FRenderLayerGameObjects;
		if (layer == null)
		{
			if (mFreeGameObjectLayers.Count > 0)
			{
				layer = mFreeGameObjectLayers[mFreeGameObjectLayers.Count - 1];
				mFreeGameObjectLayers.RemoveAt(mFreeGameObjectLayers.Count - 1);
				layer.Clear();
			}
			else
			{
				layer = new FRenderLayerGameObjects();
			}
			MakeLive(layer);
		}
		QueueLayer(layer);
	}

	/// <summary>
	/// Queues the layer of a node that did not change, and makes it the current layer.
	/// </summary>
	public void HackUpdateCameraRenderLayer(FRenderLayer layer)
	{
		if (layer == null)
		{
			return;
		}
		if (!mLiveLayers.Contains(layer))
		{
			mFreeSpriteLayers.Remove(layer as FRenderLayerSpriteAtlas);
			mFreeGameObjectLayers.Remove(layer as FRenderLayerGameObjects);
			mLiveLayers.Add(layer);
		}
		QueueLayer(layer);
	}

	protected FRenderLayerSpriteAtlas TakeSpriteLayer(FAtlas atlas, FShader shader, bool secondUVs)
	{
		FRenderLayerSpriteAtlas layer = null;
		for (int i = mFreeSpriteLayers.Count - 1; i >= 0; i--)
		{
			if (mFreeSpriteLayers[i].Matches(atlas, shader, secondUVs))
			{
				layer = mFreeSpriteLayers[i];
				mFreeSpriteLayers.RemoveAt(i);
				break;
			}
		}
		if (layer == null && mFreeSpriteLayers.Count > 0)
		{
			layer = mFreeSpriteLayers[mFreeSpriteLayers.Count - 1];
			mFreeSpriteLayers.RemoveAt(mFreeSpriteLayers.Count - 1);
			layer.Reconfigure(atlas, shader, secondUVs);
		}
		if (layer == null)
		{
			return new FRenderLayerSpriteAtlas(atlas, shader, secondUVs, LayerParent);
		}
		layer.Clear();
		return layer;
	}

	protected void MakeLive(FRenderLayer layer)
	{
		layer.BatchIndex = mNextBatchIndex++;
		layer.mBoundNodes.Clear();
		mLiveLayers.Add(layer);
	}

	protected void QueueLayer(FRenderLayer layer)
	{
		mCurrentLayer = layer;
		Futile.AddCurrentCameraRenderLayer(layer);
	}

	/// <summary>
	/// Takes a layer out of use: it is emptied, hidden and put in the pool, or destroyed. Unless
	/// told otherwise it is also taken out of the camera queue.
	/// </summary>
	public void ReleaseLiveLayer(FRenderLayer layer, bool destroy = false, bool removeFromCamera = true)
	{
		if (layer == null || !mLiveLayers.Remove(layer))
		{
			return;
		}
		if (removeFromCamera)
		{
			Futile.RemoveCurrentCameraRenderLayer(layer);
		}
		if (mCurrentLayer == layer)
		{
			mCurrentLayer = null;
		}
		layer.Clear();
		layer.mBoundNodes.Clear();
		layer.RemoveFromWorld();
		if (destroy)
		{
			layer.Destroy();
			return;
		}
		if (layer is FRenderLayerSpriteAtlas)
		{
			mFreeSpriteLayers.Add((FRenderLayerSpriteAtlas)layer);
		}
		else if (layer is FRenderLayerGameObjects)
		{
			mFreeGameObjectLayers.Add((FRenderLayerGameObjects)layer);
		}
	}

	/// <summary>
	/// After a frame: layers not drawn in it are hidden, and sprite layers whose bound nodes have
	/// all left the stage (or that have none) go back to the pool; such nodes write their geometry
	/// anew when they come back.
	/// </summary>
	public void CleanUnRenderedLayers()
	{
		for (int i = mLiveLayers.Count - 1; i >= 0; i--)
		{
			FRenderLayer layer = mLiveLayers[i];
			if (layer.LastFrameRendered == Futile.RenderCounter)
			{
				continue;
			}
			if (layer.IsActive())
			{
				layer.RemoveFromWorld();
			}
			if (layer is FRenderLayerSpriteAtlas && !HasBoundNodeOnStage(layer))
			{
				ReleaseLiveLayer(layer, false, true);
			}
		}
	}

	protected static bool HasBoundNodeOnStage(FRenderLayer layer)
	{
		for (int i = 0; i < layer.mBoundNodes.Count; i++)
		{
			if (layer.mBoundNodes[i].OnStage)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Destroys the pooled layers.
	/// </summary>
	public void DestroyOldLayers()
	{
		for (int i = 0; i < mFreeSpriteLayers.Count; i++)
		{
			mFreeSpriteLayers[i].Destroy();
		}
		mFreeSpriteLayers.Clear();
		mFreeGameObjectLayers.Clear();
	}

	/// <summary>
	/// Layers drawing from atlases that were unloaded let go of their textures; they take them
	/// again when the atlas is loaded back and the layer is queued.
	/// </summary>
	public void UnlinkAtlases(List<FAtlas> atlases)
	{
		for (int i = 0; i < mLiveLayers.Count; i++)
		{
			FRenderLayerSpriteAtlas layer = mLiveLayers[i] as FRenderLayerSpriteAtlas;
			if (layer != null && atlases.Contains(layer.Atlas))
			{
				layer.UnlinkAtlas();
			}
		}
		for (int i = 0; i < mFreeSpriteLayers.Count; i++)
		{
			if (atlases.Contains(mFreeSpriteLayers[i].Atlas))
			{
				mFreeSpriteLayers[i].UnlinkAtlas();
			}
		}
	}

	/// <summary>
	/// Points every layer at its atlas's current texture.
	/// </summary>
	public void UpdateLayerTextures()
	{
		for (int i = 0; i < mLiveLayers.Count; i++)
		{
			mLiveLayers[i].UpdateTextureIfNeeded();
		}
	}

	/// <summary>
	/// Brings the meshes of the layers changed after they were drawn up to date.
	/// </summary>
	public void Update()
	{
		for (int i = 0; i < mLiveLayers.Count; i++)
		{
			mLiveLayers[i].UpdateLayerMeshIfNeeded();
		}
	}

	/// <summary>
	/// Places the layers' parent object by the stage's transform.
	/// </summary>
	public void UpdateLayerTransforms()
	{
		FMatrix matrix = mStage.ScreenConcatenatedMatrix;
		Transform parent = LayerParent;
		float z = Futile.Instance != null ? Futile.Instance.GOZValue : 0f;
		parent.position = new Vector3(matrix.tx, matrix.ty, z);
		parent.localScale = new Vector3(matrix.GetScaleX(), matrix.GetScaleY(), 1f);
		parent.rotation = Quaternion.Euler(0f, 0f, matrix.GetRotation() * Mathf.Rad2Deg);
	}

	/// <summary>
	/// Destroys every layer, when the stage leaves Futile.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < mLiveLayers.Count; i++)
		{
			Futile.RemoveCurrentCameraRenderLayer(mLiveLayers[i]);
			mLiveLayers[i].Destroy();
		}
		mLiveLayers.Clear();
		DestroyOldLayers();
		mCurrentLayer = null;
		if (mStageObject != null)
		{
			Object.Destroy(mStageObject);
			mStageObject = null;
		}
	}

	public void DumpRenderLayers()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendFormat("Stage {0}: {1} live layers, {2} pooled\n", mStage.Name, mLiveLayers.Count, mFreeSpriteLayers.Count + mFreeGameObjectLayers.Count);
		for (int i = 0; i < mLiveLayers.Count; i++)
		{
			sb.AppendLine("   " + mLiveLayers[i]);
		}
		Debug.Log(sb.ToString());
	}
}
