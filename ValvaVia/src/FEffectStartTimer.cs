/*
 * Effect that starts the world timer named by its Timer attribute and returns the result of the
 * world's StartTimer. DeepCopyData carries the name to copies. Without a context or world, Apply
 * returns false.
 */
using System.Xml;

public class FEffectStartTimer : FEffect<FContext>    
{
    #region Instance Properties
    public string Timer { get; set; }       
    #endregion

    public override bool LoadXml(XmlElement root)
    {
        #region Sanity
        if (!base.LoadXml(root)) { return false; }
        #endregion

        Timer = root.GetAttrib("Timer", this.Timer);
        
        return true;            
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        ((FEffectStartTimer)effect).Timer = this.Timer;
    }

    public override bool Apply(FContext context)
    {
        #region Sanity
        if (context == null || context.World == null) { return false; }
        #endregion

        return context.World.StartTimer(Timer);            
    }
}
