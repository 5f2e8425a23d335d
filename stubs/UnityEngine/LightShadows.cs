// Stand-in for the Unity engine: LightShadows.
namespace UnityEngine
{
	public enum LightShadows
	{
	}
}
