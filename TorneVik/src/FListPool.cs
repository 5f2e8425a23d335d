/*
 * A shared pool of List<T> instances for each T, built on FObjectPool; lists are cleared when
 * released.
 */
using System.Collections.Generic;

public static class FListPool<T>
{
	static FObjectPool<List<T>> sPool = new FObjectPool<List<T>>( null, (List<T> list) => list.Clear() );

	public static List<T> Get()
	{
		return sPool.Get();
	}

	public static void Release( List<T> list )
	{
		sPool.Release( list );
	}
}
