// Stand-in for the Unity engine: Video.VideoClip, a holder of a clip's length (no pictures).
using UnityEngine;

namespace UnityEngine.Video
{
	public class VideoClip : Object
	{
		public double length { get; set; }
	}
}
