/*
 * Holds a time and a velocity vector as a plain record.
 */
using UnityEngine;

public class FWorldScrollVelocityEntry
{
    public float Time;
    public Vector3 Velocity;
}
