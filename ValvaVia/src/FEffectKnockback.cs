/*
 * Pushes the context's target directly away from the source, using strength, distance, velocity
 * and an optional stun read from data. The stun time is extended by the source's stun duration
 * bonus at the moment the effect applies.
 */
using System.Xml;
using UnityEngine;

public class FEffectKnockback : FEffect<FContext>
{
    public float Strength { get; protected set; } = 0.5f;
    public float Distance { get; protected set; }
    public float Velocity { get; protected set; }
    public float StunStrength { get; protected set; }
    public float StunTime { get; protected set; }

    public FEffectKnockback() : base() { }

    public override bool LoadXml(XmlElement root)
    {
        if (base.LoadXml(root) == false)
        {
            return false;
        }

        Strength = root.GetAttrib("Strength", Strength);
        Distance = root.GetAttrib("Distance", Distance);
        Velocity = root.GetAttrib("Velocity", Velocity);
        StunStrength = root.GetAttrib("StunStrength", StunStrength);
        StunTime = root.GetAttrib("StunTime", StunTime);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectKnockback rhs = (FEffectKnockback)effect;
        rhs.Strength = this.Strength;
        rhs.Distance = this.Distance;
        rhs.Velocity = this.Velocity;
        rhs.StunStrength = this.StunStrength;
        rhs.StunTime = this.StunTime;
    }

    public override bool Apply(FContext context)
    {
        // Source, target and world are all required; if any one is missing the effect fails.
        if (context == null || context.Source == null || context.Target == null || context.World == null)
        {
            return false;
        }

        Vector3 targetPosition = context.Target.SimPosition;
        Vector3 sourcePosition = context.Source.SimPosition;
        // Example: a source at (0,0,0) and a target at (3,0,4) give a direction of (3,0,4), which
        // normalizes to (0.6,0,0.8).
        Vector3 dir = targetPosition - sourcePosition;

        // Units at exactly the same position give a zero vector with no direction. In that case
        // the source's facing is used, with its 2D x and y mapped onto the x and z axes.
        if (dir == Vector3.zero)
        {
            Vector2 dir2 = context.Source.GetDirFromFacing();
            dir = new Vector3(dir2.x, 0.0f, dir2.y);
        }

        dir.Normalize();
        // Example: StunTime 1.5 with a source bonus of 0.5 stuns the target for 2.0.
        context.Target.DoKnockBack(context.Source.ID, Strength, dir, Distance, Velocity, StunStrength, StunTime + context.Source.StunDurationBonus.Value);

        return true;
    }
}
