/*
 * Applies a one-time explosion when the component starts: destructibles within DestructibleRadius
 * are told about a blast with the full Radius and Force, then every non-kinematic rigidbody within
 * Radius gets Unity's explosion force. The component then removes itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class FExplosionForceInArea : MonoBehaviour {

    public float Radius = 10.0f;
    public float DestructibleRadius = 3.0f;
    public float Force = 300.0f;
    public float UpwardsModifier = 1.0f;


    // Use this for initialization
    public void Start()
    {
        var nearby = Physics.OverlapSphere(
            this.gameObject.transform.position, 
            DestructibleRadius);


        for (int i = 0; i < nearby.Length; i++) {
            // destructibles
            FDestructible destructible = nearby[i].gameObject.GetComponent<FDestructible>();
            if ( destructible != null)
            {
                destructible.NearbyExplosion(this.gameObject.transform.position, Radius, Force, false);
                continue;                
            }
        }

        // The second pass reuses the array variable with the larger Radius.
        nearby = Physics.OverlapSphere(
            this.gameObject.transform.position,
            Radius);


        HashSet<Rigidbody> setOfRigidBodies = new HashSet<Rigidbody>();

        for (int i = 0; i < nearby.Length; i++)
        {

            Rigidbody body = nearby[i].gameObject.GetComponentInParent<Rigidbody>();
            // A body with several child colliders is found once per collider, so the set makes
            // sure it is pushed only once.
            if (body == null || body.isKinematic || setOfRigidBodies.Contains(body))
            {
                continue;
            }
           
            setOfRigidBodies.Add(body);
            body.AddExplosionForce(Force, this.gameObject.transform.position, Radius, UpwardsModifier);
        }

        // Only this component is destroyed, not its GameObject.
        GameObject.Destroy(this);
    }
}
