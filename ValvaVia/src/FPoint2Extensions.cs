/*
 * Converts between integer FPoint2 points and float Unity vectors, reading an FPoint2's x and z
 * and rounding floats to integers.
 */
using UnityEngine;

public static class FPoint2Extensions
{
	public static Vector2 ToVector2( this FPoint2 fp2 )
	{
		return new Vector2( fp2.x, fp2.z );
	}

	public static FPoint2 ToFPoint2( this Vector2 v2 )
	{
		return new FPoint2 ( Mathf.RoundToInt( v2.x ), Mathf.RoundToInt( v2.y ) );
	}

	/// <summary>
	/// The Vector3 overload takes x and y and drops z.
	/// </summary>
	public static FPoint2 ToFPoint2( this Vector3 v3 )
	{
		return new FPoint2 ( Mathf.RoundToInt( v3.x ), Mathf.RoundToInt( v3.y ) );
	}
}
