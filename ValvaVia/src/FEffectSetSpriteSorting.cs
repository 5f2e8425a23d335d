/*
 * Effect that copies a SortOffsetY value from XML onto the target unit and then has the unit
 * recompute its sorting order. The offset stays 0 when the attribute is absent.
 */
using System.Xml;

public class FEffectSetSpriteSorting : FEffect<FContext>    
{
    #region Instance Properties
    public float SortOffsetY { get; protected set; }

    #endregion
        
    public FEffectSetSpriteSorting() { }

    public override bool LoadXml(XmlElement root)
    {
        #region Sanity
        if (!base.LoadXml(root)) { return false; }
        #endregion

        SortOffsetY = root.GetAttrib("SortOffsetY", SortOffsetY);

        return true;        
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        FEffectSetSpriteSorting castEffect = (FEffectSetSpriteSorting)effect;
        castEffect.SortOffsetY = this.SortOffsetY;
    }

    public override bool Apply(FContext context)
    {
        #region Sanity
        // Apply fails only when there is no context or target.
        if (context == null || context.Target == null) { return false; }
        #endregion

        context.Target.SortOffsetY = SortOffsetY;
        // Runs after the assignment so the recomputed order uses the new offset.
        context.Target.UpdateSortingOrder();

        return true;
    }
}
