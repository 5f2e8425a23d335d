/*
 * Effect that plays the cinematic timeline file named in XML through FApp.CinematicManager. Apply
 * needs a context with a world, a cinematic manager and a TimelineFile accepted by
 * FCoreUtil.Valid; otherwise it returns false and nothing plays.
 */
using System.Xml;

public class FEffectStartCinematic : FEffect<FContext>    
{
    #region Instance Properties
    public string TimelineFile { get; protected set; }
    #endregion
        
    public FEffectStartCinematic() { }

    public override bool LoadXml(XmlElement root)
    {
        TimelineFile = root.GetAttrib("TimelineFile", TimelineFile); 

        return true;            
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        ((FEffectStartCinematic)effect).TimelineFile = this.TimelineFile;
    }

    public override bool Apply(FContext context)
    {
        #region Sanity
        if (context == null || context.World == null) { return false; }
        if (FApp.CinematicManager == null) { return false; }
        if (FCoreUtil.Valid(TimelineFile) == false) { return false; }
        #endregion

        FApp.CinematicManager.PlayCinematicFile(TimelineFile);
        return true;            
    }
}
