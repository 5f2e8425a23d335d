// Stand-in for the Unity engine: RuntimePlatform (the values the parts name and the desktop players).
namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		LinuxPlayer = 13,
		Android = 11
	}
}
