using UnityEngine.Timeline;

namespace CustomTimelineEvents
{
    /// <summary>
    /// Timeline track that holds event clips; a skipped cinematic looks for these tracks to fire
    /// the events it did not reach.
    /// </summary>
    [TrackClipType(typeof(TimelineEventClip))]
    public class TimelineEventTrack : TrackAsset
    {
    }
}
