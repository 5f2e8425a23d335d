// Stand-in for the Unity engine: Timeline.TrackColorAttribute, the colour a track shows in the editor.
using System;

namespace UnityEngine.Timeline
{
	[AttributeUsage(AttributeTargets.Class)]
	public class TrackColorAttribute : Attribute
	{
		public TrackColorAttribute(float r, float g, float b)
		{
		}
	}
}
