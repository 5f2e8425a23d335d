// Stand-in for the Unity engine: Networking.UnityWebRequestAsyncOperation. It is done, and its
// completed callbacks run, at the first frame after the request finishes.
namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequestAsyncOperation(UnityWebRequest request) : base(false)
		{
			mRequest = request;
			PlayerLoopHooks.Frame += Poll;
		}

		UnityWebRequest mRequest;

		void Poll()
		{
			if (!mRequest.isDone)
				return;
			PlayerLoopHooks.Frame -= Poll;
			Complete();
		}
	}
}
