/*
 * Holds a list of impact points and picks either any one at random or one that accepts a given hit
 * direction, returning null for an empty list.
 */
using System.Collections.Generic;
using UnityEngine;

public class FImpactPoints : MonoBehaviour
{
	public List<FImpactPoint> Points = new List<FImpactPoint>();

	public void Clear()
	{
		Points.Clear();
	}

	public FImpactPoint GetRandomPoint(FRandom random)
	{
		if (Points.Count <= 0)
		{
			return null;
		}
		return Points[random.RangeInt(0, Points.Count - 1)];
	}

	public FImpactPoint GetPointForDirection(Cardinal incomingDirection, FRandom random)
	{
		if (Points.Count <= 0)
		{
			return null;
		}
		int num = Points.Count - 1;
		// Scans from a random start with wraparound, visiting each point once; with 4 points and
		// start 2 it checks 2, 3, 0, 1 and returns null if none match.
		int num2 = random.RangeInt(0, num);
		int num3 = num2;
		do
		{
			FImpactPoint fImpactPoint = Points[num3];
			if (fImpactPoint.IsValidForDirection(incomingDirection))
			{
				return fImpactPoint;
			}
			num3++;
			if (num3 > num)
			{
				num3 = 0;
			}
		}
		while (num3 != num2);
		return null;
	}
}
