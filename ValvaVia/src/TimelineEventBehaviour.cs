using UnityEngine.Playables;

namespace CustomTimelineEvents
{
    /// <summary>
    /// Runtime side of a TimelineEventClip: raises the clip's event each time the clip starts
    /// playing.
    /// </summary>
    public class TimelineEventBehaviour : PlayableBehaviour
    {
        public TimelineEventClip Clip { get; set; }

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            base.OnBehaviourPlay(playable, info);

            if (Clip != null)
            {
                Clip.Event.Invoke();
            }
        }
    }
}
