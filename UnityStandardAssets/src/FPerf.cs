#define USE_FPERF

using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;



#region Perf Classes

public class FPerfInterval
{
	public FPerfInterval(int maxFrameCount)
	{
		MaxFrameCount = maxFrameCount;
	}

	//
	// Interval Params 
	//

	// Max frames in the interval
	public int MaxFrameCount = 0;

	// Frame count so far (could be less than Max)
	public int FrameCount = 0;

	//
	// Per-Frame entries that are reset each frame
	// 

	// Total ticks spent in event, across all frames
	public long TotalTicks = 0;

	// Total number of calls to event
	public long TotalCalls = 0;

	// Maximum (and only maximum) number of ticks spent in event, across any frame in any single call
	public long MaxTicks = 0;

	// Total amount of time spent in whole frame (not just this event)
	public long TotalFrameLengthTicks = 0;

	//
	// Helpers for frames 
	//

	// Ticks per call
	public float AverageTicks
	{
		// With no calls yet this is 0/0, giving NaN.
		get { return TotalTicks / (float)TotalCalls; }
	}

	// Milliseconds per call per frame
	public float AverageMS
	{
		get { return FPerf.cMSPerTick * AverageTicks; }
	}

	// Maximum milliseconds in any single call
	public float MaxMS
	{
		get { return FPerf.cMSPerTick * MaxTicks; }
	}

	// Average number of calls per frame
	public float AverageCallsPerFrame
	{
		// NaN or infinity before the first FrameEnd, while FrameCount is 0.
		get { return TotalCalls / (float)FrameCount; }
	}

	// Average number of ticks per frame
	public float AverageTicksPerFrame
	{
		get { return TotalTicks / (float)FrameCount; }
	}

	// Avg number of milliseconds per frame
	public float AverageMSPerFrame
	{
		get { return FPerf.cMSPerTick * AverageTicksPerFrame; }
	}
}

public class FPerfEntry
{
	/// <summary>
	/// Every buffer keeps this many frames, so no interval may be longer.
	/// </summary>
	public const int cFrameHistory = 1000; // save approx 20 seconds

	// name of this perf block
	public string Name { get; set; }

	// number of calls while inside this event
	public int InEventRefCount { get; set; } 

	// track total, all time
	public long TotalTicks { get; set; }
	public long CurrentFrameTicks { get; set; }
	public long OverallMaxTicks { get; set; }
	public long CurrentFrameMaxTicks { get; set; }
	public int TotalCalls { get; set; }              // @"Begin..End" calls
	public int CurrentFrameCalls { get; set; }

	// Per-frame values that are ticks over entire frame, or calls midframe
	protected CircularBuffer<long> mFrameTicks;
	protected CircularBuffer<long> mFrameCalls;
	protected CircularBuffer<long> mFrameMaxTicks;
	protected CircularBuffer<long> mFrameLengths;

	// Track intervals for this timer
	protected List<FPerfInterval> mIntervals;
	public List<FPerfInterval> Intervals
	{
		get { return mIntervals; }
	}

	public FPerfEntry()
	{
		mFrameTicks = new CircularBuffer<long>(cFrameHistory, true);	
		mFrameCalls = new CircularBuffer<long>(cFrameHistory, true);	
		mFrameMaxTicks = new CircularBuffer<long>(cFrameHistory, true);	
		mFrameLengths = new CircularBuffer<long>(cFrameHistory, true);

		// Each interval is a sliding window over the shared frame buffers.
		mIntervals = new List<FPerfInterval>
		{
			new FPerfInterval(100), // approximately last 100 frames (6 sec) ( * .06 seconds per frame)
			new FPerfInterval(cFrameHistory) // all time
		};
	}

	/// <summary>
	/// Call once per finished Begin/End block.
	/// </summary>
	public void AddElapsed(long elapsedTicks)
	{
		TotalTicks += elapsedTicks;
		CurrentFrameTicks += elapsedTicks;

		OverallMaxTicks = Math.Max(OverallMaxTicks, elapsedTicks);
		CurrentFrameMaxTicks = Math.Max(CurrentFrameMaxTicks, elapsedTicks);

		TotalCalls++;
		CurrentFrameCalls++;
	}

