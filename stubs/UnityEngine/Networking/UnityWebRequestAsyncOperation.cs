// Stand-in for the Unity engine: Networking.UnityWebRequestAsyncOperation. Its completed callbacks
// run at the first frame after the request finishes; isDone follows the request at once, as the
// engine's does (so a loop waiting on it ends without a frame).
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

		public new bool isDone { get { return mRequest.isDone; } }

		void Poll()
		{
			if (!mRequest.isDone)
				return;
			PlayerLoopHooks.Frame -= Poll;
			Complete();
		}
	}
}
