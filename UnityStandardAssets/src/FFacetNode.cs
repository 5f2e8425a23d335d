/*
 * Base for nodes that draw from an atlas element. It holds the element and shader, and keeps the
 * element's use count in step with stage membership: SetElement and the stage handlers count the
 * element while the node is on stage and release it on change or removal. Init sets the element, a
 * default shader and the vertex count, then calls HandleElementChanged for subclasses.
 */
using UnityEngine;

public class FFacetNode : FNode
{
	protected FAtlasElement mElement;

	protected FShader mShader;

	protected int mNumberOfVerticesNeeded;

	protected int LastAge;

	public FAtlasElement Element
	{
		get
		{
			return this.mElement;
		}
	}

	public string ElementName
	{
		get
		{
			if (this.Element == null)
			{
				return null;
			}
			return this.Element.Name;
		}
	}

	public FFacetNode() : base()
	{
	}

	public FFacetNode(string name) : base(name)
	{
	}

	public void SetElement(FAtlasElement newElement)
	{
		if (this.mElement == newElement)
		{
			return;
		}
		if (this.mElement == newElement)
		{
			return;
		}
		// The old element is released and the new one counted only while on stage; off-stage nodes
		// are counted later by HandleAddedToStage.
		if (this.mOnStage && this.mElement != null)
		{
			this.mElement.DecrementUseCount(base.Name);
		}
		this.mElement = newElement;
		if (this.mOnStage && this.mElement != null)
		{
			this.mElement.IncrementUseCount(base.Name);
		}
	}

	protected virtual void Init(FAtlasElement element, int numberOfVerticesNeeded)
	{
		this.SetElement(element);
		if (this.mShader == null)
		{
			this.mShader = FShader.DefaultShader;
		}
		this.mNumberOfVerticesNeeded = numberOfVerticesNeeded;
		this.HandleElementChanged();
	}

	public override void PopulateRenderLayer()
	{
	}

	public override void HandleAddedToStage()
	{
		// The !mOnStage check stops a repeated add from counting the element twice.
		if (this.mElement != null && !this.mOnStage)
		{
			this.mElement.IncrementUseCount(base.Name);
			if (F3DTrackerAtlasHelper.CurrentExternalAtlasTrackingItem != null)
			{
				F3DTrackerAtlasHelper.IncrementAtlas(this.mElement.Atlas);
			}
		}
		base.HandleAddedToStage();
	}

	public override void HandleRemovedFromStage()
	{
		if (this.mElement != null && this.mOnStage)
		{
			this.mElement.DecrementUseCount(base.Name);
		}
		base.HandleRemovedFromStage();
	}

	public virtual void HandleElementChanged()
	{
	}

	protected override void PrimeAtlas()
	{
		if (this.mElement != null)
		{
			this.mElement.Redraw();
		}
		base.PrimeAtlas();
	}

	protected bool DynamicElementUVsExpired()
	{
		// Returns true once for each change of the element's Age and records the new Age, so later
		// calls return false until Age changes again.
		if (this.mElement != null && this.mElement.Age != this.LastAge)
		{
			this.LastAge = this.mElement.Age;
			return true;
		}
		return false;
	}
}
