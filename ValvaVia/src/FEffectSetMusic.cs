/*
 * Effect that starts the music track named by its Name attribute through the global sound manager.
 * LoadXml rejects an element without a Name. Apply fails when there is no sound manager or no
 * name.
 */
using System.Xml;

public class FEffectSetMusic : FEffect<FContext>    
{
    #region Instance Properties
    public string Name { get; protected set; } = string.Empty;
    #endregion
        
    public FEffectSetMusic() { }

    public override bool LoadXml(XmlElement root)
    {
        #region Sanity
        if (!base.LoadXml(root)) { return false; }
        #endregion

        // The current Name, empty by default, is the fallback, so a missing attribute leads to the
        // rejection just below.
        Name = root.GetAttrib("Name", Name);

        #region Sanity
        if (string.IsNullOrEmpty(Name)) { return false; }
        #endregion

        return true;        
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        ((FEffectSetMusic)effect).Name = this.Name;
    }

    public override bool Apply(FContext context)
    {
        #region Sanity
        if (FApp.SoundManager == null || string.IsNullOrEmpty(this.Name)) { return false; }
        #endregion

        FApp.SoundManager.PlayMusic(Name, 0.25f, 0.25f, true, 0.25f);
        
        return true;
    }
}
