using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Writes Unity values as floats, in the order FBinReaderExtensions reads them back.
/// </summary>
public static class FBinWriterExtensions
{
	public static void Write(this FBinWriter w, Vector3 v)
	{
		w.Write(v.x);
		w.Write(v.y);
		w.Write(v.z);
	}

	public static void Write(this FSavegameWriter w, Vector2 v)
	{
		w.Write(v.x);
		w.Write(v.y);
	}

	public static void Write(this FSavegameWriter w, Vector3 v)
	{
		w.Write(v.x);
		w.Write(v.y);
		w.Write(v.z);
	}

	public static void Write(this FSavegameWriter w, Vector4 v)
	{
		w.Write(v.x);
		w.Write(v.y);
		w.Write(v.z);
		w.Write(v.w);
	}

	public static void Write(this FSavegameWriter w, Color c)
	{
		w.Write(c.r);
		w.Write(c.g);
		w.Write(c.b);
		w.Write(c.a);
	}

	public static void Write(this FSavegameWriter w, Quaternion q)
	{
		w.Write(q.x);
		w.Write(q.y);
		w.Write(q.z);
		w.Write(q.w);
	}

	/// <summary>
	/// Position then size.
	/// </summary>
	public static void Write(this FSavegameWriter w, Rect r)
	{
		w.Write(r.position);
		w.Write(r.size);
	}

	/// <summary>
	/// The count, then each vector, as FBinReaderExtensions.ReadVector3List reads them.
	/// </summary>
	public static void Write(this FSavegameWriter w, List<Vector3> list)
	{
		w.Write(list.Count);
		for (int i = 0; i < list.Count; i++)
		{
			w.Write(list[i]);
		}
	}
}
