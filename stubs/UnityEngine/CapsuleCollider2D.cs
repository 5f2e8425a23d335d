// Stand-in for the Unity engine: CapsuleCollider2D, a holder of its capsule.
namespace UnityEngine
{
	public class CapsuleCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = new Vector2(0.5f, 1f);
		public CapsuleDirection2D direction { get; set; }
	}
}
