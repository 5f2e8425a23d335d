/*
 * Keeps one-argument handlers through FWeakHandler; Fire passes the argument to each handler whose
 * target is alive.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// FWeakEvent whose handlers take one argument.
/// </summary>
public class FWeakEvent<T>
{
	protected List<FWeakHandler> mHandlers = new List<FWeakHandler>();

	public void AddHandler(Action<T> handler)
	{
		FWeakHandler.Add(mHandlers, handler);
	}

	public void RemoveHandler(Action<T> handler)
	{
		FWeakHandler.Remove(mHandlers, handler);
	}

	public void Fire(T arg)
	{
		// Built once per Fire and shared by its handler calls.
		object[] args = new object[] { arg };
		foreach (FWeakHandler h in FWeakHandler.Live(mHandlers))
		{
			h.Invoke(args);
		}
	}
}
