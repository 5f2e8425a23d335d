using UnityEngine;

public class FParticleCollisionPlane : MonoBehaviour
{
	public Transform Plane;

	public void Awake()
	{
		// once we've been instantiated, make sure that our Plane detaches from 
		// anything else, and gets instanced

		if(Plane != null)
			Plane.parent = null;
	}

	// when object is destroyed, make sure children are destroyed
	public void OnDestroy()
	{
		// Because the plane is unparented it is not destroyed with this object, so it is destroyed
		// here.
		if(Plane == null)
			return;

		if(Plane.gameObject != null)
		{
			Object.Destroy(Plane.gameObject);
		}
		else 
		{
			Object.Destroy(Plane);
		}
	}
}
