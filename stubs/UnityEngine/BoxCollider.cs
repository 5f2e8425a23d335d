// Stand-in for the Unity engine: BoxCollider, a holder of its box.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override bool LocalBox(out Vector3 boxCenter, out Vector3 boxSize)
		{
			boxCenter = center;
			boxSize = size;
			return true;
		}
	}
}
