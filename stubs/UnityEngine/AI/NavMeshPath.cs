// Stand-in for the Unity engine: AI.NavMeshPath, the corners and status of a path.
using UnityEngine;

namespace UnityEngine.AI
{
	public class NavMeshPath
	{
		public Vector3[] corners { get; private set; } = new Vector3[0];
		public NavMeshPathStatus status { get; private set; } = NavMeshPathStatus.PathInvalid;

		internal void Clear()
		{
			corners = new Vector3[0];
			status = NavMeshPathStatus.PathInvalid;
		}
	}
}
