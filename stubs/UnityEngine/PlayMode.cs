// Stand-in for the Unity engine: PlayMode.
namespace UnityEngine
{
	public enum PlayMode
	{
		StopAll = 4,
	}
}
