// Stand-in for the Unity engine: Timeline.TimelineClip, a clip placed on a track.
using UnityEngine;

namespace UnityEngine.Timeline
{
	public class TimelineClip
	{
		public double start { get; set; }
		public double duration { get; set; }
		public Object asset { get; set; }
	}
}
