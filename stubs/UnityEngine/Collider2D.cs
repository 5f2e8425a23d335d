// Stand-in for the Unity engine: Collider2D, a holder of its offset.
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public Vector2 offset { get; set; }
	}
}
