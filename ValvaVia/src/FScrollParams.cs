/*
 * Holds three plain values for scrolling: a minimum speed, a maximum speed, and an acceleration.
 */
using UnityEngine;


public struct FScrollParams
{
    public FScrollParams(float minSpeed, float maxSpeed, float acceleration)
    {
        MinSpeed = minSpeed;
        MaxSpeed = maxSpeed;
        Acceleration = acceleration;
    }

    public float MinSpeed;
    public float MaxSpeed;
    public float Acceleration;
}
