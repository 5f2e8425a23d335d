/*
 * Keeps at most one named area root of the pregame scene active, and shows Scene only while an
 * area is. The static ActivateArea records the requested name even before an instance exists.
 * Start then replays that name after hiding everything, and DeactivateAll forgets it.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPregameSceneManager : MonoBehaviour
{
	public List<GameObject> AreaRoots = new List<GameObject>();
	public GameObject Scene;

	protected static FPregameSceneManager mInstance = null;
	public static FPregameSceneManager Instance { get { return mInstance; } }

	protected GameObject mActiveArea;
	
	//
	public void Start()
	{
		mInstance = this;


		// The name is copied before DeactivateAll because DeactivateAll resets
		// mLastRequestedAreaName to null.
		string areaName = "";
		if (!string.IsNullOrEmpty(mLastRequestedAreaName))
		{
			areaName = mLastRequestedAreaName;
		}

		DeactivateAll();
		if (!string.IsNullOrEmpty(areaName))
		{
			ActivateArea(areaName);
		}
	}

	//
	public static void DeactivateAll()
	{
		mLastRequestedAreaName = null;
		
		if (Instance == null || Instance.AreaRoots == null)
			return;
		
		for (int i = 0; i < Instance.AreaRoots.Count; i++)
		{
			if (Instance.AreaRoots[i] == null)
				continue;
			Instance.AreaRoots[i].SetActive(false);
		}
		Instance.mActiveArea = null;
		
		if (Instance.Scene != null)
		{
			Instance.Scene.SetActive(false);
		}
	}

	//
	static protected string mLastRequestedAreaName = null;
	
	//
	public static void ActivateArea(string name)
	{
		mLastRequestedAreaName = name;
		
		if (Instance != null)
		{
			Instance.ActivateAreaInternal(name);
		}
	}
	
	//
	protected void ActivateAreaInternal(string name)
	{
		// Asking for the area that is already active returns early and leaves it untouched.
		if (mActiveArea != null)
		{
			if (mActiveArea.name == name)
			{
				return;
			}
		}
		if (mActiveArea != null)
		{
			mActiveArea.SetActive(false);
		}
		
		// An unknown name leaves no area active, which also hides Scene below.
		GameObject root = FindArea(name);
		if (root != null)
		{
			root.SetActive(true);
			mActiveArea = root;
		}
		else
		{
			mActiveArea = null;
		}

		// if no area is active, turn the scene off
		if (Instance.Scene != null)
		{
			if (mActiveArea == null)
			{
				Instance.Scene.SetActive(false);
			}
			else 
			{
				Instance.Scene.SetActive(true);
			}
		}
	}
	
	//
	public GameObject FindArea(string name)
	{
		// The first root whose name matches is returned, so a later root with the same name is
		// never found. Null entries are skipped.
		for (int i = 0; i < AreaRoots.Count; i++)
		{
			if (AreaRoots[i] == null) continue;
			if (AreaRoots[i].name == name)
			{
				return AreaRoots[i];
			}
		}
		return null;
	}
	
	//
	public void OnDestroy()
	{
		// With the instance cleared, the static calls skip the scene work, but ActivateArea still
		// stores the name for the next Start.
		mInstance = null;
	}	
}
