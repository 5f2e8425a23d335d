// Stand-in for the Unity engine: BoxCollider2D, a holder of its box.
namespace UnityEngine
{
	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
	}
}
