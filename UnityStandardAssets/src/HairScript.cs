/*
 * Pushes this rigidbody against its parent's movement each frame, so it trails behind the parent.
 */
using UnityEngine;

public class HairScript : MonoBehaviour {

	Vector3 parentPosLastFrame = Vector3.zero;
	Transform thisParent;
	Rigidbody thisRigidbody;

	void Start(){
		
	}

	void Awake(){
		thisParent = transform.parent;
		thisRigidbody = transform.GetComponent<Rigidbody>();
	}


	void Update () {
		// Example: parent moving +0.1 on x gives force (-10, 0, 0).
		thisRigidbody.AddForce((parentPosLastFrame - thisParent.position)*100);
		parentPosLastFrame = thisParent.position;
	}
}
