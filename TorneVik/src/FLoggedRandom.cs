/*
 * Extends FRandom so that each overridden draw is also reported. Each override calls the base
 * method, then passes a message and the drawn value to the delegate that matches the value's type.
 * Messages start with SyncLabel and include the bounds for the integer draws. Float and double
 * draws log only the method name.
 */
using System;

public class FLoggedRandom : FRandom
{
	protected Action<string, int> LogInt;
	protected Action<string, uint> LogUint;
	protected Action<string, float> LogFloat;
	protected Action<string, double> LogDouble;

	public string SyncLabel = "FLoggedRandom";

	/// <summary>
	/// The label passed here replaces the default SyncLabel, and the four delegates are stored as
	/// given and called on every draw.
	/// </summary>
	public FLoggedRandom(int seed, string label, Action<string, int> logInt, Action<string, uint> logUint, Action<string, float> logFloat, Action<string, double> logDouble) : base(seed)
	{
		SyncLabel = label;
		LogInt = logInt;
		LogUint = logUint;
		LogFloat = logFloat;
		LogDouble = logDouble;
	}

	
	public override uint RangeUInt(uint minInclusive, uint maxInclusive)
	{
		uint ret = base.RangeUInt(minInclusive, maxInclusive);
		LogUint(SyncLabel + " RangeUInt [" + minInclusive + ", " + maxInclusive + "]", ret);
		return ret;
	}


	public override int RangeInt(int minInclusive, int maxInclusive)
	{
		int ret = base.RangeInt(minInclusive, maxInclusive);
		LogInt(SyncLabel + " RangeInt + [" + minInclusive + ", " + maxInclusive + "]", ret);
		return ret;
	}


	public override int RangeIntExclusive(int minInclusive, int maxExclusive)
	{
		int ret = base.RangeIntExclusive(minInclusive, maxExclusive);
		LogInt(SyncLabel + " RangeIntExclusive [" + minInclusive + ", " + maxExclusive + ")", ret);
		return ret;
	}


	public override uint RangeUInt(uint minInclusive, uint maxInclusive, string infoString)
	{
		// Overloads that take infoString draw through the base overload without it and only append
		// the info text to the message, after " -- ".
		uint ret = base.RangeUInt(minInclusive, maxInclusive);
		LogUint(SyncLabel + " RangeUInt [" + minInclusive + ", " + maxInclusive + "] -- " + infoString, ret);
		return ret;
	}


	public override int RangeInt(int minInclusive, int maxInclusive, string infoString)
	{
		int ret = base.RangeInt(minInclusive, maxInclusive);
		LogInt(SyncLabel + " RangeInt + [" + minInclusive + ", " + maxInclusive + "] -- " + infoString, ret);
		return ret;
	}


	public override int RangeIntExclusive(int minInclusive, int maxExclusive, string infoString)
	{
		int ret = base.RangeIntExclusive(minInclusive, maxExclusive);
		LogInt(SyncLabel + " RangeIntExclusive [" + minInclusive + ", " + maxExclusive + ") -- " + infoString, ret);
		return ret;
	}


	public override float RangeFloat(float min, float max)
	{
		float ret = base.RangeFloat(min, max);
		LogFloat(SyncLabel + " RangeFloat", ret);
		return ret;
	}


	public override double RangeDouble(double min, double max)
	{
		double ret = base.RangeDouble(min, max);
		LogDouble(SyncLabel + " RangeDouble", ret);
		return ret;
	}


	/// <summary>
	/// NextInt and NextUInt32 log just the method name and the drawn value.
	/// </summary>
	public override int NextInt()
	{
		int ret = base.NextInt();
		LogInt(SyncLabel + " NextInt", ret);
		return ret;
	}


	public override uint NextUInt32()
	{
		uint ret = base.NextUInt32();
		LogUint(SyncLabel + " NextUInt32", ret);
		return ret;
	}
}
