// Stand-in for the Unity engine: Playables.Playable, a handle on a node of a playable graph.
namespace UnityEngine.Playables
{
	public struct Playable
	{
		internal object mBehaviour;
	}
}
