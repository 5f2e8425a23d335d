/*
 * Effect that rolls the loot table named in XML and hands the resulting prototype units to
 * FLootHelper, which applies them from the target unit in the context's world. Celebrate is passed
 * through to the helper. Apply needs a context, a world and a target.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FEffectSpawnLoot : FEffect<FContext>    
{
    #region Instance Properties
    public string LootTable { get; set; }
    public bool Celebrate { get; set; }
    #endregion

    public override bool LoadXml(XmlElement root)
    {
        LootTable = root.GetAttrib("LootTable", LootTable);
        Celebrate = root.GetAttrib("Celebrate", Celebrate);
        
        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectSpawnLoot castEffect = (FEffectSpawnLoot)effect;
        castEffect.LootTable = this.LootTable;
        castEffect.Celebrate = this.Celebrate;
    }

    public override bool Apply(FContext context)
    {
        #region Sanity
        if (context == null || context.World == null || context.Target == null) { return false; }
        #endregion
        
        List<FProtoUnit> protoUnits = FLootHelper.RollLootTable(context, LootTable);
        // Apply returns true after this call whatever the roll produced, including an empty
        // result.
        FLootHelper.ApplyLootTableResultsFromUnit(context.Target, context.World, protoUnits, context.Target, this.Celebrate);
        return true;            
    }    
}
