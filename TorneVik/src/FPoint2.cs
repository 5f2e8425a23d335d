/*
 * An integer grid coordinate on the x and z axes, with value equality, arithmetic, row-major ID
 * conversion and distance helpers. The sentinel invalid holds int.MinValue in both fields and
 * equals min. IsInvalid checks only x, while both ManhattanDistanceTo overloads return
 * int.MaxValue for the sentinel. FPoint2Comparer lets hash-based collections use the struct's own
 * Equals and GetHashCode.
 */
using System;
using System.Collections.Generic;

[Serializable]
public struct FPoint2
{
	public static FPoint2 zero = new FPoint2(0,0);
	public static FPoint2 invalid = new FPoint2(int.MinValue, int.MinValue);
	public static FPoint2 min = new FPoint2(int.MinValue, int.MinValue);
	public static FPoint2 max = new FPoint2(int.MaxValue, int.MaxValue);

	public int x;	
	public int z;

	public float Magnitude { get { return (float)System.Math.Sqrt((double)(x*x + z*z)); } }

	public FPoint2(int newX, int newZ)
	{
		x = newX;
		z = newZ;
	}

	public FPoint2(FPoint2 p)
	{
		x = p.x;
		z = p.z;
	}

	public void Set(int newX, int newZ)
	{
		x = newX;
		z = newZ;
	}

	/// <summary>
	/// Mirrored points collide: (1, 2) and (2, 1) both hash to 3, and Equals is what still tells
	/// them apart.
	/// </summary>
	public override int GetHashCode()
	{
		// IMPORTANT! Code that uses the hash of an FPoint2 will break if
		// x^z becomes invalid!
		return x ^ z;
	}

	public static FPoint2 operator +(FPoint2 p1, FPoint2 p2)
	{
		return new FPoint2(p1.x + p2.x, p1.z + p2.z);
	}

	public static FPoint2 operator -(FPoint2 p1, FPoint2 p2)
	{
		return new FPoint2(p1.x - p2.x, p1.z - p2.z);
	}

	public static FPoint2 operator *(FPoint2 p1, int v)
	{
		return new FPoint2(p1.x * v, p1.z * v);
	}

	public static FPoint2 operator *(int v, FPoint2 p1)
	{
		return new FPoint2(p1.x * v, p1.z * v);
	}

	/// <summary>
	/// Index 0 maps to x and 1 maps to z; any other index throws ArgumentOutOfRangeException.
	/// </summary>
	public int this[int index]
	{
	  get
	  {
		if (index == 0) return x;
		if (index == 1) return z;
		throw new ArgumentOutOfRangeException();
	  }
	  set
	  {
		if (index == 0) { x = value; return; }
		if (index == 1) { z = value; return; }
		throw new ArgumentOutOfRangeException();
	  }
	}

	public override bool Equals(System.Object o)
	{
		if(o == null) return false;
		if(o.GetType() != typeof(FPoint2)) return false;

		return Equals((FPoint2)o);
	}

	public bool Equals(FPoint2 p)
	{
		return (x == p.x) && (z == p.z);
	}

	public static bool operator ==(FPoint2 p1, FPoint2 p2)
	{
		return (p1.x == p2.x) && (p1.z == p2.z);
	}

	public static bool operator !=(FPoint2 p1, FPoint2 p2)
	{
		return !(p1 == p2);
	}

	public void Zero()
	{
		x = 0;
		z = 0;
	}

	/// <summary>
	/// IDs are row-major: with xSize 10, the point (x 2, z 3) becomes 3 * 10 + 2 = 32, and
	/// SetFromID(32, 10) restores x 2, z 3.
	/// </summary>
	public int ConvertToID(int xSize)
	{
		return ((z * xSize) + x);
	}

	public void SetFromID(int id, int xSize)
	{
		x = id % xSize;
		z = id / xSize;
	}

	public void Invalidate()
	{
		x = int.MinValue;
		z = int.MinValue;
	}

	public bool IsInvalid
	{
		// Only x is compared, so a point with x at int.MinValue counts as invalid whatever z is.
		get { return (x == int.MinValue); }
	}

	public bool IsValid
	{
		get { return !IsInvalid; }
	}

	public float DistanceTo(FPoint2 p)
	{
		float a = (float)(p.x - x);
		float b = (float)(p.z - z);
		return (float)System.Math.Sqrt(a*a + b*b);
	}

	public int ManhattanDistanceTo(int px, int pz)
	{
		if (this == FPoint2.invalid) return int.MaxValue;

		int abx = px - x;
		if (abx < 0) abx = -abx;
		int aby = pz - z;
		if (aby < 0) aby = -aby;

		return abx + aby;
	}
	
	public int ManhattanDistanceTo(FPoint2 p)
	{
		if (p == FPoint2.invalid || this == FPoint2.invalid) return int.MaxValue;
		return ManhattanDistanceTo(p.x, p.z);
	}

	/// <summary>
	/// Returns the smaller of the two axis gaps: from (0, 0) to (3, 7) it gives 3.
	/// </summary>
	public int MinimumCardinalDistance(FPoint2 p)
	{
		int x = Math.Abs(p.x-this.x);
		int z = Math.Abs(p.z-this.z);
		if (x < z) return x;
		return z;
	}

	public override string ToString ()
	{
		return "[" + x + ", " + z +"]";
	}

	public string ToStringSimple()
	{
		return x.ToString() + ", " + z.ToString();
	}

	/// <summary>
	/// Appends the four edge neighbours in the order -x, +z, +x, -z, with no bounds or duplicate
	/// check.
	/// </summary>
	public void AddCardinalPoints(List<FPoint2> list)
	{
		list.Add(new FPoint2(x-1,z));
		list.Add(new FPoint2(x,z+1));
		list.Add(new FPoint2(x+1,z));
		list.Add(new FPoint2(x,z-1));

	}

	/// <summary>
	/// Midpoint of the points' bounding box, with half the extent truncated: (0, 0) and (5, 3) span
	/// 5 by 3, which gives (0 + 2, 0 + 1) = (2, 1).
	/// </summary>
	public static FPoint2 Center(IEnumerable<FPoint2> positions)
	{
		FPoint2 min = FPoint2.max;
		FPoint2 max = FPoint2.min;

		foreach(var p in positions)
		{
			min.x = Math.Min(min.x,p.x);
			min.z = Math.Min(min.z,p.z);
			max.x = Math.Max(max.x,p.x);
			max.z = Math.Max(max.z,p.z);
		}

		return new FPoint2((((max.x - min.x) / 2 ) + min.x),(((max.z - min.z) / 2 ) + min.z));
	}

	public static FPoint2 Parse(string text)
	{
		// Splits on commas only. int.TryParse's default style allows surrounding spaces, so "3, 4"
		// parses, while any other number of pieces or a non-integer piece returns the invalid
		// sentinel.
		var words = text.Split(new char[]{','});
		if(words.Length != 2) return invalid;
		int x;
		if(!int.TryParse(words[0], out x)) return invalid;
		int y;
		if(!int.TryParse(words[1], out y)) return invalid;
		return new FPoint2(x,y);
	}
}

public class FPoint2Comparer : IEqualityComparer<FPoint2>
{
    public bool Equals(FPoint2 a, FPoint2 b)
    {
        return a.Equals(b);
    }

    public int GetHashCode(FPoint2 a)
    {
        return a.GetHashCode();
    }
}
