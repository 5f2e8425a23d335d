// Stand-in for the Unity engine: CircleCollider2D, a holder of its circle.
namespace UnityEngine
{
	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
	}
}
