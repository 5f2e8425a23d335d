/*
 * Assigns a named unit as the controlled unit for a player ID in the context's world. `Apply`
 * fails without a world or unit name. In new game plus it does nothing but reports success. Player
 * ID 2 is rewritten to 3 before the call.
 */
using System.Xml;

public class FEffectSetControlUnitForPlayer : FEffect<FContext>
{
    public string UnitName
    {
        get;
        protected set;
    }

    public int PlayerID
    {
        get;
        protected set;
    }

    public FEffectSetControlUnitForPlayer()
    {
        UnitName = "";
        // 0 unless XML supplies `PlayerID`.
        PlayerID = 0;
    }
    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml( root )) { return false; }

        UnitName = root.GetAttrib( "UnitName", UnitName );
        PlayerID = root.GetAttrib( "PlayerID", PlayerID );

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        FEffectSetControlUnitForPlayer casted = (FEffectSetControlUnitForPlayer)effect;
        casted.UnitName = this.UnitName;
        casted.PlayerID = this.PlayerID;
    }

    public override bool Apply(FContext context)
    {
        if ((context == null) || (context.World == null)) { return false; }
        if (string.IsNullOrEmpty(UnitName)) { return false; }

        if (FApp.PlayerMeta.IsNewGamePlus) { return true; }  // For new game plus, just assume that setup stuff was already done and leave things alone.

        // Assigns the property, so the instance keeps 3 afterward and later applies skip this
        // rewrite.
        if (PlayerID == 2) { PlayerID = 3; }

        // The `true` argument is passed unchanged to `SetControlUnit`.
        context.World.SetControlUnit( PlayerID, UnitName, true );

        return true;
    }
}
