// Stand-in for the Unity engine: Terrain, a holder of its terrain data. No scene of the stand-in
// holds a terrain, so there is no active one.
namespace UnityEngine
{
	public class Terrain : Behaviour
	{
		public static Terrain activeTerrain { get { return null; } }

		public TerrainData terrainData { get; set; }
	}
}
