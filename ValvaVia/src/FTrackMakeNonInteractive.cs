/*
 * Declares a Timeline track type that holds only FPlayableClipMakeNonInteractive clips.
 */
using UnityEngine.Timeline;

[TrackColor(0.855f, 0.903f, 0.87f)]
[TrackClipType(typeof(FPlayableClipMakeNonInteractive))]
public class FTrackMakeNonInteractive : TrackAsset {
}
