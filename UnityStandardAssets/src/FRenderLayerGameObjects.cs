using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A layer of FGameObjectNodes: their own objects are drawn, so the layer only moves them onto the
/// camera layer being drawn and gives their materials the render queue of its depth (plus
/// HackDepthOffset), the node colour and the additive tint.
/// </summary>
public class FRenderLayerGameObjects : FRenderLayer
{
	protected List<FGameObjectNode> mNodes = new List<FGameObjectNode>();
	protected bool mActive;

	public int HackDepthOffset;

	public int RenderQueue
	{
		get { return cBaseRenderQueue + mDepth + HackDepthOffset; }
	}

	public void Add(FGameObjectNode node, Color color, Color additiveTintColor)
	{
		if (!mNodes.Contains(node))
		{
			mNodes.Add(node);
		}
		node.SetMaterialMisc(RenderQueue, color, additiveTintColor, mCameraLayer);
	}

	protected override void ApplyDepth()
	{
		for (int i = 0; i < mNodes.Count; i++)
		{
			mNodes[i].SetMaterialRenderQueue(RenderQueue);
		}
	}

	public override void SetCameraLayer(int cameraLayer)
	{
		base.SetCameraLayer(cameraLayer);
		for (int i = 0; i < mNodes.Count; i++)
		{
			mNodes[i].SetCameraLayer(cameraLayer);
		}
	}

	public override bool IsActive()
	{
		return mActive;
	}

	public override void AddToWorld()
	{
		mActive = true;
	}

	public override void RemoveFromWorld()
	{
		mActive = false;
	}

	public override void Clear()
	{
		base.Clear();
		mNodes.Clear();
	}
}
