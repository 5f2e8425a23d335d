/*
 * Plays a video file named in XML through the shared video player. `LoadXml` requires a valid file
 * name. `Apply` still requires a context with both target and world before starting playback,
 * though it uses neither.
 */
using System.Xml;
using UnityEngine;

public class FEffectPlayVideo : FEffect<FContext>
{
    public string VideoFile
    {
        get;
        protected set;
    }

    public FEffectPlayVideo()
    {
        VideoFile = "";
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml( root )) { return false; }

        VideoFile = root.GetAttrib( "VideoFile", VideoFile );
        // Loading fails on a missing or invalid file name, so a loaded instance always has one.
        if (!VideoFile.Valid()) { return false; }

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
        FEffectPlayVideo casted = (FEffectPlayVideo)effect;
        casted.VideoFile = this.VideoFile;
    }

    public override bool Apply(FContext context)
    {
        if ((context == null) || (context.Target == null) || (context.World == null)) { return false; }

        // The video does not depend on which unit triggered the effect.
        FVideoPlayer.Play( VideoFile );

        return true;
    }
}
