// Stand-in for the Unity engine: Rigidbody, a holder of its settings (simulates nothing; forces
// move nothing).
namespace UnityEngine
{
	/// <summary>
	/// Forces, torque and Sleep are ignored, unlike Unity, where physics moves the body.
	/// </summary>
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public float maxAngularVelocity { get; set; } = 7f;
		public Vector3 worldCenterOfMass { get { return transform.position; } }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
		}

		public void Sleep()
		{
		}
	}
}
