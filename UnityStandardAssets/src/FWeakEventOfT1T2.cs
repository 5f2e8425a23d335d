/*
 * Two-argument weak event: FWeakHandler stores the handlers, and Fire calls each live one with
 * both arguments.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// FWeakEvent whose handlers take two arguments.
/// </summary>
public class FWeakEvent<T1, T2>
{
	protected List<FWeakHandler> mHandlers = new List<FWeakHandler>();

	public void AddHandler(Action<T1, T2> handler)
	{
		FWeakHandler.Add(mHandlers, handler);
	}

	public void RemoveHandler(Action<T1, T2> handler)
	{
		FWeakHandler.Remove(mHandlers, handler);
	}

	public void Fire(T1 arg1, T2 arg2)
	{
		// Order must match the handler's parameters: arg1 first, then arg2.
		object[] args = new object[] { arg1, arg2 };
		foreach (FWeakHandler h in FWeakHandler.Live(mHandlers))
		{
			h.Invoke(args);
		}
	}
}
