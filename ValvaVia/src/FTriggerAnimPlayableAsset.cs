/*
 * A Timeline clip asset builds a ScriptPlayable whose behaviour receives the asset's AnimName and
 * TriggerUnitName. Each time the clip starts playing, the behaviour clears mHasTriggered.
 * PrepareFrame then calls DoTrigger on every prepared frame while that flag is still false.
 */
using UnityEngine;
using UnityEngine.Playables;

public partial class FTriggerAnimPlayableBehaviour : PlayableBehaviour
{
    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        base.OnBehaviourPlay(playable, info);

        // Clearing the flag on each play lets DoTrigger run again when the clip plays again.
        mHasTriggered = false;
    }

    public override void PrepareFrame(Playable owner, FrameData info)
    {
        if (!mHasTriggered)
        {
            DoTrigger();
        }
    }

    protected bool mHasTriggered = false;
    public string AnimName { get; set; }
    public string TriggerUnitName { get; set; }
}

[System.Serializable]
public class FTriggerAnimPlayableAsset : PlayableAsset
{
    public string AnimName = "";
    public string TriggerUnitName = "";

    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
    {
        ScriptPlayable<FTriggerAnimPlayableBehaviour> playable = ScriptPlayable<FTriggerAnimPlayableBehaviour>.Create(graph, 0);
        // The names are copied into the behaviour when the graph is built.
        playable.GetBehaviour().AnimName = AnimName;
        playable.GetBehaviour().TriggerUnitName = TriggerUnitName;
        return playable;
    }
}
