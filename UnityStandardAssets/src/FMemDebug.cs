using System;
using System.Collections.Generic; // used for memory logging
using System.Threading;
using UnityEngine;

// This class only works on Android right now.
public class FMemDebug
{
	protected static System.Threading.Thread mThread;

    public static event System.Action PeriodicLogCallback;

    public static void StartPeriodicLogging()
    {
		// A second start while the worker is running is ignored, so only one logging thread ever
		// exists.
		if(mThread != null)
            return; // already running!

		mThread = new System.Threading.Thread(() =>
		{
			MemLogWorker();
		});
		mThread.Start();
    }

    public static void StopPeriodicLogging()
    {
        if(mThread != null)
        {
			// The handle is auto-reset, so this one Set wakes the worker's wait and is consumed by
			// it; the next start begins unsignalled.
			mStopHandle.Set(); // signal thread to stop
			mThread.Join(); // block until finished
        }
		mThread = null;
    }

	protected static EventWaitHandle mStopHandle = new EventWaitHandle(initialState: false, mode: EventResetMode.AutoReset);

	public static void MemLogWorker()
	{
		UnityEngine.AndroidJNI.AttachCurrentThread(); // needed to communicate with main thread

		// Logs once immediately, then every 5000 ms until the stop handle is signalled; WaitOne
		// returns true on the signal and ends the loop.
		do 
		{
			try
			{
				LogUsage("periodic");

				if(PeriodicLogCallback != null)
                    PeriodicLogCallback();
			}
			catch(Exception e)
			{
				FCoreUtil.Log("Mem logging exception: " + e);
			}
		} while(mStopHandle.WaitOne(5000) == false);

		UnityEngine.AndroidJNI.DetachCurrentThread();
	}

    // Gets current usage and stores it.
    public static void LogUsage(string label)
    {
		mMemUsage = GetMemUsageInternal();
		// Bytes to megabytes, e.g. 52428800 bytes gives 50.00.
		var mb = mMemUsage / (1024.0f * 1024.0f);
		string s = mb.ToString("F2");
    }

    // Return last usage reported via LogUsage
	public static uint GetMemUsage()
	{
		return mMemUsage;
	}

	// Helper in MB
	public static float GetMemUsageMB()
	{
		return mMemUsage / (1024.0f * 1024.0f);
	}

	// Memory usage is updated on worker thread, so anyone can read it safely
	private static volatile uint mMemUsage = 0;

	private static uint GetMemUsageInternal()
	{
		return 0;
	}

	public static void DumpTextures()
	{
		UnityEngine.Texture2D[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture2D)) as Texture2D[];
		int total = 0;

		foreach(Texture2D texture in textures)
		{
			total += texture.width * texture.height;
		}
	}

	public static void DumpObjectCounts()
	{
		UnityEngine.Object[] allObjects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
		Dictionary<string, int> counts = new Dictionary<string, int>();
		foreach(UnityEngine.Object obj in allObjects)
        {
            string type = obj.GetType().ToString();
			if(counts.ContainsKey(type))
			{
				counts[type]++;
			}
			else
			{
				counts[type] = 1;
			}
        }

		List<KeyValuePair<string, int>> countsList = new List<KeyValuePair<string, int>>(counts);
		// Sorts by count, highest first, by comparing the second pair against the first.
		countsList.Sort(delegate (KeyValuePair<string, int> firstPair, KeyValuePair<string, int> nextPair) { return nextPair.Value.CompareTo(firstPair.Value); }); 

        foreach(KeyValuePair<string, int> kp in countsList)
        {
        }
	}
}
