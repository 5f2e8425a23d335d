// Stand-in for the Unity engine: SkinnedMeshRenderer, a holder of mesh and bones (skins nothing).
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }

		// Nothing is posed, so the baked mesh is the shared mesh's geometry.
		public void BakeMesh(Mesh mesh)
		{
			mesh.Clear();
			if (sharedMesh == null)
				return;
			mesh.vertices = sharedMesh.vertices;
			mesh.normals = sharedMesh.normals;
			mesh.tangents = sharedMesh.tangents;
			mesh.uv = sharedMesh.uv;
			mesh.uv2 = sharedMesh.uv2;
			mesh.colors = sharedMesh.colors;
			mesh.triangles = sharedMesh.triangles;
		}
	}
}
