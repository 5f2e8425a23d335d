// Stand-in for the Unity engine: Video.VideoRenderMode.
namespace UnityEngine.Video
{
	public enum VideoRenderMode
	{
		CameraNearPlane,
	}
}
