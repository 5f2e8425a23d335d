// Stand-in for the Unity engine: AI.NavMesh, an empty navigation mesh: no position lies on it and
// no path is found.
using UnityEngine;

namespace UnityEngine.AI
{
	public class NavMesh
	{
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter)
		{
			hit = new NavMeshHit();
			return false;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavMeshQueryFilter filter, NavMeshPath path)
		{
			path.Clear();
			return false;
		}
	}
}
