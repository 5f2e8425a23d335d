/*
 * Turns a unit tagged as an escort into its player's escort. Its AI switches to Buddy, it is
 * registered with its player, and the player panels and control units are resynced.
 */
using System.Xml;
using UnityEngine;

public class FEffectMakeEscort : FEffect<FContext>
{
    public bool UseSourceAsTarget { get; protected set; }

    public FEffectMakeEscort() : base() { }

    public override bool LoadXml(XmlElement root)
    {
        if (base.LoadXml(root) == false)
        {
            return false;
        }

        UseSourceAsTarget = root.GetAttrib("UseSourceAsTarget", UseSourceAsTarget);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectMakeEscort rhs = (FEffectMakeEscort)effect;
        rhs.UseSourceAsTarget = this.UseSourceAsTarget;
    }

    public override bool Apply(FContext context)
    {
        // validation
        if (context == null)
        {
            return false;
        }

        FUnit unit = context.Target;

        // UseSourceAsTarget swaps in the source, replacing the target even when a target is set.
        if (UseSourceAsTarget)
        {
            unit = context.Source;
        }

        if (unit == null)
        {
            return false;
        }

        // Units without the escort tag are rejected before any state changes.
        if (unit.IsTag(FSimTagManager.EscortUnitTagID) == false)
        {
            return false;
        }

        unit.SwitchUnitAI("Buddy");

        unit.Player.SetEscortUnit(unit);

        // Each sync is skipped when its page or world is absent; the effect still succeeds.
        if (FApp.PageWorld != null)
        {
            FApp.PageWorld.SyncPlayerPanels();
        }

        if (context.World != null)
        {
            context.World.SyncControlUnits();
        }

        return true;
    }
}
