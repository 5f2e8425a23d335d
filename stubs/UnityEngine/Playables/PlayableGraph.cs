// Stand-in for the Unity engine: Playables.PlayableGraph, a graph of playables (evaluates nothing).
namespace UnityEngine.Playables
{
	public struct PlayableGraph
	{
	}
}
