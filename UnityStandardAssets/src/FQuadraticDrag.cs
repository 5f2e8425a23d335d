using UnityEngine;

public class FQuadraticDrag : MonoBehaviour 
{
	public float Drag = 0.0f;

	// Apply quadratic drag to object
	public void FixedUpdate()
	{
		Rigidbody rb = base.GetComponent<Rigidbody>();
		
		// determine velocity
		float velMagSqr = rb.velocity.sqrMagnitude;
		// Very slow objects are skipped, which also avoids dividing by a near-zero speed.
		if(velMagSqr < FUtil.Epsilon) 
			return;
		// Unit vector against the motion.
		Vector3 newV =  -1.0f / Mathf.Sqrt(velMagSqr) * rb.velocity;

		// apply the amount of drag
		Vector3 force = Drag * velMagSqr * newV;
		rb.AddForce(force);
	}
}
