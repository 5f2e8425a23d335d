/*
 * Spins the object every frame by RotationSpeed degrees per second about its own local axes. The
 * game world's speed scales the turn, and a paused world stops it.
 */
using UnityEngine;

public class FRotateVisWorldSpeed : MonoBehaviour 
{
	public Vector3 RotationSpeed;
	
	public bool RandomizeStartRotation;
	
	// Use this for initialization
	void Start () 
	{
		if (RandomizeStartRotation)
		{
			// Only axes with a non-zero speed get a random start angle. With int arguments,
			// Random.Range returns a whole number from -360 to 359.
			Vector3 randomDir = new Vector3(RotationSpeed.x == 0 ? 0 : Random.Range(-360, 360),
			                                RotationSpeed.y == 0 ? 0 : Random.Range(-360, 360),
			                                RotationSpeed.z == 0 ? 0 : Random.Range(-360, 360));
			transform.Rotate(randomDir);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		float deltaSec = Time.deltaTime;
		if (FApp.World != null)
		{
			if (FApp.World.Paused)
			{
				return;
			}
			// With a speed of (0, 90, 0), GameSpeed 2 and a 0.02 s frame, the object turns 3.6
			// degrees about y. Without a world, the raw frame time is used.
			deltaSec *= FApp.World.GameSpeed;
		}
		
		transform.Rotate(RotationSpeed * deltaSec);
	}
}
