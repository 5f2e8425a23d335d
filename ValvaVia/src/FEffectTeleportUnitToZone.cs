/*
 * Effect that moves the target unit to a random passable tile of a named zone and then stops it. A
 * target already inside the zone is left where it is and counts as success.
 */
using System.Xml;
using UnityEngine;

public class FEffectTeleportUnitToZone : FEffect<FContext>    
{
    #region Instance Properties
    public string Zone { get; protected set; }
    #endregion
        
    public FEffectTeleportUnitToZone() { }

    public override bool LoadXml(XmlElement root)
    {
        #region Sanity
        if (!base.LoadXml(root)) { return false; }
        #endregion
        
        Zone = root.GetAttrib("Zone", Zone);
        return true;            
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        ((FEffectTeleportUnitToZone)effect).Zone = this.Zone;
    }

    public override bool Apply(FContext context)
    {
        #region Sanity
        if (context == null || context.World == null || context.Target == null) { return false; }
        #endregion

        FZone zone = context.World.GetZone(Zone);
        #region Sanity
        // An unknown zone name fails, and so does a zone without a passable tile for this unit.
        if (zone == null) { return false; }
        #endregion

        if (zone.UnitsInside.Contains(context.Target)) { return true; }

        FTile teleportTile = zone.GetRandomPassableTile(context.World, context.Target);
        #region Sanity
        if (teleportTile == null) { return false; }
        #endregion

        // The unit is placed on the center of the chosen tile, and DoStop runs after the move.
        context.Target.SetSimPosition(FWorld.TileCenterToSim(teleportTile.Position.x, teleportTile.Position.z), true);
        context.Target.DoStop(false);
        return true;
    }
}
