/// <summary>
/// An object whose unhooking is queued by FDelayedDestroyQueue and run later on the main thread.
/// </summary>
public interface IDelayedDispose
{
	void DelayedDispose();
}
