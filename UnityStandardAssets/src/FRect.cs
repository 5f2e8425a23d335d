/*
 * Holds a rectangle on the XZ plane as Min and Max corners, and derives its four corners with y
 * set to zero.
 */
using UnityEngine;

public class FRect
{
	public Vector3 Min;
	public Vector3 Max;
	
	public FRect ()
	{
		Min = Vector3.zero;
		Max = Vector3.zero;
	}
	
	public FRect (Vector3 position, Vector3 size)
	{
		// Centers the box on position: position (4,1,6) with size (2,2,2) gives Min (3,0,5) and
		// Max (5,0,7).
		Min = position - size / 2;
		Min.y = 0;
		Max = position + size / 2;
		Max.y = 0;
	}
	
	// common points in Rect
	public Vector3 MinXMinZ { get { return Min; } }
	public Vector3 MinXMaxZ { get { return new Vector3(Min.x, 0, Max.z); } }
	public Vector3 MaxXMaxZ { get { return Max; } }
	public Vector3 MaxXMinZ { get { return new Vector3(Max.x, 0, Min.z); } }
}
