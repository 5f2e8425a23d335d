/*
 * Holds the random ranges for a room's persistent flicker cycle. The private constructor means
 * instances come only from the static factory, which sets every minimum to at least zero and every
 * maximum to at least its minimum.
 */
using System;

public class FRoomFlickerInfo
{
	private const float cMinDuration = 0f;
	private const int cMinPulses = 0;

	public string Name { get; protected set; }
	public float LongOnMin { get; protected set; }
	public float LongOnMax { get; protected set; }
	public int MinShortPulses { get; protected set; }
	public int MaxShortPulses { get; protected set; }
	public float ShortOffMin { get; protected set; }
	public float ShortOffMax { get; protected set; }
	public float ShortOnMin { get; protected set; }
	public float ShortOnMax { get; protected set; }
	public float LongOffMin { get; protected set; }
	public float LongOffMax { get; protected set; }

	private FRoomFlickerInfo() { }

	/// <summary>
	/// E.g. longOnMin -1 and longOnMax -3 give 0 and 0; minShortPulses 4 and maxShortPulses 2 give
	/// 4 and 4.
	/// </summary>
	public static FRoomFlickerInfo CreateRoomFlickerInfo( string name, float longOnMin, float longOnMax, int minShortPulses, int maxShortPulses, float shortOffMin, float shortOffMax, float shortOnMin, float shortOnMax, float longOffMin, float longOffMax )
	{
		FRoomFlickerInfo info = new FRoomFlickerInfo()
		{
			Name = name,
			LongOnMin = Math.Max( cMinDuration, longOnMin ),
		};
		// Each maximum is compared against its minimum after that minimum has been clamped, so the
		// minimum must be assigned first.
		info.LongOnMax = Math.Max( info.LongOnMin, longOnMax );
		info.MinShortPulses = Math.Max( cMinPulses, minShortPulses );
		info.MaxShortPulses = Math.Max( info.MinShortPulses, maxShortPulses );
		info.ShortOffMin = Math.Max( cMinDuration, shortOffMin );
		info.ShortOffMax = Math.Max( info.ShortOffMin, shortOffMax );
		info.ShortOnMin = Math.Max( cMinDuration, shortOnMin );
		info.ShortOnMax = Math.Max( info.ShortOnMin, shortOnMax );
		info.LongOffMin = Math.Max( cMinDuration, longOffMin );
		info.LongOffMax = Math.Max( info.LongOffMin, longOffMax );

		return info;
	}
}
