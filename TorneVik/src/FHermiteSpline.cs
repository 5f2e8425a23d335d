/*
 * Chains FHermiteCurve segments into one spline over absolute time. Each Set method rebuilds both
 * lists: one curve for each pair of adjacent keys, and mTimes holding each segment's end time
 * relative to mStartTime. GetCurveAndParam maps an absolute time to a segment and a local
 * parameter in [0,1], and the Evaluate methods hand that parameter to the chosen curve. BinWrite
 * and BinRead save and restore curves, times and start time without the keys.
 */
using System;
using System.Collections.Generic;

public class FHermiteSpline<T>
{
	protected List<FHermiteCurve<T>> mCurves = new List<FHermiteCurve<T>>();
	/// <summary>
	/// Entry i is curve i's end time minus mStartTime, so the list matches mCurves in length and
	/// must rise strictly. Its last entry is TotalTime.
	/// </summary>
	protected List<float> mTimes = new List<float>();
	
	protected float mStartTime;

	public ISplineHelper<T> Helper;

	public int CurveCount { get { return mCurves.Count; } }
	public float StartTime { get { return mStartTime; } }
	public float EndTime { get { return mStartTime + TotalTime; } }
	public float TotalTime
	{
		get
		{
			int leng = mTimes.Count - 1;
			if(leng < 0)
				return 0.0f;
			return mTimes[leng];
		}
	}

	public FHermiteSpline(ISplineHelper<T> helper)
	{
		Helper = helper;
	}

	// times are in absolute time
	// times and key sizes must be the same and at least 2

	public void SetTCB(T[] keys, float[] times, float[] tensions, float[] continuities, float[] biases, bool loopTangents)
	{
		mCurves.Clear();
		mTimes.Clear();

		if(keys.Length != times.Length || keys.Length != tensions.Length || keys.Length != continuities.Length || keys.Length != biases.Length)
			throw new ArgumentException("Input array lengths must match!");

		// duplicate 2 points, one less seg than keys
		int num = keys.Length + 2 - 3;

		// With two keys, each end key is duplicated as its own neighbour. For Catmull-Rom values
		// and keys more than epsilon apart in time, both tangents then equal endKey - startKey,
		// and the curve is a straight line.
		if(num == 1)
		{
			// 1 seg
			FHermiteCurve<T> curve = FHermiteCurve<T>.MakeTCB(Helper, keys[0], keys[0], keys[1], keys[1], times[0], times[0], times[1], times[1],
				tensions[0], continuities[0], biases[0], tensions[1], continuities[1], biases[1]);
			mCurves.Add(curve);
		}
		else
		{
			// normal case
			int head, tail;
			// Chooses the outer neighbours of the first and last segments. Without looping, the
			// first and last keys act as their own neighbours. With looping and 4 keys (num=3),
			// keys[2] is used before the first segment and keys[1] after the last.
			if(loopTangents)
			{
				head = num - 1;
				tail = 1;
			}
			else
			{
				head = 0;
				tail = num;
			}

			FHermiteCurve<T> curve = FHermiteCurve<T>.MakeTCB(Helper, keys[head], keys[0+0], keys[0+1], keys[0+2], times[head], times[0+0], times[0+1], times[0+2],
				tensions[0+0], continuities[0+0], biases[0+0], tensions[0+1], continuities[0+1], biases[0+1]);
			mCurves.Add(curve);

			// Interior segment i uses keys i-1 through i+2 and the TCB values of keys i and i+1.
			for(int i=1;i<num-1;i++)
			{
				curve = FHermiteCurve<T>.MakeTCB(Helper, keys[i-1], keys[i+0], keys[i+1], keys[i+2], times[i-1], times[i+0], times[i+1], times[i+2],
					tensions[i+0], continuities[i+0], biases[i+0], tensions[i+1], continuities[i+1], biases[i+1]);
				mCurves.Add(curve);
			}

			int last = num - 1;
			curve = FHermiteCurve<T>.MakeTCB(Helper, keys[last-1], keys[last], keys[last+1], keys[tail], times[last-1], times[last], times[last+1], times[tail], 
				tensions[last], continuities[last], biases[last], tensions[last+1], continuities[last+1], biases[last+1]);
			mCurves.Add(curve);
		}

		// Times are stored relative to the first key. A segment that does not end later than the
		// one before it throws only after all curves have been built.
		mStartTime = times[0];
		for(int i=0;i<mCurves.Count;i++)
		{
			mTimes.Add(times[i+1]-mStartTime);

			// sanity checks
			if(i > 0 && mTimes[i] <= mTimes[i-1])
				throw new ArgumentException("Times must be monotonically increasing!");
		}
	}
	

