// Stand-in for the Unity engine: Collision, the data of a contact (physics makes none).
namespace UnityEngine
{
	public class Collision
	{
		public Collider collider { get; internal set; }
		public Vector3 impulse { get; internal set; }
		public Vector3 relativeVelocity { get; internal set; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}
}
