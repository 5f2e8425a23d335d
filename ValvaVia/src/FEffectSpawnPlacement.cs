/*
 * Effect that asks the world to spawn the unique placement matching a tag read from XML, and
 * returns the world's result as its own. A missing Tag attribute becomes an empty string, which is
 * still passed to SpawnUniquePlacement.
 */
using System.Xml;
using UnityEngine;

public class FEffectSpawnPlacement : FEffect<FContext>    
{
    #region Instance Properties
    public string Tag { get; protected set; }

    #endregion
        
    public FEffectSpawnPlacement() { }

    public override bool LoadXml(XmlElement root)
    {
        #region Sanity
        if (!base.LoadXml(root)) { return false; }            
        #endregion

        Tag = root.GetAttrib("Tag", "");

        return true;            
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        ((FEffectSpawnPlacement)effect).Tag = this.Tag;
    }

    public override bool Apply(FContext context)
    {
        #region Sanity
        if (context == null || context.World == null) { return false; }
        #endregion

        return context.World.SpawnUniquePlacement(Tag);            
    }
}
