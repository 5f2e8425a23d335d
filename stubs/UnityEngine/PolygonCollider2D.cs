// Stand-in for the Unity engine: PolygonCollider2D, a holder of its paths (points is path 0).
using System.Collections.Generic;

namespace UnityEngine
{
	public class PolygonCollider2D : Collider2D
	{
		List<Vector2[]> mPaths = new List<Vector2[]> { new Vector2[0] };

		public int pathCount
		{
			get { return mPaths.Count; }
			set
			{
				while (mPaths.Count > value)
					mPaths.RemoveAt(mPaths.Count - 1);
				while (mPaths.Count < value)
					mPaths.Add(new Vector2[0]);
			}
		}

		public Vector2[] points
		{
			get { return mPaths.Count > 0 ? GetPath(0) : new Vector2[0]; }
			set { pathCount = System.Math.Max(pathCount, 1); SetPath(0, value); }
		}

		public Vector2[] GetPath(int index)
		{
			return (Vector2[])mPaths[index].Clone();
		}

		public void SetPath(int index, Vector2[] points)
		{
			mPaths[index] = points != null ? (Vector2[])points.Clone() : new Vector2[0];
		}
	}
}
