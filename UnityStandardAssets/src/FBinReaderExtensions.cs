/*
 * Extension readers that rebuild Unity value types from consecutive floats on an FBinReader, in
 * each type's component order, plus a counted Vector3 list reader for FSavegameReader.
 */
using System.Collections.Generic;
using UnityEngine;

public static class FBinReaderExtensions
{
	public static Vector2 ReadVector2(this FBinReader r)
	{
		float x = r.ReadFloat();
		float y = r.ReadFloat();

		return new Vector2(x, y);
	}

	public static Vector3 ReadVector3(this FBinReader r)
	{
		float x = r.ReadFloat();
		float y = r.ReadFloat();
		float z = r.ReadFloat();

		return new Vector3(x, y, z);
	}

	public static Vector4 ReadVector4(this FBinReader r)
	{
		float x = r.ReadFloat();
		float y = r.ReadFloat();
		float z = r.ReadFloat();
		float w = r.ReadFloat();

		return new Vector4(x, y, z, w);
	}

	public static Color ReadColor(this FBinReader r)
	{
		float r1 = r.ReadFloat();
		float g1 = r.ReadFloat();
		float b1 = r.ReadFloat();
		float a1 = r.ReadFloat();

		return new Color(r1, g1, b1, a1);
	}

	/// <summary>
	/// Unity's Quaternion constructor takes x, y, z, w, so the first float read becomes x and the
	/// fourth becomes w, whatever the local names say.
	/// </summary>
	public static Quaternion ReadQuaternion(this FBinReader r)
	{
		float a = r.ReadFloat();
		float x = r.ReadFloat();
		float y = r.ReadFloat();
		float z = r.ReadFloat();

		return new Quaternion(a, x, y, z);
	}
	
	/// <summary>
	/// Reads position (x, y) first, then size (width, height).
	/// </summary>
	public static Rect ReadRect(this FBinReader r)
	{
		Vector2 position = r.ReadVector2();
		Vector2 dimensions = r.ReadVector2();

		return new Rect(position, dimensions);
	}

    /// <summary>
    /// Expects an int count followed by that many Vector3 values; a zero or negative count yields
    /// an empty list and nothing more is read.
    /// </summary>
    public static List<Vector3> ReadVector3List(this FSavegameReader r)
    {
        int count = r.ReadInt();
        if (count <= 0)
        {
            return new List<Vector3>();
        }
        List<Vector3> ret = new List<Vector3>();
        for (int idx = 0; idx < count; idx++)
        {
            Vector3 vec = r.ReadVector3();
            ret.Add(vec);
        }
        return ret;
    }
}
