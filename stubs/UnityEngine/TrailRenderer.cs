// Stand-in for the Unity engine: TrailRenderer, a holder of trail settings (draws nothing).
namespace UnityEngine
{
	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public bool autodestruct { get; set; }

		public void Clear()
		{
		}
	}
}
