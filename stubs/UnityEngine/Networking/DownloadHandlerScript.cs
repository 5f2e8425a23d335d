// Stand-in for the Unity engine: Networking.DownloadHandlerScript, a handler whose subclass takes
// the body chunk by chunk, read through the buffer it is given.
namespace UnityEngine.Networking
{
	public class DownloadHandlerScript : DownloadHandler
	{
		internal byte[] mBuffer;

		public DownloadHandlerScript(byte[] preallocatedBuffer)
		{
			mBuffer = preallocatedBuffer;
		}
	}
}
