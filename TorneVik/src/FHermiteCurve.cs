/// <summary>
/// Holds one cubic segment as four polynomial coefficients over a parameter t in [0,1], and does
/// all arithmetic on T through an ISplineHelper. Set turns two keys and two tangents into
/// coefficients. SetTCB and SetCatmullRom first work out those tangents from the neighbouring keys
/// and times, then call Set. Evaluate and its two derivative methods read the coefficients, and
/// BinWrite/BinRead store and restore the coefficients directly, so a curve read back needs no
/// keys.
/// </summary>
public class FHermiteCurve<T>
{
	public ISplineHelper<T> Helper;

	/// <summary>
	/// Returns the live coefficient array, not a copy, so writes through it change the curve.
	/// </summary>
	public T[] Controls { get { return mControls; } }
	protected T[] mControls = new T[4]; // for performance, don't make these virtual

	public FHermiteCurve(ISplineHelper<T> helper)
	{
		Helper = helper;
	}


	public FHermiteCurve(ISplineHelper<T> helper, T startKey, T endKey, T startTan, T endTan) : this(helper)
	{
		Set(startKey, endKey, startTan, endTan);
	}


	public static FHermiteCurve<T> MakeTCB(ISplineHelper<T> helper, T previousKey, T startKey, T endKey, T nextKey, float previousT, float startT, float endT, float nextT,
		float startTension, float startContinuity, float startBias, float endTension, float endContinuity, float endBias)
	{
		FHermiteCurve<T> ret = new FHermiteCurve<T>(helper);
		ret.SetTCB(previousKey, startKey, endKey, nextKey, previousT, startT, endT, nextT, startTension, startContinuity, startBias, endTension, endContinuity, endBias);
		return ret;
	}

	/// <summary>
	/// Creates a Catmull-Rom hermite spline, likely the best performance/quality trade-off for keyframe animation
	/// </summary>
	public static FHermiteCurve<T> MakeCatmullRom(ISplineHelper<T> helper, T previousKey, T startKey, T endKey, T nextKey, float previousT, float startT, float endT, float nextT)
	{
		FHermiteCurve<T> ret = new FHermiteCurve<T>(helper);
		ret.SetCatmullRom(previousKey, startKey, endKey, nextKey, previousT, startT, endT, nextT);
		return ret;
	}


	public T Evaluate(float t)
	{
		// Horner form of c0 + c1*t + c2*t^2 + c3*t^3, so t=0 gives the start key and t=1 gives the
		// sum of all four coefficients, which Set makes equal to the end key.
		return Helper.Add(mControls[0], Helper.MultiplyScalar(t, Helper.Add(mControls[1], Helper.MultiplyScalar(t, Helper.Add(mControls[2], Helper.MultiplyScalar(t, mControls[3]))))));
	}


	public T EvaluateTangent(float t)
	{
		// First derivative with respect to t, c1 + 2*c2*t + 3*c3*t^2, so at t=0 it is the start
		// tangent.
		return Helper.Add(mControls[1], Helper.MultiplyScalar(t, Helper.Add(Helper.MultiplyScalar(2.0f, mControls[2]), Helper.MultiplyScalar(3.0f * t, mControls[3]))));
	}


	public T EvaluateSecondDerivative(float t)
	{
		return Helper.Add(Helper.MultiplyScalar(2.0f, mControls[2]), Helper.MultiplyScalar(6.0f * t, mControls[3]));
	}


	public void Set(T startKey, T endKey, T startTan, T endTan)
	{
		// Cubic Hermite coefficients: c2 = 3*delta - 2*startTan - endTan and c3 = -2*delta +
		// startTan + endTan, with tangents per unit of t rather than per unit of time. Example:
		// keys 0 and 1 with zero tangents give c2=3 and c3=-2, so Evaluate(0.5) = 0.75 - 0.25 =
		// 0.5.
		T deltaKey = Helper.Subtract(endKey, startKey);
		mControls[0] = startKey;
		mControls[1] = startTan;
		mControls[2] = Helper.Subtract(Helper.Subtract(Helper.MultiplyScalar(3.0f, deltaKey), Helper.MultiplyScalar(2.0f, startTan)), endTan);
		mControls[3] = Helper.Add(Helper.Add(Helper.MultiplyScalar(-2.0f, deltaKey), startTan), endTan);
	}
	

	public void SetTCB(T previousKey, T startKey, T endKey, T nextKey, float previousT, float startT, float endT, float nextT,
		               float startTension, float startContinuity, float startBias, float endTension, float endContinuity, float endBias)
	{
		T deltaKeyStart = Helper.Subtract(endKey, startKey);
		T deltaKeyPrev = Helper.Subtract(startKey, previousKey);
		float deltaTStart = endT - startT;  // may do some duplicate calculations here for same spline, but won't want to store deltaKey for next curve seg
		// Kochanek-Bartels weights: startChain scales the incoming difference startKey -
		// previousKey, and startInChain scales the outgoing difference endKey - startKey. With
		// tension, continuity and bias all zero, both weights are 0.5.
		float startChain = 0.5f*(1.0f - startTension)*(1.0f + startContinuity)*(1.0f + startBias);
		float startInChain = 0.5f*(1.0f - startTension)*(1.0f - startContinuity)*(1.0f - startBias);
		T startTangent = Helper.Add(Helper.MultiplyScalar(startInChain, deltaKeyStart), Helper.MultiplyScalar(startChain, deltaKeyPrev));
		float headMult;
		float headDeltaT = endT - previousT;
		// Rescales the tangent from the span previousT..endT to this segment's span as
		// 2*deltaTStart/headDeltaT. With times 0,1,2 this is 2*1/2 = 1. If the span is not above
		// epsilon, the tangent stays unscaled.
		if(headDeltaT > FMath.Epsilon)
			headMult = 2.0f*deltaTStart/headDeltaT;
		else
			headMult = 1.0f;
		startTangent = Helper.MultiplyScalar(headMult, startTangent);

		T deltaKeyNext = Helper.Subtract(nextKey, endKey);
		float endOutChain = 0.5f*(1.0f - endTension)*(1.0f - endContinuity)*(1.0f + endBias);
		float endChain = 0.5f*(1.0f - endTension)*(1.0f + endContinuity)*(1.0f - endBias);
		T endTangent = Helper.Add(Helper.MultiplyScalar(endChain, deltaKeyNext), Helper.MultiplyScalar(endOutChain, deltaKeyStart));
		float tailMult;
		float tailDeltaT = nextT - startT;
		if(tailDeltaT > FMath.Epsilon)
			tailMult = 2.0f*deltaTStart/tailDeltaT;
		else
			tailMult = 1.0f;
		endTangent = Helper.MultiplyScalar(tailMult, endTangent);

		Set(startKey, endKey, startTangent, endTangent);
	}


	public void SetCatmullRom(T previousKey, T startKey, T endKey, T nextKey, float previousT, float startT, float endT, float nextT)
	{
		// tense, cont, bias zero
		SetTCB(previousKey, startKey, endKey, nextKey, previousT, startT, endT, nextT, 0, 0, 0, 0, 0, 0);
	}
	

	/// <summary>
	/// Writes the four coefficients in index order through the helper, and BinRead reads them back
	/// in that order.
	/// </summary>
	public void BinWrite(FBinWriter writer)
	{
		for(int i=0;i<mControls.Length;i++)
			Helper.BinWrite(writer, mControls[i]);
	}
	

	public void BinRead(FBinReader reader)
	{
		for(int i=0;i<mControls.Length;i++)
			mControls[i] = Helper.BinRead(reader);
	}
}
