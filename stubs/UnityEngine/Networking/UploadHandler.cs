// Stand-in for the Unity engine: Networking.UploadHandler, the body sent with a request.
namespace UnityEngine.Networking
{
	public class UploadHandler
	{
		public byte[] data { get; protected set; }
	}
}
