using System;
using System.Diagnostics;
using System.Threading;

/// <summary>
/// Very quick, remember to call Thread.Sleep or some delay after constructing the object to get more accurate results for the first usage of the class
/// </summary>
public class FHighPerfTimer 
{
	private long startTime;
	private long stopTime;
	private long current;
	private long freq;

	public FHighPerfTimer() 
	{
		startTime = 0L;
		stopTime = 0L;
		freq = Stopwatch.Frequency;
	}

	/// <summary>
	/// For convenient construction on one line (e.g. when assigning to a variable or passing into a parameter)
	/// </summary>
	public static FHighPerfTimer CreateAndStart()
	{
		FHighPerfTimer timer = new FHighPerfTimer();
		timer.Start();
		return timer;
	}

	// Sleep briefly, since the very first call tends to be not very accurate
	public void Start() 
	{
		// Gives up the rest of the time slice so the start stamp is less likely to be split by a
		// context switch.
		Thread.Sleep(0);
		GetNow(out startTime);
	}


	public void Stop() 
	{
		GetNow(out stopTime);
	}


	/// <summary>
	/// Reads the live clock and does not need Stop. Ticks divided by Frequency gives seconds, and
	/// the result is truncated toward zero.
	/// </summary>
	public long CurrentDurationMilliLong
	{
		get
		{
			GetNow(out current);
			return (long)((((double)((current - startTime))) / (double)freq)*1000.0);
		}
	}

	/// <summary>
	/// These properties use stopTime, so they are only meaningful after Stop. Before that, stopTime
	/// is 0 or left over from an earlier run. For example, 25,000 ticks at 10,000,000 per second is
	/// 0.0025 s.
	/// </summary>
	public double Duration
	{
		get
		{
			double diff = stopTime - startTime;
			double freq2 = this.freq;
			return (double)diff/freq2;
		}
	}

	public double DurationMilli
	{
		get
		{
			return (((double)(stopTime - startTime)) / (double)freq)*1000.0;
		}
	}

	public double DurationMicro
	{
		get
		{
			return (((double)(stopTime - startTime)) / (double)freq)*1000000.0;
		}
	}

	public long DurationMilliLong
	{
		get
		{
			return (long)((((double)((stopTime - startTime))) / (double)freq)*1000.0);
		}
	}

	public string DisplayStringInMS
	{
		get
		{
			return ((((double)(stopTime - startTime)) / (double)freq)*1000.0).ToString() + " ms.";
		}
	}

	public string DisplayStringInMSRounded
	{
		get
		{
			// Rounded to 3 decimals, which is whole microseconds.
			return Math.Round((((double)(stopTime - startTime)) / (double)freq)*1000.0, 3).ToString() + " ms.";
		}
	}


	protected void GetNow(out long value)
	{
		value = Stopwatch.GetTimestamp();
	}
}
