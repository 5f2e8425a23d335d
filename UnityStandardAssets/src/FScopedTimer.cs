/*
 * Times a using block: the constructor starts a stopwatch, and Dispose stops it and passes the
 * elapsed seconds to an optional callback.
 */
using System;
using System.Diagnostics;

public class FScopedTimer : IDisposable
{
	protected Stopwatch mStopwatch;
	protected Action<double> mOnComplete;

	public FScopedTimer(Action<double> onComplete)
	{
		mOnComplete=onComplete;
		mStopwatch=Stopwatch.StartNew();
	}

	public void Dispose()
	{
		mStopwatch.Stop();
		double elapsed=mStopwatch.Elapsed.TotalSeconds;
		if(mOnComplete!=null)
			mOnComplete(elapsed);
	}
}

public class FScopedTimerLog : FScopedTimer
{
	public FScopedTimerLog(string description=null,bool warning=false,bool inMS=false)
		: base(elapsed=>
			{
				string line;
				if(description!=null)
					line=description+": ";
				else
					line="elapsed: ";
				// Converts seconds to milliseconds when inMS is set; for example, 0.25 seconds
				// with no description gives "elapsed: 250".
				if(inMS)
					line+=(1000.0*elapsed).ToString();
				else
					line+=elapsed.ToString();
			})
	{
	}
}
