// Stand-in for the Unity engine: Timeline.TrackAsset, a track holding timeline clips.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
	public abstract class TrackAsset : PlayableAsset
	{
		internal List<TimelineClip> mClips = new List<TimelineClip>();

		public IEnumerable<TimelineClip> GetClips()
		{
			return mClips.ToArray();
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
		{
			return new Playable();
		}
	}
}
