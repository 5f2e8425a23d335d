// Stand-in for the Unity engine: MeshCollider, a holder of its mesh.
namespace UnityEngine
{
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
	}
}
