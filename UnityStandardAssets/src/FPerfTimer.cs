/*
 * Times from construction with a stopwatch, building labelled messages for the time since the last
 * split and for the total time.
 */
using UnityEngine;

public class FPerfTimer
{
	public FPerfTimer(bool warning)
	{
		mWarning = warning;
		mStopwatch = System.Diagnostics.Stopwatch.StartNew();		
	}
	
	public void LogSplit(string splitName)
	{
		var elapsedTime = mStopwatch.Elapsed.TotalSeconds - mLastSplitTime;
		string message = splitName + ": " + elapsedTime;
		// Marks where the next split starts; the first split starts at construction, since this
		// begins at zero.
		mLastSplitTime = mStopwatch.Elapsed.TotalSeconds;
	}

	public void LogTotal(string totalName)
	{
		var elapsedTime = mStopwatch.Elapsed.TotalSeconds;
		string message = totalName + ": " + elapsedTime;
	}

	protected System.Diagnostics.Stopwatch mStopwatch;
	protected double mLastSplitTime;

	// no warnings if false
	protected bool mWarning;
}
