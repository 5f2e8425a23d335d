/*
 * Stores an ordered list of 3D waypoints, with index-based editing, sentinel lookups, Manhattan
 * length and savegame persistence. FirstWaypoint, LastWaypoint and GetWaypoint return
 * Vector3.negativeInfinity rather than throwing when there is no such waypoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[SaveVersion(0)]
public class FPath : ISaveRef
{
	/// <summary>
	/// Returns the live list, so edits made through it change the path. After LoadInternal, a list
	/// fetched earlier no longer belongs to the path.
	/// </summary>
	public List<Vector3> Waypoints{get{return mWaypoints;}}
    protected List<Vector3> mWaypoints = new List<Vector3>();
	
	public int NumberWaypoints{get{return mWaypoints.Count;}}
	public Vector3 FirstWaypoint{get{return mWaypoints.Count > 0 ? mWaypoints[0] : Vector3.negativeInfinity;}}
	public Vector3 LastWaypoint{get{return mWaypoints.Count > 0 ? mWaypoints[mWaypoints.Count-1] : Vector3.negativeInfinity;}}

	public FPath()
	{
		
	}

	public void AddWaypoints(List<Vector3> waypoints)
    {
        for(int i=0; i<waypoints.Count; ++i)
        {
            mWaypoints.Add(waypoints[i]);
        }
    }

    public void AddWaypoint(Vector3 waypoint)
	{
		mWaypoints.Add(waypoint);
	}

    public void InsertWaypoint(int index, Vector3 waypoint)
	{
		mWaypoints.Insert(index, waypoint);
	}
	
    /// <summary>
    /// A negative index counts from the end. With 5 waypoints, -1 removes index 4, and -7 clamps to
    /// 0 and removes the first. An empty list or an index at or past Count throws.
    /// </summary>
    public void RemoveWaypoint(int index)
	{
		if(index < 0)
		{
			index = Mathf.Max(0, mWaypoints.Count + index);
		}

		mWaypoints.RemoveAt(index);
	}

	public void Clear()
	{
		mWaypoints.Clear();
	}

    public Vector3 GetWaypoint(int index)
	{
		if(index < 0 || index >= mWaypoints.Count)
		{
			return Vector3.negativeInfinity;
		}

		return mWaypoints[index];
	}

	public static float ManhattanDistanceBetween(Vector3 a, Vector3 b)
	{
		return Math.Abs(b.x - a.x) + Math.Abs(b.y - a.y) + Math.Abs(b.z - a.z);
	}

	public float CalculateLength()
	{
		if(mWaypoints.Count <= 1)
		{
			return 0.0f;
		}

		float length = 0.0f;
		for(int i=0; i<mWaypoints.Count-1; ++i)
		{
			length += ManhattanDistanceBetween(mWaypoints[i], mWaypoints[i+1]);
		}

		return length;
	}

	public void SaveInternal(FSavegameWriter writer)
	{
		writer.Write(mWaypoints);
	}

	public void LoadInternal(FSavegameReader reader)
	{
		mWaypoints = reader.ReadVector3List();

	}
}
