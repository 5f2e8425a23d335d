// Stand-in for the Unity engine: Mesh, a holder of geometry arrays.
namespace UnityEngine
{
	public class Mesh : Object
	{
		int[] mTriangles = new int[0];

		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];

		public int[] triangles
		{
			get { return (int[])mTriangles.Clone(); }
			set { mTriangles = value != null ? (int[])value.Clone() : new int[0]; }
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			this.triangles = triangles;
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
		{
			triangles = indices;
		}

		public void Clear()
		{
			vertices = new Vector3[0];
			normals = new Vector3[0];
			tangents = new Vector4[0];
			uv = new Vector2[0];
			uv2 = new Vector2[0];
			colors = new Color[0];
			mTriangles = new int[0];
		}

		public void MarkDynamic()
		{
		}
	}
}
