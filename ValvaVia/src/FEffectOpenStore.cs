/*
 * Opens an inventory view between the target unit's player and a store unit. By default the store
 * is the context source. A configured `StoreUnitName` replaces the source with the world unit of
 * that unique name. XML loading reads only that name on top of the base data.
 */
using System;
using System.Xml;
using UnityEngine;

public class FEffectOpenStore : FEffect<FContext>
{
    public string StoreUnitName
    {
        get;
        set;
    }

    public FEffectOpenStore()
    {
        // An empty name means "use `context.Source`" in `Apply`.
        StoreUnitName = "";
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml( root )) { return false; }

        StoreUnitName = root.GetAttrib( "StoreUnitName", StoreUnitName );

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
        FEffectOpenStore casted = (FEffectOpenStore)effect;
        casted.StoreUnitName = this.StoreUnitName;
    }

    public override bool Apply(FContext context)
    {
        FPageWorld page = FApp.PageWorld;
        if (page == null) { return false; }
        FWorld world = FApp.World;
        if (world == null) { return false; }

        if (context == null) { return false; }

        FUnit target = context.Target;
        if (target == null) { return false; }

        FUnit source = context.Source;
        // With a name set, a failed lookup yields null and the effect fails, rather than falling
        // back to the source.
        if (!String.IsNullOrEmpty(StoreUnitName)) { source = world.GetUnitByUniqueName(StoreUnitName); }

        if (source == null) { return false; }

        // Assumes the target has a player; the inventory is opened for that player's input.
        Rewired.Player player = target.Player.RewiredPlayer;

        page.ShowInventory(player, true, source, false);
        return true;
    }
}
