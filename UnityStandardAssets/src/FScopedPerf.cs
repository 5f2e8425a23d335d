/*
 * Holds a scope name for a using block; Dispose does nothing.
 */
using System;

public class FScopedPerf : IDisposable
{
	protected string mName;

	public FScopedPerf(string name)
	{
		mName=name;
	}

	public void Dispose()
	{
	}
}
