using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace CustomTimelineEvents
{
    /// <summary>
    /// Timeline clip that raises its event when the clip starts playing. When the cinematic is
    /// skipped before the clip starts, Skip raises the event at once, so its side effects still
    /// happen.
    /// </summary>
    [System.Serializable]
    public class TimelineEventClip : PlayableAsset
    {
        public UnityEvent Event = new UnityEvent();

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            ScriptPlayable<TimelineEventBehaviour> playable = ScriptPlayable<TimelineEventBehaviour>.Create(graph, 0);
            playable.GetBehaviour().Clip = this;
            return playable;
        }

        public void Skip()
        {
            Event.Invoke();
        }
    }
}
