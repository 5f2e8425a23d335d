using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Collects every child rigidbody once in Awake; later SetKinematic calls only touch that list, so
/// rigidbodies added afterwards are not switched.
/// </summary>
public class FRagdollHelper : MonoBehaviour
{
	public bool StartKinematic = true;
	
    public List<Rigidbody> IgnoreRigidBodies;

	protected List<Rigidbody> mRigidBodies = new List<Rigidbody>();
	
	// Initialization
	public void Awake()
	{
		// Grab all child rigidbodies from this game object, ignoring any on
		// our black list.
		Rigidbody[] rigidbodies = gameObject.GetComponentsInChildren<Rigidbody>();
		if (rigidbodies == null)
			return;
		
		for (int i = 0; i < rigidbodies.Length; ++i)
		{
			Rigidbody rb = rigidbodies[i];
			// IgnoreRigidBodies must be non-null here, since Contains is called on it directly.
			if (!IgnoreRigidBodies.Contains(rb))
				mRigidBodies.Add(rb);
		}

		// Set to kinematic due to go.
		SetKinematic(StartKinematic);
	}

	/// <summary>
	/// True freezes the ragdoll under animation or transform control, false hands every collected
	/// body to physics.
	/// </summary>
	public void SetKinematic(bool kinematic)
	{
		for (int i = 0; i < mRigidBodies.Count; ++i)
			mRigidBodies[i].isKinematic = kinematic;
	}
}
