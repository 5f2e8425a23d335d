using System.Collections.Generic;
using Xunit;

public class PoolTests
{
	class Item
	{
		public int Gets;
		public bool Released;
	}

	[Fact]
	public void ReleasedObjectsAreReusedAfterTheirCallbacks()
	{
		FObjectPool<Item> pool = new FObjectPool<Item>(item => item.Gets++, item => item.Released = true);
		Item first = pool.Get();
		pool.Release(first);
		Item again = pool.Get();

		Assert.Same(first, again);
		Assert.Equal(2, again.Gets);
		Assert.True(again.Released);

		List<int> list = FListPool<int>.Get();
		list.Add(5);
		FListPool<int>.Release(list);
		List<int> reused = FListPool<int>.Get();
		Assert.Same(list, reused);
		Assert.Empty(reused);
	}
}
