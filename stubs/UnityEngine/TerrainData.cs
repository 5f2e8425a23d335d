// Stand-in for the Unity engine: TerrainData, a flat heightmap (no heights are ever set) of the
// engine's default size and resolution.
namespace UnityEngine
{
	public class TerrainData : Object
	{
		public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
		public int heightmapWidth { get { return 513; } }
		public int heightmapHeight { get { return 513; } }

		public Vector3 heightmapScale
		{
			get { return new Vector3(size.x / (heightmapWidth - 1), size.y, size.z / (heightmapHeight - 1)); }
		}

		public float GetHeight(int x, int y)
		{
			return 0f;
		}

		public Vector3 GetInterpolatedNormal(float x, float y)
		{
			return Vector3.up;
		}
	}
}
