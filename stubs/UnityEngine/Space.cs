// Stand-in for the Unity engine: Space (the frame of Transform.Translate/Rotate).
namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}
}
