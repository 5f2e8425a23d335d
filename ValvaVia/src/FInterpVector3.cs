/*
 * Holds a previous and a current Vector3 for blending between steps: Set moves only the current
 * value, Advance copies it into the previous one, and SetImmediate sets both.
 */
using UnityEngine;

[SaveVersion(0)]
public class FInterpVector3
{
	protected Vector3 mLast;
	protected Vector3 mCurrent;

	public Vector3 Last
	{
		get { return mLast; }
	}

	public Vector3 Current
	{
		get { return mCurrent; }
		set { mCurrent = value; }
	}

	public float x
	{
		get { return Current.x; }
		set { mCurrent.x = value; }
	}

	public float y
	{
		get { return Current.y; }
		set { mCurrent.y = value; }
	}

	public float z
	{
		get { return Current.z; }
		set { mCurrent.z = value; }
	}

	public FInterpVector3() { }

	public FInterpVector3(Vector3 last, Vector3 current)
	{
		mLast = last;
		mCurrent = current;
	}

	public Vector3 GetInterpolated(float t)
	{
		// With t 0.5, last (0,0,0) and current (2,0,0), this returns (1,0,0); t is clamped to
		// 0..1.
		return Vector3.Lerp(mLast, mCurrent, t);
	}

	public void SetImmediate(Vector3 v)
	{
		mLast = v;
		mCurrent = v;
	}

	public void Set(Vector3 v)
	{
		mCurrent = v;
	}

	public void Advance()
	{
		mLast = mCurrent;
	}

	public void Save(FBinWriter writer)
	{
		writer.Write(mCurrent);
	}

	public bool Load(FBinReader reader)
	{
		mCurrent = reader.ReadVector3();
		// Only the current value is saved, so a loaded value starts with no blend.
		mLast = mCurrent;
		return true;
	}
}
