/*
 * Pushes a pushable target unit away from the source along a grid row or column. The direction
 * runs from the source's tile center to the target's. Same-tile cases fall back to the source's
 * facing. The push is refused for uninterruptible actions, for units whose prototype lacks the
 * pushable tag, and for diagonal placements.
 */
using System;
using System.Xml;
using UnityEngine;

public class FEffectPush : FEffect<FContext>
{
    public float Speed
    {
        get;
        protected set;
    }

    public float Tiles
    {
        get;
        protected set;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml( root )) { return false; }

        // Both default to 0 when absent and are passed unchanged to `DoPush`.
        Speed = root.GetAttrib( "Speed", Speed );
        Tiles = root.GetAttrib( "Tiles", Tiles );

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
        FEffectPush casted = (FEffectPush)effect;
        casted.Speed = Speed;
        casted.Tiles = Tiles;
    }

    public override bool Apply(FContext context)
    {
        if ((context == null) || (context.Target == null) || (context.Source == null)) { return false; }
        if (context.Target.ProtoUnit == null) { return false; }

        // Only the first control action is checked; an uninterruptible one blocks the push.
        FUnitAction action = context.Target.GetFirstControlAction();

        if (action != null)
        {
            if (!action.IsInterruptible)
            {
                return false;
            }
        }

        if (!context.Target.ProtoUnit.IsTag( FSimTagManager.PushableTagID )) { return false; }

        FPoint2 targetTile = FWorld.SimToTile( context.Target.SimPosition );
        FPoint2 sourceTile = FWorld.SimToTile( context.Source.SimPosition );

        // Example: source (2,3) and target (4,5) differ on both axes and are rejected; (2,3) and
        // (2,7) share x and are accepted.
        if ((sourceTile.x != targetTile.x) &&
            (sourceTile.z != targetTile.z))
        {
            return false;
        }

        Vector3 targetSimPos = FWorld.TileCenterToSim( targetTile.x, targetTile.z );
        Vector3 sourceSimPos = FWorld.TileCenterToSim( sourceTile.x, sourceTile.z );

        // Using tile centers keeps the direction on a grid axis even when units stand off-center.
        Vector3 dir = targetSimPos - sourceSimPos;
        // When both units share a tile, the difference is zero, so the source's facing supplies
        // the direction instead.
        if (dir == Vector3.zero)
        {
            Vector2 facingDir = context.Source.GetDirFromFacing();
            dir = new Vector3( facingDir.x, 0.0f, facingDir.y );
        }

        // Unit length, so `Speed` and `Tiles` alone set how far and fast the push goes.
        dir.Normalize();

        context.Target.DoPush( dir, Speed, Tiles );

        return true;
    }
}
