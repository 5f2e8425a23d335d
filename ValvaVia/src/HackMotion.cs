/*
 * Moves the object back and forth along its current forward axis, with total travel of Distance.
 */
using UnityEngine;

public class HackMotion : MonoBehaviour
{
	public float Distance = 1.0f;
	protected Vector3 StartPos;
	protected float Offset;
	
	void Start ()
	{
		StartPos = gameObject.transform.position;
		// A random phase from 0 to 2 radians keeps several instances from moving in step.
		Offset = FRandom.Generic.RangeFloat(0.0f, 2.0f);
	}
	
	void Update ()
	{
		gameObject.transform.position = StartPos + (0.5f*Distance)*gameObject.transform.forward * Mathf.Sin(Offset + Time.realtimeSinceStartup);
	}
}
