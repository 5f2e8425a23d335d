/*
 * Removes a quantity of a named item prototype from the context target's inventory. The name is
 * looked up as a prototype on every apply and passed straight to `RemoveItem`. The effect reports
 * success whenever the target and inventory exist.
 */
using System.Xml;
using UnityEngine;

public class FEffectRemoveItem : FEffect<FContext>
{
    public string Item
    {
        get;
        set;
    }

    public int Quantity
    {
        get;
        set;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml( root )) { return false; }

        Item = root.GetAttrib( "Item", Item );
        // Defaults to 0 when the attribute is absent.
        Quantity = root.GetAttrib( "Quantity", Quantity );

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
        FEffectRemoveItem casted = (FEffectRemoveItem)effect;
        casted.Item = this.Item;
        casted.Quantity = this.Quantity;
    }

    public override bool Apply(FContext context)
    {
        if ((context == null) || (context.Target == null) || (context.Target.Inventory == null)) { return false; }

        FProtoUnit item = FProtoUnitManager.GetProtoUnit( Item );
        // A null first argument is passed, and the result of the removal is not checked.
        context.Target.Inventory.RemoveItem( null, item, Quantity );

        return true;
    }
}
