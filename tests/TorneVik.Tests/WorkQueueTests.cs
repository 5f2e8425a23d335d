using System.Diagnostics;
using System.Threading;
using Xunit;

public class WorkQueueTests
{
	[Fact]
	public void WorkRunsOnAWorkerAndItsDoneCallbackOnUpdate()
	{
		FWorkQueue queue = new FWorkQueue(2);
		int mainThread = Thread.CurrentThread.ManagedThreadId;
		int workThread = -1;
		int doneThread = -1;

		queue.DoWork(() => workThread = Thread.CurrentThread.ManagedThreadId, () => doneThread = Thread.CurrentThread.ManagedThreadId);

		Stopwatch watch = Stopwatch.StartNew();
		while (doneThread < 0 && watch.ElapsedMilliseconds < 5000)
		{
			queue.Update();
			Thread.Sleep(5);
		}
		queue.Shutdown();

		Assert.NotEqual(-1, workThread);
		Assert.NotEqual(mainThread, workThread);
		Assert.Equal(mainThread, doneThread);
	}
}
