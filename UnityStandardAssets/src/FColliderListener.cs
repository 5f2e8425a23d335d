/*
 * Republishes collision-enter and trigger-enter messages as C# events; with no subscriber the
 * message is ignored.
 */
using System;
using UnityEngine;

public class FColliderListener : MonoBehaviour
{
    public event Action<Collision> CollisionEnter;
    public event Action<Collider> TriggerEnter;

    public void OnCollisionEnter(Collision collision)
    {
        if (CollisionEnter != null) CollisionEnter(collision);
    }

    public void OnTriggerEnter(Collider collider)
    {
        if (TriggerEnter != null) TriggerEnter(collider);
    }
}
