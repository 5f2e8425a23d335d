// Stand-in for the Unity engine: Playables.PlayableAsset, an asset that builds playables.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Playables
{
	public abstract class PlayableAsset : Object
	{
		public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

		// How long the asset plays, in seconds.
		public virtual double duration { get { return 0.0; } }

		public virtual IEnumerable<PlayableBinding> outputs { get { return new PlayableBinding[0]; } }
	}
}
