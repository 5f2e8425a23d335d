/*
 * Pairs a float time with a two-dimensional velocity; it has no behavior.
 */
using UnityEngine;

public class FVelocityEntry
{
	public float Time;
	public Vector2 Velocity;
}
