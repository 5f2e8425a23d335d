// Stand-in for the Unity engine: Gizmos, the editor's scene drawing (draws nothing).
namespace UnityEngine
{
	public class Gizmos
	{
		public static void DrawIcon(Vector3 center, string name)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}
	}
}
