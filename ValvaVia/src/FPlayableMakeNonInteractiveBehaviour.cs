using UnityEngine.Playables;

/// <summary>
/// Reports to the world on every frame of the clip; the world turns input off while any such clip
/// reported during the last frame and back on once none does.
/// </summary>
public class FPlayableMakeNonInteractiveBehaviour : PlayableBehaviour
{
    public override void PrepareFrame(Playable playable, FrameData info)
    {
        if (FApp.World != null)
        {
            FApp.World.TriggeredNonInteractive();
        }
    }
}
