using UnityEngine;

/// <summary>
/// This class allows you to spawn an effect whenever an entity collides with this object.
/// </summary>
public class FSpawnEffectOnTriggerCollide : MonoBehaviour
{
	#region Member Variables
	public string ImpactFXName = null;		// the name of the impact effect to spawn when this object collides with another.

	// component reference
	protected Collider mCollider = null;
	#endregion // Member Variables

	#region MonoBehavior Functions
	// Use this for initialization
	public void Start()
	{
		mCollider = GetComponent<Collider>();
	}

	/// <summary>
	/// Raises the trigger enter event.
	/// </summary>
	/// <param name="collider">Collider.</param>
	private void OnTriggerEnter(Collider collider)
	{		
		if(mCollider == null)
		{
			return;
		}

		// Uses this object's axis-aligned bounds, not its exact shape; if the other centre is
		// already inside them, that centre itself is returned.
		Vector3 impactPoint = mCollider.ClosestPointOnBounds(collider.bounds.center);

		FImpactEffect effect = FImpactEffectManager.GetImpactEffect(ImpactFXName);
		// No effect found for ImpactFXName means nothing spawns.
		if(effect == null)
		{
			return;
		}

		// spawn our effect
		effect.SpawnAtPosition(impactPoint);
	}
	#endregion // MonoBehavior Functions
}
