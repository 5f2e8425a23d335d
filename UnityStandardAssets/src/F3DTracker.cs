/*
 * Keeps a node's render layers, child trackers and registered depths so that each layer's material
 * gets a Unity render queue value. RegisterDepth collects depth values on a top tracker.
 * GetLocalDepth sorts them when needed and maps a depth to its sorted position. UpdateDepth writes
 * that value into each layer's unique material. Recycling runs in a fixed order: PrepForRecycle
 * queues the children, Recycling takes reused ones off the queue, and CleanUnRecycled destroys the
 * game objects that remain. Font trackers registered per label report dynamic font texture
 * rebuilds, and destroying the tracker destroys render layers down its child tree once.
 */
using UnityEngine;
using System.Collections.Generic;

public class F3DTracker : MonoBehaviour 
{
	public bool Recycle = false;
	public List<int> RegisteredDepths = new List<int>();
	public List<F3DTracker> ChildTrackers = new List<F3DTracker>();
	/// <summary>
	/// Children queued by PrepForRecycle; any still listed when CleanUnRecycled runs have their
	/// game objects destroyed.
	/// </summary>
	public List<F3DTracker> ToRecycle =new List<F3DTracker> ();
	
	public List<UnityEngine.GameObject> RenderObjects = new List<UnityEngine.GameObject> ();
	public List<FRenderLayerSpriteAtlas> RenderLayers = new List<FRenderLayerSpriteAtlas> ();

	public int FutileDepth = 0;
	/// <summary>
	/// Tracker whose registered depths set this one's render queue; UpdateDepth reads it without a
	/// null check, so it must be set before UpdateDepths runs on this tracker.
	/// </summary>
	public F3DTracker TopTracker;
	public int OffsetDepth = 0;
	public int LocalDepth = 0;
	
	public List<int> RecycleAddress = new List<int> ();

	public List<int> LastRecycleAddress = new List<int> ();

	/// <summary>
	/// Clears depths and font trackers so the next pass registers them again, and queues every
	/// child, which callers then claim through Recycling before CleanUnRecycled.
	/// </summary>
	public void PrepForRecycle()
	{
		Recycle = true;

		RegisteredDepths.Clear ();
		FontTrackers.Clear ();
		ToRecycle.AddRange(ChildTrackers);
	}

	public void Recycling(F3DTracker tracker)
	{
		ToRecycle.Remove (tracker);
	}

	public void CleanUnRecycled()
	{
		try
		{
			for(int i = 0; i < ToRecycle.Count; i++)
			{
				var tracker = ToRecycle[i];
				if(tracker == this)
				{
					continue;
				}
				// Unity's overloaded equality also treats destroyed objects as null here, so those
				// are only dropped from ChildTrackers.
				if(tracker == null || tracker.gameObject == null)
				{
					ChildTrackers.Remove (tracker);
						
					continue;
				}
				
				ChildTrackers.Remove (tracker);
				Object.Destroy(tracker.gameObject);
			}
		}
		finally
		{
			// Runs even if a Destroy call throws, so the next recycle pass starts with an empty
			// queue.
			ToRecycle.Clear ();
		}
	}

	public void Start()
	{
		if (TopTracker != null) 
		{
			UpdateDepth();
		}

	}

	/// <summary>
	/// Returns the first child whose address matches, but returns null if that match has no render
	/// layers instead of searching further.
	/// </summary>
	public F3DTracker FindMatchingExistingTracker(FNode toMatch)
	{
		for(int i = 0; i < ChildTrackers.Count; i++)
		{

		    var tracker = ChildTrackers[i];

			var matched = toMatch.HasSameRecycleSignature(tracker.RecycleAddress);
			if(matched)
			{
				toMatch.HasSameRecycleSignature(tracker.RecycleAddress);
				if(tracker.RenderLayers.Count == 0)
				{
					return null;
				}
				return tracker;
			}
		}
		return null;
	}

	public void SetRecycleAddress(List<int> address)
	{
		LastRecycleAddress = RecycleAddress;
		// Stores a copy, so later edits to the caller's list do not change this tracker's address.
		RecycleAddress = new List<int> (address);
	}

	void OnDestroy()
	{
		RecursiveClearRenderLayers (this);
	}

	/// <summary>
	/// Set once layers are destroyed, so a tracker reachable from several parents is cleared only
	/// once.
	/// </summary>
	private bool RenderLayersDestroyed = false;

	/// <summary>
	/// Depth-first: the flag is set before recursing, so a tracker already visited stops the walk,
	/// and direct self-references are skipped.
	/// </summary>
	private void RecursiveClearRenderLayers(F3DTracker tracker)
	{
		if(tracker == null) return;
		if(tracker.RenderLayersDestroyed) return;

		for(int i = 0; i < tracker.RenderLayers.Count; ++i)
		{
			var layer = tracker.RenderLayers[i];
			if(layer != null) layer.Destroy();
		}

		tracker.RenderLayersDestroyed = true;

		for(int i = 0; i < tracker.ChildTrackers.Count; ++i)
		{
			var childTracker = tracker.ChildTrackers[i];
			if(childTracker != tracker)RecursiveClearRenderLayers(childTracker);
		}
	}
	
	/// <summary>
	/// Each child uses the same baseOffset but asks its own TopTracker for its depth.
	/// </summary>
	public void UpdateDepths(int baseOffset = 3000)
	{
		UpdateDepth(baseOffset);

		for(int i = 0; i < ChildTrackers.Count; ++i)
		{
			if(ChildTrackers[i] != null) ChildTrackers[i].UpdateDepth(baseOffset);
		}
	}

	
	private void UpdateDepth(int baseOffset = 3000)
	{
		LocalDepth = TopTracker.GetLocalDepth(FutileDepth, baseOffset);
		
		for(int i = 0; i < RenderLayers.Count; i++)
		{
			var layer = RenderLayers[i];
			if(layer == null) continue;
			
			var material = layer.GetUniqueMaterial();
			
			if(material != null)
			{
				material.renderQueue = LocalDepth;
			}
		}
	}
	
