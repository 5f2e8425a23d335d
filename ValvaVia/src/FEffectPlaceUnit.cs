/*
 * Spawns a unit of a named prototype for the source's player, facing the way the source faces. The
 * unit can be snapped to a nearby passable tile or dropped at the source's exact position. It can
 * then inherit base damage from the source: either the full amount of one damage type, or only the
 * part above the source prototype's base for another. Each inheritance applies only to a
 * non-negative damage type ID.
 */
using System.Xml;
using UnityEngine;

public class FEffectPlaceUnit : FEffect<FContext>
{
    public string ProtoUnit
    {
        get;
        protected set;
    }

    public int TileRadius
    {
        get;
        protected set;
    }

    /// <summary>
    /// True by default: the unit is placed on a found tile near the source rather than at its raw
    /// position.
    /// </summary>
    public bool RequirePassableTile
    {
        get;
        protected set;
    } = true;

    /// <summary>
    /// Damage type whose full source base damage is added to the spawned unit; negative disables
    /// it.
    /// </summary>
    public int InheritedDamageTypeID
    {
		get;
		protected set;
	} = -1;

    /// <summary>
    /// Damage type for which only the source's base damage above its prototype's base is added;
    /// negative disables it.
    /// </summary>
    public int InheritedDamageTypeWithBaseOffsetID
    {
		get;
		protected set;
	} = -1;

    public override bool LoadXml(XmlElement root)
    {
        // A missing `ProtoUnit` attribute leaves null, and `Apply` then fails at the prototype
        // lookup.
        ProtoUnit = root.GetAttrib( "ProtoUnit", null );
        TileRadius = root.GetAttrib( "TileRadius", 0 );
        RequirePassableTile = root.GetAttrib( "RequirePassableTile", RequirePassableTile );

        string inheritedDamage = root.GetAttrib("InheritedDamageType", null);
        InheritedDamageTypeID = FDamageTypeManager.GetDamageTypeIDFromName(inheritedDamage);
        string inheritedDamageWithBaseOffset = root.GetAttrib("InheritedDamageTypeWithBaseOffset", null);
        InheritedDamageTypeWithBaseOffsetID = FDamageTypeManager.GetDamageTypeIDFromName(inheritedDamageWithBaseOffset);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
        FEffectPlaceUnit casted = (FEffectPlaceUnit)effect;
        casted.ProtoUnit = ProtoUnit;
        casted.TileRadius = TileRadius;
        casted.RequirePassableTile = RequirePassableTile;
        casted.InheritedDamageTypeID = InheritedDamageTypeID;
        casted.InheritedDamageTypeWithBaseOffsetID = InheritedDamageTypeWithBaseOffsetID;
    }

    public override bool Apply(FContext context)
    {
        if (context == null) { return false; }

        FWorld world = context.World;
        if (world == null) { return false; }

        FUnit source = context.Source;
        if (source == null) { return false; }

        // Resolved by name on every apply.
        FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit( ProtoUnit );
        if (protoUnit == null) { return false; }

        FUnit newUnit = null;

        if (RequirePassableTile)
        {
            // The search starts from the center of the source's tile, not its exact position.
            FPoint2 sourcePosition = source.TilePosition;
            Vector3 simPosition = FWorld.TileCenterToSim( sourcePosition.x, sourcePosition.z );

            // A negative radius is treated as 0, which limits the search to a radius of 0 tiles.
            int tileRadius = Mathf.Max( TileRadius, 0 );
            FTile placeTile = FTileHelper.GetClosestTileWithinTileRadiusToSimPos( world, simPosition, sourcePosition, 0, tileRadius, true );
            // When no tile is found, no unit is created, yet the effect still returns true below.
            if (placeTile != null)
            {
                Vector3 placeSimPosition = FWorld.TileCenterToSim( placeTile.Position.x, placeTile.Position.z );
                newUnit = world.CreateUnit( protoUnit, source.Player.Name, placeSimPosition, source.Facing );
            }
        }
        else
        {
            // No tile search here; the unit appears exactly where the source stands.
            newUnit = world.CreateUnit( protoUnit, source.Player.Name, source.SimPosition, source.Facing );
        }

        if(newUnit != null && InheritedDamageTypeID >= 0 )
        {
            // Only a positive source damage is inherited, and it is added on top of the new unit's
            // own base.
            float damage = source.GetBaseDamage(InheritedDamageTypeID);
            if(damage > 0f)
            {
                FDeltaFloat baseDamage = newUnit.BaseDamage.Get(InheritedDamageTypeID);
                if(baseDamage != null)
                {
                    baseDamage.AddAdd(damage, -1);
                }
            }
        }
        if (newUnit != null && InheritedDamageTypeWithBaseOffsetID >= 0)
        {
            // Example: source base 15 and prototype base 10 gives 5 added; source 8 against
            // prototype 10 gives -2, so nothing is added.
            float damage = source.GetBaseDamage(InheritedDamageTypeWithBaseOffsetID);
            damage -= source.ProtoUnit.GetBaseDamage(InheritedDamageTypeWithBaseOffsetID);
            if (damage > 0f)
            {
                FDeltaFloat baseDamage = newUnit.BaseDamage.Get(InheritedDamageTypeWithBaseOffsetID);
                if (baseDamage != null)
                {
                    baseDamage.AddAdd(damage, -1);
                }
            }
        }

        return true;
    }
}
