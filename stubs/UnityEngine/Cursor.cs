// Stand-in for the Unity engine: Cursor; keeps what is set.
namespace UnityEngine
{
	public class Cursor
	{
		public static bool visible { get; set; } = true;

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}
}
