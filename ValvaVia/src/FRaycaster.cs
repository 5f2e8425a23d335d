/*
 * Casts a ray from a screen point through a camera supplied by the GetCamera delegate and collects
 * every collider hit on the chosen layers. Each hit is wrapped in an FRaycastResult, and the list
 * is sorted nearest first unless Sort is off. GOResults then holds the hit objects in the same
 * order. Subclasses can change how the lists are cleared and how objects are added.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FRaycastResult : IComparable<FRaycastResult>
{
    public float Distance;
    public Collider Collider;

    public FRaycastResult(RaycastHit hit)
    {
        Distance = hit.distance;
        Collider = hit.collider;
    }

    /// <summary>
    /// Orders by distance ascending, which is the order List.Sort gives in GetHits.
    /// </summary>
    public int CompareTo(FRaycastResult other)
    {
        return Distance.CompareTo(other.Distance);
    }
}

public class FRaycaster
{
    protected RaycastHit[] mHits;
    protected Ray mRay;
    protected int mLayerMask;

    protected List<FRaycastResult> mRaycastResults = new List<FRaycastResult>();
    public List<FRaycastResult> RaycastResults { get { return mRaycastResults; } }

    protected List<GameObject> mGOResults = new List<GameObject>();
    public List<GameObject> GOResults { get { return mGOResults; } }
	
	public int LayerMask { get { return mLayerMask; }  set { mLayerMask = value; } }

	protected bool mSort = true;
	public bool Sort { get { return mSort; }  set { mSort = value; } }

    public Func<Camera> GetCamera;

    public FRaycaster(int layerMask)
    {
        mLayerMask = layerMask;
    }

    protected virtual void ClearLists()
    {
        mRaycastResults.Clear();
        mGOResults.Clear();
    }

    protected virtual void AddGameObjectResult(GameObject go)
    {
        mGOResults.Add(go);
    }

    public void GetHits(Vector3 screenPoint)
    {
        // Lists are cleared first, so a missing camera leaves both empty instead of holding the
        // previous hits.
        ClearLists();

        if (GetCamera == null)
        {
            return;
        }

        var camera = GetCamera();

        if (camera == null)
        {
            return;
        }

        Ray ray = camera.ScreenPointToRay(screenPoint);
		
        // Hits farther than 1000 units are not reported.
        mHits = Physics.RaycastAll(ray, 1000, mLayerMask );

		foreach (var hit in mHits)
		{
			mRaycastResults.Add(new FRaycastResult(hit));
		}
		
		if(mSort)
		{
        	mRaycastResults.Sort();
		}
		
		for (int i = 0; i < mRaycastResults.Count; ++i)
		{
			AddGameObjectResult(mRaycastResults[i].Collider.gameObject);	
		}
    }
}
