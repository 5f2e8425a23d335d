using System.Threading;
using Xunit;

public class AsyncUtilTests
{
	// The switch to a pool thread holds however late the await checks completion, so the rest of
	// the awaiting method never runs on inline on the calling thread.
	[Fact]
	public void RunInThreadIsNeverCompletedBeforeTheAwait()
	{
		var awaiter = FAsyncUtil.RunInThread().GetAwaiter();
		Thread.Sleep(100);
		Assert.False(awaiter.IsCompleted);
	}
}
