/*
 * Effect that shows or hides the world page's timer panel. On, Timer and LocTitle are read from
 * XML and passed straight to ShowTimerPanel.
 */
using System.Xml;

public class FEffectTimerPanel : FEffect<FContext>    
{
    #region Instance Properties
    public bool On { get; protected set; }
    public string Timer { get; protected set; }
    public string LocTitle { get; protected set; }
    #endregion

    public override bool LoadXml(XmlElement root)
    {
        #region Sanity
        if (!base.LoadXml(root)) { return false; }          
        #endregion

        On       = root.GetAttrib("On", On);
        Timer    = root.GetAttrib("Timer", Timer);
        LocTitle = root.GetAttrib("LocTitle", LocTitle);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        FEffectTimerPanel castEffect = (FEffectTimerPanel)effect;
        castEffect.On       = this.On;
        castEffect.Timer    = this.Timer;
        castEffect.LocTitle = this.LocTitle;
    }

    public override bool Apply(FContext context)
    {
        #region Sanity
        // Only a non-null context is required; the panel call goes through the global
        // FApp.PageWorld, not through the context's world.
        if (context == null) { return false; }
        #endregion

        FApp.PageWorld.ShowTimerPanel(On, Timer, LocTitle);
        return true;
    }
}
