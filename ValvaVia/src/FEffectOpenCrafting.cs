/*
 * Opens the crafting page for the player who owns the source unit. Apply requires the world page,
 * a world, and a context with a source. AllowCrafting is passed to the page exactly as read from
 * data.
 */
using System.Xml;

// Umbrella effect that opens up crafting pages.
public class FEffectOpenCrafting : FEffect<FContext>
{
    public string CraftingUnitName { get; set; } = "";
    public bool AllowCrafting { get; set; }

    public FEffectOpenCrafting() : base()
    {
        CraftingUnitName = "";
        AllowCrafting = false;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (base.LoadXml(root) == false)
        {
            return false;
        }

        CraftingUnitName = root.GetAttrib("CraftingUnitName", CraftingUnitName);
        AllowCrafting = root.GetAttrib("AllowCrafting", AllowCrafting);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectOpenCrafting rhs = (FEffectOpenCrafting)effect;
        rhs.CraftingUnitName = this.CraftingUnitName;
        rhs.AllowCrafting = this.AllowCrafting;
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

        // The source unit, not the target, decides which player the page is shown for.
        FUnit cookingUnit = context.Source;
        if (cookingUnit == null)
        {
            return false;
        }

        // The Rewired input player comes from the source unit's owning player.
        Rewired.Player player = cookingUnit.Player.RewiredPlayer;
        page.ShowCrafting(player, AllowCrafting, true);
        return true;
    }
}
