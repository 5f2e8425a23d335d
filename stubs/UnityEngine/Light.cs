// Stand-in for the Unity engine: Light, a holder of its settings (lights nothing).
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
	}
}
