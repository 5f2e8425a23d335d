/*
 * Singleton that caps how many tracked debris objects exist at once. AddItem registers an object
 * and hooks RemoveItem to its destruction. Once the count exceeds the cap, the oldest items are
 * faded out and dropped from tracking. Update also destroys any tracked object below y = -500.
 * Every static call does nothing until Init has created the instance.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;


public class FDebrisTracker : MonoBehaviour
{
	/// <summary>
	/// The list keeps insertion order so the oldest item is first; the set makes duplicate checks
	/// fast. Both must be updated together.
	/// </summary>
	protected LinkedList<GameObject> mItems = new LinkedList<GameObject>();
    protected HashSet<GameObject> mItemSet = new HashSet<GameObject>();
	
	protected static FDebrisTracker mInstance;
	protected int mItemCap;

    protected const float cFadeTime = 0.2f;

    public static FDebrisTracker Instance { get { return mInstance; } }

	public static void Init(int itemCap)
	{
		GameObject go = new GameObject ("zzzDebrisTracker");
		mInstance = go.AddComponent<FDebrisTracker>();
		DontDestroyOnLoad (go);
		mInstance.mItemCap = itemCap;
	}

	public static void AddItem (GameObject item)
	{
		if (mInstance == null)
		{
			return;
		}

        // Repeated adds of the same object are ignored.
        if (mInstance.mItemSet.Contains(item))
        {
            return;
        }
		
		mInstance.mItems.AddLast (item);
        mInstance.mItemSet.Add(item);
        item.AddOnDestroyEvent(RemoveItem);
        mInstance.CheckCap();
	}

    public static void RemoveItem(GameObject item)
    {
        if (mInstance == null)
        {
            return;
        }

        mInstance.mItems.Remove(item); 
        mInstance.mItemSet.Remove(item);
        item.RemoveOnDestroyEvent(RemoveItem);
    }

    /// <summary>
    /// Fades or destroys each tracked item but does not itself empty the collections.
    /// </summary>
    public static void ClearAll(bool fadeOut)
	{
		if (mInstance == null)
		{
			return;
		}

		foreach(GameObject item in mInstance.mItems)
		{
            if(fadeOut)
            {
                item.FadeLifespan(0f, cFadeTime);
            }
            else
            {
                Destroy (item);
            }
		}
	}

	/// <summary>
	/// With a cap of 3, a fourth add fades the oldest item over cFadeTime and stops tracking it.
	/// </summary>
	protected void CheckCap()
	{
		while(mItems.Count > mItemCap)
		{
            GameObject item = mItems.First();
            if(item != null)
            {
                item.FadeLifespan(0f, cFadeTime);
            }
            mItemSet.Remove(mItems.First());
			mItems.RemoveFirst();
		}
	}

    /// <summary>
    /// Unhooks RemoveItem from items still alive; destroyed ones compare equal to null and are
    /// skipped.
    /// </summary>
    protected void OnDestroy()
    {
        foreach(GameObject item in mItems)
        {
            if(item == null)
            {
                continue;
            }
            item.RemoveOnDestroyEvent(RemoveItem);
        }        
    }

    void Update()
    {
        if(mInstance == null)
        {
            return;
        }

        // The list is allocated only on frames that have something to destroy.
        List<GameObject> removeList = null;
        foreach(GameObject item in mInstance.mItems)
        {
            if(item == null || item.transform.position.y >= -500f)
            {
                continue;
            }

            if(removeList == null)
            {
                removeList = new List<GameObject>();
            }

            removeList.Add(item);
        }

        if(removeList != null)
        {
            foreach(GameObject item in removeList)
            {
                Destroy(item);
            }
        }
    }
}
