// Stand-in for the Unity engine: MeshTopology.
namespace UnityEngine
{
	public enum MeshTopology
	{
		Lines = 3,
	}
}
