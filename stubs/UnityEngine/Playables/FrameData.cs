// Stand-in for the Unity engine: Playables.FrameData, the data of one evaluated frame.
namespace UnityEngine.Playables
{
	public struct FrameData
	{
	}
}
