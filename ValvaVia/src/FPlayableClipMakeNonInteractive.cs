using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Timeline clip (on an FTrackMakeNonInteractive track) that keeps the world's input off while it
/// plays.
/// </summary>
[System.Serializable]
public class FPlayableClipMakeNonInteractive : PlayableAsset
{
    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
    {
        return ScriptPlayable<FPlayableMakeNonInteractiveBehaviour>.Create(graph, 0);
    }
}
