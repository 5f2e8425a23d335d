// Stand-in for the Unity engine: RectTransform, a transform with anchors.
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		internal RectTransform() { }

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
	}
}
