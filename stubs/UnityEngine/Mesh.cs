// Stand-in for the Unity engine: Mesh, a holder of geometry arrays.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		int[] mTriangles = new int[0];

		/// <summary>
		/// The array getters here return the stored arrays, not copies as Unity does.
		/// </summary>
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public int subMeshCount { get; set; } = 1;

		public int[] triangles
		{
			get { return (int[])mTriangles.Clone(); }
			set { mTriangles = value != null ? (int[])value.Clone() : new int[0]; }
		}

		// Channels 0 and 1 are uv and uv2.
		public void SetUVs(int channel, List<Vector2> uvs)
		{
			SetUVs(channel, uvs.ConvertAll(v => new Vector4(v.x, v.y, 0f, 0f)));
		}

		public void SetUVs(int channel, List<Vector4> uvs)
		{
			Vector2[] uv2D = uvs.ConvertAll(v => new Vector2(v.x, v.y)).ToArray();
			switch (channel)
			{
				case 0: uv = uv2D; break;
				case 1: uv2 = uv2D; break;
			}
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			// This replaces the whole index list, whereas Unity sets only the given submesh.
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
