using UnityEngine;

// Rotates an object continuously in local space.  Attach to any
// object you want to apply a rotation.
public class FRotateForever : MonoBehaviour
{
	public Vector3 RotationSpeed;

	// Update every frame.
	void Update()
	{
		// The speed is in degrees per second, so scaling by deltaTime keeps the spin independent
		// of frame rate.
		transform.Rotate(RotationSpeed * Time.deltaTime);
	}
}
