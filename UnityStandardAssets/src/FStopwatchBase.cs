using System;

#if UNITY_EDITOR || !UNITY_FLASH
using System.Diagnostics;
#endif
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Stopwatch which measures the amount of time different
/// sections of code take to run, and then display it at the
/// end.
/// </summary>
public class FCumulativeStopwatch
{
	private string mStopwatchName;
	private Stopwatch mStopwatch;
	private Dictionary<string, double> mCumulativeTimes;
	private double mCumulativeTime;
	
	public FCumulativeStopwatch(string name)
	{
		mStopwatchName = name;
		mStopwatch = new Stopwatch();
		mCumulativeTimes = new Dictionary<string, double>();
		mCumulativeTime = 0;
		
		mStopwatch.Start();
	}
	
	// add a new time interval
	[System.Diagnostics.Conditional("STOPWATCH")]
	public void AddTimingInterval(string str)
	{
		mStopwatch.Stop();
		
		double timeInterval = mStopwatch.Elapsed.TotalMilliseconds;
		mCumulativeTime += timeInterval;
		
		double curTime = 0;
		mCumulativeTimes.TryGetValue(str, out curTime);
		mCumulativeTimes[str] = curTime + timeInterval;
		
		mStopwatch.Reset();
		mStopwatch.Start();
	}
	
	[System.Diagnostics.Conditional("STOPWATCH")]
	public void Restart(string name)
	{
		mStopwatchName = name;
		mCumulativeTimes.Clear();
		mCumulativeTime = 0;
		
		mStopwatch.Reset();
		mStopwatch.Start();
	}
	
	public enum Sorting
	{
		cUnsorted,
		cAscending,
		cDescending
	}
	
	// output all the time intervals to the logger
	[System.Diagnostics.Conditional("STOPWATCH")]
	public void LogStopwatchData (Sorting sort)
	{
		StringBuilder builder = new StringBuilder();
		
		List<KeyValuePair<string, double>> sortedTimes = new List<KeyValuePair<string, double>>(mCumulativeTimes.Count);
		int longestKeyLength = 0;
		foreach(var keyValuePair in mCumulativeTimes)
		{
			sortedTimes.Add(keyValuePair);
			if (keyValuePair.Key.Length > longestKeyLength)
				longestKeyLength = keyValuePair.Key.Length;
		}
		
		if (sort == Sorting.cAscending) {
			sortedTimes.Sort (delegate(KeyValuePair<string,double> kvp1, KeyValuePair<string,double> kvp2) 
			{ 
				return (kvp1.Value < kvp2.Value) ? -1 : ((kvp1.Value > kvp2.Value) ? 1 : 0);
			});
		}
		else if (sort == Sorting.cDescending) {
			sortedTimes.Sort (delegate(KeyValuePair<string,double> kvp1, KeyValuePair<string,double> kvp2) 
			{ 
				return (kvp1.Value < kvp2.Value) ? 1 : ((kvp1.Value > kvp2.Value) ? -1 : 0);
			});
		}
		
		// collect all output in String Builder
		builder.AppendLine("********************************************************************************");
		builder.AppendFormat("*** BEGIN CUMULATIVE STOPWATCH SUMMARY ({0})\n", mStopwatchName);
		builder.AppendLine("********************************************************************************");

		builder.AppendFormat("{0}: {1}, ({2:P2})\n", "Total".PadRight(longestKeyLength), mCumulativeTime, mCumulativeTime/mCumulativeTime);
		
		for (int i = 0; i < mCumulativeTimes.Count; i++) {
			builder.AppendFormat("{0}: {1}, ({2:P2})\n", sortedTimes[i].Key.PadRight(longestKeyLength), sortedTimes[i].Value, sortedTimes[i].Value/mCumulativeTime);
		}
		
		builder.AppendLine("********************************************************************************");
		builder.AppendFormat("*** END CUMULATIVE STOPWATCH SUMMARY ({0})\n", mStopwatchName);
		builder.AppendLine("********************************************************************************");
		
		// print out single, long string
		FLog.FinalUnityLog(builder.ToString());
	
		builder = null;
		sortedTimes = null;
	}
}

// similar to above, but it just records each start and stop interval
// while adding up the total run times for each, as well as the total count of each run
public class FMultiStopwatch
{
	private string mStopwatchName;
	private Dictionary<string, Stopwatch> mStopwatches;
	private Dictionary<string, List<double>> mSampleTimes;
	private Dictionary<string, double> mCumulativeTimes;
	
