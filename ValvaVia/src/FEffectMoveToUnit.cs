/*
 * Sends the context's target to a unit carrying TargetTag, either by teleporting it there or by
 * issuing a move command. Candidates are gathered from the world for the context's player. The
 * first candidate is used unless Randomize picks one at random.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FEffectMoveToUnit : FEffect<FContext>
{
    public string TargetTag { get; protected set; }
    public bool Randomize { get; protected set; }
    public bool Run { get; protected set; }
    public bool Teleport { get; protected set; }
    public bool IgnoreObstructionRadius { get; protected set; }

    public override bool LoadXml(XmlElement root)
    {
        if (base.LoadXml(root) == false)
        {
            return false;
        }
        
        TargetTag = root.GetAttrib("TargetTag", TargetTag);
        Randomize = root.GetAttrib("Randomize", Randomize);
        Run = root.GetAttrib("Run", Run);
        Teleport = root.GetAttrib("Teleport", Teleport);
        IgnoreObstructionRadius = root.GetAttrib("IgnoreObstructionRadius", IgnoreObstructionRadius);

        return true;
    }
    
    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectMoveToUnit rhs = (FEffectMoveToUnit)effect;
        rhs.TargetTag = this.TargetTag;
        rhs.Randomize = this.Randomize;
        rhs.Run = this.Run;
        rhs.Teleport = this.Teleport;
        rhs.IgnoreObstructionRadius = this.IgnoreObstructionRadius;
    }
    
    public override bool Apply(FContext context)
    {
        if (context == null || context.Target == null || context.World == null)
        {
            return false;
        }

        List<FUnit> units = new List<FUnit>();
        // GetUnitsByTags fills the list in place; an empty result fails the effect.
        context.World.GetUnitsByTags(context.Player, null, new FTargetTags(TargetTag), null, false, units);

        if (units.Count <= 0)
        {
            return false;
        }

        int index = 0;
        if (Randomize)
        {
            // The upper bound is exclusive, so with 3 candidates the index is 0, 1 or 2.
            index = FRandom.Generic.RangeIntExclusive(0, units.Count);
        }

        if (Teleport)
        {
            // Teleporting places the target on the chosen unit's position and then issues a stop.
            context.Target.SetSimPosition(units[index].SimPosition, true, false);
            context.Target.DoStop();
        }
        else
        {
            FMoveParameters moveParams = new FMoveParameters();
            // Running and walking exclude each other: Run true allows only running, and Run false
            // allows only walking.
            moveParams.CanRun = Run;
            moveParams.CanWalk = !Run;
            moveParams.IgnoreObstructionRadius = IgnoreObstructionRadius;

            // A non-null result from DoMove is treated as failure here; a null result lets the
            // effect succeed.
            if (context.Target.DoMove(context.World.GetAndIncrementNextCommandID(), units[index], units[index].SimPosition, 0.0f, moveParams) != null)
            {
                return false;
            }
        }

        return true;
    }
}
