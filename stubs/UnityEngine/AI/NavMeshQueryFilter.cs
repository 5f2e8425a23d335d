// Stand-in for the Unity engine: AI.NavMeshQueryFilter.
namespace UnityEngine.AI
{
	public struct NavMeshQueryFilter
	{
		public int agentTypeID { get; set; }
		public int areaMask { get; set; }
	}
}
