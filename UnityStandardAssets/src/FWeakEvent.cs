using System;
using System.Collections.Generic;

/// <summary>
/// An event that does not keep its handlers' owners alive. Each handler is held as a weak
/// reference to its target plus its method, so a handler whose owner was collected is dropped at
/// the next Fire. Static handlers are held strongly. A handler is added at most once.
/// </summary>
public class FWeakEvent
{
	protected List<FWeakHandler> mHandlers = new List<FWeakHandler>();

	public void AddHandler(Action handler)
	{
		FWeakHandler.Add(mHandlers, handler);
	}

	public void RemoveHandler(Action handler)
	{
		FWeakHandler.Remove(mHandlers, handler);
	}

	public void Fire()
	{
		foreach (FWeakHandler h in FWeakHandler.Live(mHandlers))
		{
			h.Invoke(null);
		}
	}
}
