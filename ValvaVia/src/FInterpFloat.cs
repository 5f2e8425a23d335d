/*
 * Stores a previous and a current float so a value can be blended between steps: Set changes the
 * current value, Advance copies it to the previous one, and GetInterpolated blends them.
 */
using UnityEngine;

public class FInterpFloat
{
	protected float mLast;

	protected float mCurrent;

	public float Current
	{
		get
		{
			return mCurrent;
		}
		set
		{
			mCurrent = value;
		}
	}

	public float Last
	{
		get
		{
			return mLast;
		}
	}

	public FInterpFloat()
	{
	}

	public FInterpFloat(float last, float current)
	{
		mLast = last;
		mCurrent = current;
	}

	public float GetInterpolated(float t)
	{
		// Mathf.Lerp clamps t to 0..1; last 2, current 6 and t 0.25 give 3.
		return Mathf.Lerp(mLast, mCurrent, t);
	}

	public void SetImmediate(float v)
	{
		mLast = v;
		mCurrent = v;
	}

	public void Set(float v)
	{
		mCurrent = v;
	}

	public void Advance()
	{
		mLast = mCurrent;
	}
}