	// At end of each frame, call this to advance stats
	public void FrameEnd(long frameTicks)
	{
		foreach(var interval in mIntervals)
		{
			// frame stuff (for frame timing)
			int maxFrameCount = interval.MaxFrameCount;

			// Up the frame count, up to maxframe count
			if(interval.FrameCount < maxFrameCount)
				interval.FrameCount++;

			// Are we going to overwrite an old frame?
			if(mFrameTicks.Size >= maxFrameCount)
			{
				// remove that frames data
				interval.TotalFrameLengthTicks -= mFrameLengths.Peek(maxFrameCount);
				interval.TotalTicks -= mFrameTicks.Peek(maxFrameCount);
				interval.TotalCalls -= mFrameCalls.Peek(maxFrameCount);

				// find new max
				if(interval.MaxTicks == mFrameMaxTicks.Peek(maxFrameCount))
				{
					interval.MaxTicks = CurrentFrameMaxTicks; // worst case is max is this frame

					for(int i=maxFrameCount-1; i>=1; --i)
					{
						interval.MaxTicks = Math.Max(interval.MaxTicks, mFrameMaxTicks.Peek(i));
					}
				}
			}

			// Add new stuff
			interval.TotalFrameLengthTicks += frameTicks;
			interval.TotalCalls += CurrentFrameCalls;
			interval.TotalTicks += CurrentFrameTicks;

			// get max of all compared to what we had in this interval before
			interval.MaxTicks = Math.Max(interval.MaxTicks, CurrentFrameMaxTicks);
		}

		// finally stack this frames sub-events
		mFrameLengths.Put(frameTicks);
		mFrameTicks.Put(CurrentFrameTicks);
		mFrameCalls.Put(CurrentFrameCalls);
		mFrameMaxTicks.Put(CurrentFrameMaxTicks);

		// stack guaranteed to be correct size now, update current frame
		// newest frame is at 0
		CurrentFrameTicks = 0;
		CurrentFrameCalls = 0;
		CurrentFrameMaxTicks = 0;
	}

	public void Log()
	{
		foreach(var fpi in Intervals)
		{
		}
	}
}

#endregion

//
// Performance class 
// 
// client code calls "Begin" and "End" functions with a name argument to start and end profiling blocks
// various stats are collected over time and can be logged to console or visualized in another class
// 

public class FPerf
{
	// When did frame just start?
	protected static Stopwatch FrameTimer { get; set; }

	protected static MonoBehaviour mHelperBehaviour;

	protected static List<FPerfEvent> mEventStack = new List<FPerfEvent>();
	protected static Dictionary<string, FPerfEntry> mEntries = new Dictionary<string, FPerfEntry>();

	/// <summary>
	/// Converts Stopwatch ticks to milliseconds; e.g. at 10,000,000 ticks per second one tick is
	/// 0.0001 ms.
	/// </summary>
	public static float cMSPerTick = 1000.0f / Stopwatch.Frequency;

	//
	// Client Interface
	//

	[System.Diagnostics.Conditional("FALSE")]
	public static void Init(MonoBehaviour helperBehaviour)
	{
		// store helper behavior
		mHelperBehaviour = helperBehaviour;
		mHelperBehaviour.StartCoroutine(FrameMonitor());

		FrameTimer = Stopwatch.StartNew();
	}

	protected static System.Collections.IEnumerator FrameMonitor()
	{
		while (true) 
		{
			yield return new WaitForEndOfFrame();
		}
	}

	// Begin a perf timing block
	[System.Diagnostics.Conditional("FALSE")]
	public static void Begin(string name)
	{
		// Get perf entry
		FPerfEntry pe = mEntries.Get(name);
		if(pe == null)
		{
			pe = new FPerfEntry();
			pe.Name = name;
			mEntries[name] = pe;
		}

		pe.InEventRefCount++;

		// Events form a stack; End must be given the innermost open name.
		mEventStack.Add(new FPerfEvent(name));
	}

	// End a perf timing block
	[System.Diagnostics.Conditional("FALSE")]
	public static void End(string name)
	{
		// Get the last event on the stack, if null, so error! 
		int i = mEventStack.Count - 1;
		if(i < 0)
			return;
		FPerfEvent pe = mEventStack[i];
		// A mismatched End is ignored and the open event stays on the stack.
		if(pe.Name != name)
			return;

		// Stop the timing event, remove it from the stack
		long elapsedTicks = pe.Stop();
		mEventStack.RemoveAt(i);

		// Get the corresponding entry for the name, if null, so error! 
		FPerfEntry pentry = mEntries.Get(name);
		if(pentry == null)
			return;

		// Add the elapsed ticks to the entry
		pentry.AddElapsed(elapsedTicks);
		pentry.InEventRefCount--;
		// Kept at zero or above.
		if(pentry.InEventRefCount < 0)
			pentry.InEventRefCount = 0;
	}

	[System.Diagnostics.Conditional("FALSE")]
	public static void FrameEnd()
	{
		// stop timer
		FrameTimer.Stop();
		// Frame length is measured from the previous FrameEnd or from Init.
		long frameTicks = FrameTimer.ElapsedTicks;

		// restart
		FrameTimer = Stopwatch.StartNew();

		// foreach entry, add info to dictionary
		foreach (KeyValuePair<string, FPerfEntry> kvp in mEntries) 
		{
			kvp.Value.FrameEnd(frameTicks);
		}
	}

	[System.Diagnostics.Conditional("FALSE")]
	public static void LogAll()
	{
		foreach(KeyValuePair<string, FPerfEntry> kvp in mEntries)
		{
			kvp.Value.Log();
		}
	}
}
