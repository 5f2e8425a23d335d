// Stand-in for the Unity engine: Networking.DownloadHandler, receives the body of a request.
using System;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		protected internal virtual bool ReceiveData(byte[] data, int dataLength)
		{
			return true;
		}

		protected internal virtual void ReceiveContentLength(int contentLength)
		{
		}

		protected internal virtual void CompleteContent()
		{
		}

		protected internal virtual float GetProgress()
		{
			return 0f;
		}

		public virtual void Dispose()
		{
		}
	}
}
