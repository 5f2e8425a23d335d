/*
 * A Timeline clip asset creates a ScriptPlayable and hands its TriggerName to the behaviour. The
 * behaviour clears mHasTriggered on each play and calls DoTrigger from PrepareFrame until the flag
 * is set.
 */
using UnityEngine;
using UnityEngine.Playables;

[System.Serializable]
public class FVisTriggerPlayableAsset : PlayableAsset
{
    public string TriggerName = "";

    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
    {
        ScriptPlayable<FVisTriggerPlayableBehaviour> playable = ScriptPlayable<FVisTriggerPlayableBehaviour>.Create(graph, 0);
        playable.GetBehaviour().TriggerName = TriggerName;
        return playable;
    }
}


public class FVisTriggerPlayableBehaviour : PlayableBehaviour
{
    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        base.OnBehaviourPlay(playable, info);

        mHasTriggered = false;
    }

    public override void PrepareFrame(Playable owner, FrameData info)
    {
        if(!mHasTriggered)
        {
            DoTrigger();
        }
    }

    /// <summary>
    /// Only sets the flag, so after the first prepared frame of each play the behaviour does
    /// nothing more.
    /// </summary>
    protected void DoTrigger()
    {
        mHasTriggered = true;
    }

    protected bool mHasTriggered = false;
    public string TriggerName { get; set; }
}
