/*
 * Reuses objects by keeping released ones in a list and handing back the most recently released
 * first, creating new T() only when the list is empty. Optional callbacks run on every Get and
 * Release.
 */
using System;
using System.Collections.Generic;

public class FObjectPool<T> where T : class, new()
{
	protected Action<T>	mOnGet;
	protected Action<T> mOnRelease;

	protected readonly List<T> mPoolStack = new List<T>();

	public FObjectPool( Action<T> onGet, Action<T> onRelease )
	{
		mOnGet = onGet;
		mOnRelease = onRelease;
	}

	public T Get()
	{
		T obj;

		int lastIdx = mPoolStack.Count - 1;
		if( lastIdx >= 0 )
		{
			obj = mPoolStack[lastIdx];
			mPoolStack.RemoveAt( lastIdx );
		}
		else
		{
			obj = new T();
		}

		if( mOnGet != null )
		{
			mOnGet( obj );
		}
		return obj;
	}

	public void Release( T obj )
	{
		if( mOnRelease != null )
		{
			mOnRelease( obj );
		}

		mPoolStack.Add( obj );
	}
}
