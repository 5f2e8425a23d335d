// Stand-in for the Unity engine: AI.NavMeshPathStatus.
namespace UnityEngine.AI
{
	public enum NavMeshPathStatus
	{
		PathInvalid,
	}
}
