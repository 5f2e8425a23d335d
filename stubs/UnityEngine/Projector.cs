// Stand-in for the Unity engine: Projector, a holder of its settings (projects nothing).
namespace UnityEngine
{
	public class Projector : Behaviour
	{
		public Material material { get; set; }
		public float nearClipPlane { get; set; } = 0.1f;
		public float farClipPlane { get; set; } = 100f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 10f;
	}
}
