/*
 * Spins its GameObject about the local Y axis at rotateSpeed degrees per second.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    public float rotateSpeed = 5f;

    void Update()
    {
        this.transform.Rotate(new Vector3(0, rotateSpeed * Time.deltaTime, 0));
    }
}