	/// <summary>
	/// Creates a Catmull-Rom hermite spline, likely the best performance/quality trade-off for keyframe animation
	/// </summary>
	public static FHermiteSpline<T> CreateCatmullRom(ISplineHelper<T> helper, T[] keys, float[] times, bool loopTangents)
	{
		FHermiteSpline<T> ret = new FHermiteSpline<T>(helper);
		ret.SetCatmullRom(keys, times, loopTangents);
		return ret;
	}

	/// <summary>
	/// Sets up a Catmull-Rom hermite spline, likely the best performance/quality trade-off for keyframe animation
	/// </summary>
	public void SetCatmullRom(T[] keys, float[] times, bool loopTangents)
	{
		mCurves.Clear();
		mTimes.Clear();

		if(keys.Length != times.Length)
			throw new ArgumentException("Input array lengths must match!");

		// duplicate 2 points, one less seg than keys
		int num = keys.Length + 2 - 3;

		// Uses the same segment layout as SetTCB, with zero tension, continuity and bias at every
		// key.
		if(num == 1)
		{
			// 1 seg
			FHermiteCurve<T> curve = FHermiteCurve<T>.MakeCatmullRom(Helper, keys[0], keys[0], keys[1], keys[1], times[0], times[0], times[1], times[1]);
			mCurves.Add(curve);
		}
		else
		{
			// normal case
			int head, tail;
			if(loopTangents)
			{
				head = num - 1;
				tail = 1;
			}
			else
			{
				head = 0;
				tail = num;
			}

			FHermiteCurve<T> curve = FHermiteCurve<T>.MakeCatmullRom(Helper, keys[head], keys[0+0], keys[0+1], keys[0+2], times[head], times[0+0], times[0+1], times[0+2]);
			mCurves.Add(curve);

			for(int i=1;i<num-1;i++)
			{
				curve = FHermiteCurve<T>.MakeCatmullRom(Helper, keys[i-1], keys[i+0], keys[i+1], keys[i+2], times[i-1], times[i+0], times[i+1], times[i+2]);
				mCurves.Add(curve);
			}

			int last = num - 1;
			curve = FHermiteCurve<T>.MakeCatmullRom(Helper, keys[last-1], keys[last], keys[last+1], keys[tail], times[last-1], times[last], times[last+1], times[tail]);
			mCurves.Add(curve);
		}

		mStartTime = times[0];
		for(int i=0;i<mCurves.Count;i++)
		{
			mTimes.Add(times[i+1]-mStartTime);

			// sanity checks
			if(i > 0 && mTimes[i] <= mTimes[i-1])
				throw new ArgumentException("Times must be monotonically increasing!");
		}
	}


	public void Set(T[] keys, float[] times, T[] inTangents, T[] outTangents)
	{
		mCurves.Clear();
		mTimes.Clear();

		if(keys.Length < 2)
			throw new ArgumentException("Need at least two keys");

		if(keys.Length != times.Length || keys.Length != inTangents.Length || keys.Length != outTangents.Length)
			throw new ArgumentException("Input array lengths must match!");

		int num = keys.Length - 1; // one less seg than keys
		for(int i=0;i<num;i++)
		{
			// Tangents here are per unit of time, so each one is multiplied by the segment's
			// duration to give the per-parameter tangent the curve expects. For example, 2 units/s
			// over 0.5 s becomes 1.
			float deltaT = times[i+1] - times[i];
			FHermiteCurve<T> curve = new FHermiteCurve<T>(Helper, keys[i+0], keys[i+1], 
				Helper.MultiplyScalar(deltaT, outTangents[i+0]),
				Helper.MultiplyScalar(deltaT, inTangents[i+1]));
			mCurves.Add(curve);
		}

		mStartTime = times[0];
		for(int i=0;i<mCurves.Count;i++)
		{
			mTimes.Add(times[i+1]-mStartTime);

			// sanity checks
			if(i > 0 && mTimes[i] <= mTimes[i-1])
				throw new ArgumentException("Times must be monotonically increasing!");
		}
	}