	public FMultiStopwatch(string name)
	{
		mStopwatchName = name;
		mStopwatches = new Dictionary<string, Stopwatch>();
		mSampleTimes = new Dictionary<string, List<double>>();
		mCumulativeTimes = new Dictionary<string, double>();
	}
	
	[System.Diagnostics.Conditional("STOPWATCH")]
	public void Start(string name)
	{
		Stopwatch stopwatch = null;
		
		if (!mStopwatches.TryGetValue(name, out stopwatch)) {
			stopwatch = new Stopwatch();
			mStopwatches[name] = stopwatch;
		}
		
		stopwatch.Start();
	}
	
	[System.Diagnostics.Conditional("STOPWATCH")]
	public void Stop(string name)
	{
		Stopwatch stopwatch = null;
		
		if (mStopwatches.TryGetValue(name, out stopwatch)) {
			
			stopwatch.Stop();
			
			List<double> sampleTimes = null;
			if (!mSampleTimes.TryGetValue(name, out sampleTimes)) {
				sampleTimes = new List<double>();
				mSampleTimes[name] = sampleTimes;
			}

			double timeInterval = stopwatch.Elapsed.TotalMilliseconds;
			sampleTimes.Add (timeInterval);
			
			double totalTime = 0;
			mCumulativeTimes.TryGetValue(name, out totalTime);
			totalTime += timeInterval;
			mCumulativeTimes[name] = totalTime;
			
			stopwatch.Reset();
		}
	}
	
	// convenience method
	[System.Diagnostics.Conditional("STOPWATCH")]
	public void Restart(string name)
	{
		Stopwatch stopwatch = null;
		
		if (mStopwatches.TryGetValue(name, out stopwatch)) {
			
			stopwatch.Stop();
			
			List<double> sampleTimes = null;
			if (!mSampleTimes.TryGetValue(name, out sampleTimes)) {
				sampleTimes = new List<double>();
				mSampleTimes[name] = sampleTimes;
			}

			double timeInterval = stopwatch.Elapsed.TotalMilliseconds;
			sampleTimes.Add (timeInterval);
			
			double totalTime = 0;
			mCumulativeTimes.TryGetValue(name, out totalTime);
			totalTime += timeInterval;
			mCumulativeTimes[name] = totalTime;
			
			stopwatch.Reset();
		}
		else {
			stopwatch = new Stopwatch();
			mStopwatches[name] = stopwatch;
		}
		
		stopwatch.Start();
	}
	
	public enum Sorting
	{
		cUnsorted,
		cAscending,
		cDescending
	}
	
	// output all the time interval results to the default logger
	[System.Diagnostics.Conditional("STOPWATCH")]
	public void LogStopwatchData(Sorting sort)
	{
		StringBuilder builder = new StringBuilder();
		
		List<KeyValuePair<string, double>> sortedTimes = new List<KeyValuePair<string, double>>(mCumulativeTimes.Count);
		int longestKeyLength = 0;
		foreach(var keyValuePair in mCumulativeTimes)
		{
			sortedTimes.Add(keyValuePair);
			if (keyValuePair.Key.Length > longestKeyLength)
				longestKeyLength = keyValuePair.Key.Length;
		}
		
		if (sort == Sorting.cAscending) {
			sortedTimes.Sort (delegate(KeyValuePair<string,double> kvp1, KeyValuePair<string,double> kvp2) 
			{ 
				return (kvp1.Value < kvp2.Value) ? -1 : ((kvp1.Value > kvp2.Value) ? 1 : 0);
			});
		}
		else if (sort == Sorting.cDescending) {
			sortedTimes.Sort (delegate(KeyValuePair<string,double> kvp1, KeyValuePair<string,double> kvp2) 
			{ 
				return (kvp1.Value < kvp2.Value) ? 1 : ((kvp1.Value > kvp2.Value) ? -1 : 0);
			});
		}
		
		// collect all output using a string builder
		builder.AppendLine("********************************************************************************");
		builder.AppendFormat("*** BEGIN MULTI STOPWATCH SUMMARY ({0})\n", mStopwatchName);
		builder.AppendLine("********************************************************************************");
		
		for (int i = 0; i < mCumulativeTimes.Count; i++) {
			builder.AppendFormat("{0},     t={1},     ct={2}\n", sortedTimes[i].Key, sortedTimes[i].Value, mSampleTimes[sortedTimes[i].Key].Count);
		}
		
		builder.AppendLine("********************************************************************************");
		builder.AppendFormat("*** END MULTI STOPWATCH SUMMARY ({0})\n", mStopwatchName);
		builder.AppendLine("********************************************************************************");
	
		FLog.FinalUnityLog(builder.ToString());
		
		builder = null;
		sortedTimes = null;
	}
}
