/*
 * Effect that sets the GoTreeName of a prototype unit, which is looked up by name from
 * FProtoUnitManager. LoadXml requires ProtoUnitName but lets GoTreeName be empty. Apply writes the
 * name onto the prototype and, if that prototype carries the player-character tag, calls RefreshGO
 * on the world's solo and co-op units.
 */
using System.Xml;

public class FEffectSetProtoUnitGoTreeName : FEffect<FContext>    
{
    #region Instance Properties
    public string ProtoUnitName { get; protected set; } = string.Empty;
    public string GoTreeName { get; protected set; } = string.Empty;
    #endregion
        
    public FEffectSetProtoUnitGoTreeName() { }

    public override bool LoadXml(XmlElement root)
    {
        #region Sanity
        if (!base.LoadXml(root)) { return false; }
        #endregion

        ProtoUnitName = root.GetAttrib("ProtoUnitName", string.Empty);
        // An empty GoTreeName is accepted and passed to SetGoTreeName unchanged.
        GoTreeName    = root.GetAttrib("GoTreeName", string.Empty);

        #region Sanity
        if (string.IsNullOrEmpty(ProtoUnitName)) { return false; }
        #endregion

        return true;        
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        FEffectSetProtoUnitGoTreeName castEffect = (FEffectSetProtoUnitGoTreeName)effect;
        castEffect.ProtoUnitName = this.ProtoUnitName;
        castEffect.GoTreeName = this.GoTreeName;
    }

    public override bool Apply(FContext context)
    {
        #region Sanity
        if (context == null || string.IsNullOrEmpty(this.ProtoUnitName)) { return false; }
        #endregion

        FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(this.ProtoUnitName);
        
        #region Sanity
        // An unknown ProtoUnitName makes Apply return false without changing anything.
        if (protoUnit == null) { return false; }
        #endregion

        protoUnit.SetGoTreeName(this.GoTreeName);
        // Only a prototype tagged as the player character triggers the refresh, and only when the
        // context has a world; a missing solo or co-op unit is skipped.
        if (protoUnit.IsTag(FSimTagManager.PlayerCharacterTagID) && context.World != null)
        {
            if (context.World.SoloUnit != null) context.World.SoloUnit.RefreshGO();
            if (context.World.CoopUnit != null) context.World.CoopUnit.RefreshGO();
        }
        
        return true;
    }
}
