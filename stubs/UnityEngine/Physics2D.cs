// Stand-in for the Unity engine: Physics2D, a world where queries find no hits.
namespace UnityEngine
{
	public class Physics2D
	{
		public static Collider2D[] OverlapPointAll(Vector2 point)
		{
			return new Collider2D[0];
		}
	}
}