	class FontUpdateTracker
	{
		public FFont mFont;
		public int Size;
		public int LastVersion;
		public int LastGenericVersion;
		public int LastGlobalCounter;

		/// <summary>
		/// Last TextureRebuildCount seen for each font tracking entry.
		/// </summary>
		public Dictionary<FFont.UnityCharacterFontTracking, int> UpdateCounts = new Dictionary<FFont.UnityCharacterFontTracking, int>();

		/// <summary>
		/// Requests the frame's characters for each tracking entry, then reports a change if an
		/// entry is new or its rebuild count moved; non-dynamic fonts always report false.
		/// </summary>
		public bool CheckDirty(bool init = false)
		{
			var changes = false;

			if(!mFont.mIsDynamic)
			{
				return false;
			}

			for(int i = 0; i < mFont.mThisFontsTrackers.Count; i++)
			{
				var tracker = mFont.mThisFontsTrackers[i];
				mFont.PerFrameRequestCharacters(tracker);

				int updateCount;

				if(!UpdateCounts.TryGetValue(tracker, out updateCount))
				{
					UpdateCounts[tracker] = tracker.TextureRebuildCount;

					changes = true;
				}

				if(tracker.TextureRebuildCount != updateCount)
				{
					UpdateCounts[tracker] = tracker.TextureRebuildCount;
					changes = true;
				}
			}

			return changes;
		}

		public void RegisterCallbacksFor3DNodes()
		{
			for(int i = 0; i < mFont.mThisFontsTrackers.Count; i++)
			{
				mFont.mThisFontsTrackers[i].RegisterCallbacksFor3DNodes();
			}
		}
	}

	private List<FontUpdateTracker> FontTrackers = new List<FontUpdateTracker>();



	/// <summary>
	/// Because of the short-circuit OR, once one tracker reports a change the remaining trackers
	/// are not checked on this call.
	/// </summary>
	public bool CheckForFontAtlasChanges3()
	{
		bool changes = false;

		for(int i = 0; i < FontTrackers.Count; i++)
		{
			var tracker = FontTrackers[i];

			changes = changes || tracker.CheckDirty();
		}

		return changes;
	}

	public FRenderLayerSpriteAtlas GetFacetLayerByIndex(int index)
	{
		// An index at or past the end gives null.
		if(RenderLayers.Count > index)
		{
			return RenderLayers[index];
		}
		else
		{
			return null;
		}
	}

	public void AddRenderLayer(UnityEngine.GameObject renderObject, FRenderLayerSpriteAtlas renderLayer)
	{
		if(!RenderObjects.Contains(renderObject))
			RenderObjects.Add(renderObject);

		if(!RenderLayers.Contains(renderLayer))
			RenderLayers.Add(renderLayer);

		// Reparents the object under this tracker and moves it to the world origin.
		renderObject.transform.parent = this.transform;
		renderObject.transform.position = Vector3.zero;
	}

	private bool mDirty = false;

	/// <summary>
	/// A depth of zero is ignored; duplicates are kept, and a lookup matches the first of them.
	/// </summary>
	public void RegisterDepth(int futileDepth)
	{
		if(futileDepth == 0) return;

		RegisteredDepths.Add(futileDepth);
		mDirty = true;
	}

	public void RegisterTracker(F3DTracker tracker)
	{
		if(!ChildTrackers.Contains(tracker))
			ChildTrackers.Add(tracker);
	}

	public void RegisterLabel(FLabel label)
	{
		FontUpdateTracker fontTracker = new FontUpdateTracker();
		fontTracker.mFont = label.Font;
		fontTracker.LastGenericVersion = label.Font.CrossSizeAtlasVersion;
		fontTracker.LastVersion = label.Font.GetAlasVersion((int)label.PointSize);
		fontTracker.Size = (int)label.PointSize;

		fontTracker.CheckDirty(true);
		fontTracker.RegisterCallbacksFor3DNodes();

		FontTrackers.Add(fontTracker);
	}

	/// <summary>
	/// Example: depths {5,2,9} sort to {2,5,9}; with baseOffset 3000 and OffsetDepth 10, depth 5
	/// sits at index 1 and gives 3011, while an unregistered depth gives 100.
	/// </summary>
	public int GetLocalDepth(int futileDepth, int baseOffset)
	{
		if(mDirty)
		{
			mDirty = false;
			RegisteredDepths.Sort();
		}

		for(int i = 0; i < RegisteredDepths.Count; i++)
		{
			if(RegisteredDepths[i] == futileDepth)
			{
				return baseOffset + i + OffsetDepth;
			}
		}

		return 100;
	}

	/// <summary>
	/// Sets the value on this tracker's materials, then recurses into every non-null child other
	/// than itself.
	/// </summary>
	public void SetShaderValueUnique(string key, float value)
	{
		for(int i = 0; i < RenderLayers.Count; ++i)
		{
			var renderLayer = RenderLayers[i];
			if(renderLayer == null) continue;
			
			var material = renderLayer.GetUniqueMaterial();
			if(material != null)
			{
				material.SetFloat(key, value);
			}
		}

		for(int i = 0; i < ChildTrackers.Count; ++i)
		{
			var tracker = ChildTrackers[i];
			if(tracker != this && tracker != null) tracker.SetShaderValueUnique(key, value);
		}
	}
}