	// ha - this binary search is pretty useless for the typical catmull-rom splines since there are so few segments (but interpolation can be used across multiple cycles with time)
	public FHermiteCurve<T> GetCurveAndParam(float time, out float param)
	{
		time -= mStartTime;

		// Stays at the last curve when the search finds no match, which is the case for times past
		// the end.
		int index = mCurves.Count - 1;
		
		// binary search for proper curve
		int lo = 0;
		int hi = mTimes.Count - 1;
		// Finds the index i where mTimes[i-1] < time <= mTimes[i], or i==0 when time <= mTimes[0].
		// Example: mTimes [1,3] and time 2. At i=0 the test 2<=1 fails, so lo=1. At i=1 both tests
		// pass, so index is 1.
		while (lo <= hi) 
		{
			int i = (lo + hi) / 2;
			if(time <= mTimes[i])
			{
				if(i == 0 || time > mTimes[i-1])
				{
					index = i;
					break;
				}
				else
					hi = i - 1;
			}
			else
				lo = i + 1;
		}

		float t;
		// The first curve starts at relative time 0.
		if(index == 0) // first point
			t = 0.0f;
		else
			t = mTimes[index-1];

		float deltaT = mTimes[index] - t;

		// Clamping maps times before the start to parameter 0 and times after the end to 1. In the
		// example above, (2-1)/(3-1) gives 0.5.
		param = FMath.Clamp01((time - t)/deltaT);
		return mCurves[index];
	}


	public T Evaluate(float time)
	{
		float param;
		return GetCurveAndParam(time, out param).Evaluate(param);
	}


	/// <summary>
	/// Returns the derivative with respect to the curve parameter, not with respect to time.
	/// </summary>
	public T EvaluateTangent(float time)
	{
		float param;
		return GetCurveAndParam(time, out param).EvaluateTangent(param);
	}


	public T EvaluateSecondDerivative(float time)
	{
		float param;
		return GetCurveAndParam(time, out param).EvaluateSecondDerivative(param);
	}


	public void BinWrite(FBinWriter writer)
	{
		// Layout is the curve count, then each curve's four coefficients followed by its end time,
		// then the start time. BinRead reads in this same order.
		writer.Write(mCurves.Count);
		for(int i=0;i<mCurves.Count;i++)
		{
			mCurves[i].BinWrite(writer);
			writer.Write(mTimes[i]);
		}
		writer.Write(mStartTime);
	}


	public void BinRead(FBinReader reader)
	{
		mCurves.Clear();
		mTimes.Clear();
		int leng = reader.ReadInt();
		for(int i=0;i<leng;i++)
		{
			// New curves take this spline's Helper, so Helper must already be set before reading.
			FHermiteCurve<T> curve = new FHermiteCurve<T>(Helper);
			curve.BinRead(reader);
			mCurves.Add(curve);
			float time = reader.ReadFloat();
			mTimes.Add(time);
		}
		mStartTime = reader.ReadFloat();
	}

	/// <summary>
	/// Returns the first key of this spline
	/// </summary>
	public T GetFirstKey()
	{
		// The first coefficient of the first curve is that curve's start key.
		return mCurves[0].Controls[0];
	}


	/// <summary>
	/// Slow, should cache if necessary
	/// </summary>
	public T GetLastKey()
	{
		// Summing the four coefficients gives the curve's value at parameter 1, which is its end
		// key.
		FHermiteCurve<T> curve = mCurves[mCurves.Count-1];
		T last = default(T);
		for(int i=0;i<4;i++)
			last = Helper.Add(last, curve.Controls[i]);
		return last;
	}
}
