// Stand-in for the Unity engine: AI.NavMeshHit.
using UnityEngine;

namespace UnityEngine.AI
{
	public struct NavMeshHit
	{
		public Vector3 position { get; internal set; }
	}
}
