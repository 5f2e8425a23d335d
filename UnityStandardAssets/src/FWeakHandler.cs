using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

/// <summary>
/// One handler of an FWeakEvent: a weak reference to the delegate's target and its method.
/// </summary>
public class FWeakHandler
{
	protected WeakReference mTarget;
	protected Delegate mStatic;
	protected MethodInfo mMethod;

	public FWeakHandler(Delegate handler)
	{
		mMethod = handler.Method;
		if (handler.Target == null)
		{
			mStatic = handler;
		}
		else
		{
			mTarget = new WeakReference(handler.Target);
		}
	}

	public bool IsAlive { get { return mStatic != null || mTarget.IsAlive; } }

	public bool Matches(Delegate handler)
	{
		if (mStatic != null)
		{
			return mStatic.Equals(handler);
		}
		return handler.Method == mMethod && ReferenceEquals(handler.Target, mTarget.Target);
	}

	public void Invoke(object[] args)
	{
		if (mStatic != null)
		{
			mStatic.DynamicInvoke(args);
			return;
		}
		object target = mTarget.Target;
		if (target != null)
		{
			try
			{
				mMethod.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}
	}

	public static void Add(List<FWeakHandler> handlers, Delegate handler)
	{
		if (handler == null)
		{
			return;
		}
		for (int i = 0; i < handlers.Count; i++)
		{
			if (handlers[i].Matches(handler))
			{
				return;
			}
		}
		handlers.Add(new FWeakHandler(handler));
	}

	public static void Remove(List<FWeakHandler> handlers, Delegate handler)
	{
		if (handler == null)
		{
			return;
		}
		handlers.RemoveAll(h => !h.IsAlive || h.Matches(handler));
	}

	/// <summary>
	/// Drops dead handlers and returns a copy of the rest, so handlers may add or remove handlers
	/// while the event fires.
	/// </summary>
	public static List<FWeakHandler> Live(List<FWeakHandler> handlers)
	{
		handlers.RemoveAll(h => !h.IsAlive);
		return new List<FWeakHandler>(handlers);
	}
}
