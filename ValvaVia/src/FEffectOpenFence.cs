/*
 * Opens the inventory page for the source unit's player, paired with a proximity unit. That unit
 * is the target by default, or a unit looked up by FenceUnitName. Apply needs the world page, a
 * world, a context and a source, and fails if no proximity unit can be found.
 */
using System.Xml;

// Umbrella effect that opens up inventories.  Since Vaults, Chests and Tombs all share an inventory page, this 
// should be able to open up both of those things.
public class FEffectOpenFence : FEffect<FContext>
{
    public string FenceUnitName { get; set; } = "";

    public FEffectOpenFence() : base()
    {
        FenceUnitName = "";
    }

    public override bool LoadXml(XmlElement root)
    {
        if (base.LoadXml(root) == false)
        {
            return false;
        }

        FenceUnitName = root.GetAttrib("FenceUnitName", FenceUnitName);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectOpenFence rhs = (FEffectOpenFence)effect;
        rhs.FenceUnitName = this.FenceUnitName;
    }

    public override bool Apply(FContext context)
    {
        FPageWorld page = FApp.PageWorld;
        if (page == null)
        {
            return false;
        }

        FWorld world = FApp.World;
        if (world == null)
        {
            return false;
        }

        if (context == null)
        {
            return false;
        }

        FUnit inventoryCrate = context.Source;
        if (inventoryCrate == null)
        {
            return false;
        }

        // allow an override for FenceUnitName
        FUnit proximityObject = context.Target;
        // A non-empty name replaces the target even when a target is set. If that name matches no
        // unit, the effect fails rather than falling back to the target.
        if (!string.IsNullOrEmpty(FenceUnitName))
        {
            proximityObject = world.GetUnitByUniqueName(FenceUnitName);
        }

        if (proximityObject == null)
        {
            return false;
        }

        // The Rewired input player comes from the source unit's owning player, not from the
        // proximity unit.
        Rewired.Player player = inventoryCrate.Player.RewiredPlayer;
        page.ShowInventory(player, true, proximityObject, true);
        return true;
    }
}
