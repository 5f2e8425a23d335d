using System;

/// <summary>
/// Seeded random source (xorshift128): the same seed always gives the same sequence. The Range
/// calls draw through NextRaw, so a subclass that logs NextInt/NextUInt32 does not log them twice.
/// </summary>
public class FRandom
{
	public static FRandom Generic = new FRandom(Environment.TickCount);

	protected uint mX;
	protected uint mY;
	protected uint mZ;
	protected uint mW;

	public FRandom(int seed)
	{
		mX = (uint)seed;
		mY = 362436069;
		mZ = 521288629;
		mW = 88675123;
		// Stir the seed so that close seeds do not start with close values
		for (int i = 0; i < 8; i++)
			NextRaw();
	}

	protected uint NextRaw()
	{
		uint t = mX ^ (mX << 11);
		mX = mY;
		mY = mZ;
		mZ = mW;
		mW = mW ^ (mW >> 19) ^ t ^ (t >> 8);
		return mW;
	}

	/// <summary>
	/// Uniform in [0, range), range > 0
	/// </summary>
	protected ulong NextBelow(ulong range)
	{
		ulong value = ((ulong)NextRaw() << 32) | NextRaw();
		return value % range;
	}

	public virtual uint NextUInt32()
	{
		return NextRaw();
	}

	/// <summary>
	/// Non-negative int
	/// </summary>
	public virtual int NextInt()
	{
		return (int)(NextRaw() >> 1);
	}

	public bool RandBool()
	{
		return (NextRaw() & 1) != 0;
	}

	public virtual uint RangeUInt(uint minInclusive, uint maxInclusive)
	{
		if (maxInclusive <= minInclusive)
			return minInclusive;
		return minInclusive + (uint)NextBelow((ulong)(maxInclusive - minInclusive) + 1);
	}

	public virtual int RangeInt(int minInclusive, int maxInclusive)
	{
		if (maxInclusive <= minInclusive)
			return minInclusive;
		return (int)(minInclusive + (long)NextBelow((ulong)((long)maxInclusive - minInclusive + 1)));
	}

	public virtual int RangeIntExclusive(int minInclusive, int maxExclusive)
	{
		if (maxExclusive <= minInclusive + 1)
			return minInclusive;
		return (int)(minInclusive + (long)NextBelow((ulong)((long)maxExclusive - minInclusive)));
	}

	public virtual uint RangeUInt(uint minInclusive, uint maxInclusive, string infoString)
	{
		return RangeUInt(minInclusive, maxInclusive);
	}

	public virtual int RangeInt(int minInclusive, int maxInclusive, string infoString)
	{
		return RangeInt(minInclusive, maxInclusive);
	}

	public virtual int RangeIntExclusive(int minInclusive, int maxExclusive, string infoString)
	{
		return RangeIntExclusive(minInclusive, maxExclusive);
	}

	/// <summary>
	/// Both ends inclusive
	/// </summary>
	public virtual float RangeFloat(float min, float max)
	{
		return min + (max - min) * (float)((double)NextRaw() / uint.MaxValue);
	}

	/// <summary>
	/// Both ends inclusive
	/// </summary>
	public virtual double RangeDouble(double min, double max)
	{
		return min + (max - min) * (NextBelow(1UL << 53) / (double)((1UL << 53) - 1));
	}
}
