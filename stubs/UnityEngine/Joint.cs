// Stand-in for the Unity engine: Joint, a holder of the body it connects to.
namespace UnityEngine
{
	public class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }
	}
}
