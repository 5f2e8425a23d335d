// Stand-in for the Unity engine: Playables.PlayableBinding, an output of a playable asset.
using UnityEngine;

namespace UnityEngine.Playables
{
	public struct PlayableBinding
	{
		public Object sourceObject { get; set; }
	}
}
