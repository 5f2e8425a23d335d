/*
 * Grants a stack of the item named by Item to a unit's inventory. The amount is either fixed in
 * data or copied from a unit's own Quantity, and the result can be shown as a flyoff over the
 * receiving unit. LoadXml reads each setting with its current value as the default, so a missing
 * attribute keeps the property initialiser. DeepCopyData mirrors every setting into a clone. Apply
 * then resolves the item prototype, the amount and the receiver before adding the item.
 */
using System.Xml;
using UnityEngine;

public class FEffectGrantItem : FEffect<FContext>
{
    public string Item { get; set; }

    /// <summary>
    /// A negative value means the amount is not fixed in data; only then do the two Use*Quantity
    /// flags take effect.
    /// </summary>
    public int Quantity { get; set; } = -1;
    public bool UseSourceQuantity { get; set; } = false;
    public bool UseTargetQuantity { get; set; } = false;
    public bool ShowFlyoff { get; set; } = true;
    public bool IgnoreInventoryLimit { get; set; } = true;
    public override bool LoadXml(XmlElement root)
    {
        Item = root.GetAttrib("Item", Item);
        Quantity = root.GetAttrib("Quantity", Quantity);
        UseSourceQuantity = root.GetAttrib("UseSourceQuantity", UseSourceQuantity);
        UseTargetQuantity = root.GetAttrib("UseTargetQuantity", UseTargetQuantity);
        ShowFlyoff = root.GetAttrib("ShowFlyoff", ShowFlyoff);
        IgnoreInventoryLimit = root.GetAttrib("IgnoreInventoryLimit", IgnoreInventoryLimit);
        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        FEffectGrantItem rhs = (FEffectGrantItem)effect;
        rhs.Item = this.Item;
        rhs.Quantity = this.Quantity;
        rhs.UseSourceQuantity = this.UseSourceQuantity;
        rhs.UseTargetQuantity = this.UseTargetQuantity;
        rhs.ShowFlyoff = this.ShowFlyoff;
        rhs.IgnoreInventoryLimit = this.IgnoreInventoryLimit;
    }


    public override bool Apply(FContext context)
    {
        // validation
        if (context == null || (context.Source == null && context.Target == null))
        {
            return false;
        }

        FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(Item);

        if (protoUnit == null)
        {
            return false;
        }
        
        // if the quantity is < 0(unspecified) and we use the source's quantity, use it
        int quantityToGrant = Quantity;
        FUnit target = context.Target;
        // UseSourceQuantity is checked first, so when both flags are set the source's quantity
        // wins. Example: Quantity -1 and Source.Quantity 3 grant 3 items to Target.
        if (quantityToGrant < 0 && UseSourceQuantity)
        {
            if (context.Source == null)
            {
                return false;
            }
            quantityToGrant = context.Source.Quantity;
            target = context.Target;
        }
        else if (quantityToGrant < 0 && UseTargetQuantity)
        {
            // In this branch the roles swap: the amount comes from Target and the item goes to
            // Source.
            quantityToGrant = context.Target.Quantity;
            target = context.Source;
        }

        // target can still be null here, because the validation only requires one of Source or
        // Target. The check below covers a null unit as well as a missing Inventory.
        if (target == null || target.Inventory == null)
        {
            return false;
        }
        bool added = target.Inventory.AddAndCreateItem(protoUnit, quantityToGrant, true, IgnoreInventoryLimit, false);
        if (ShowFlyoff)
        {
            if (added == false)
            {
                target.FlyoffError(FLoc.GetString("Inventory.Full.Item"));
            }
            else
            {
                string lootText = FLootHelper.GetLootFlyoffString(protoUnit, quantityToGrant);
                target.FlyoffText(FlyoffTypes.Loot, lootText, -1, -1, false, 0.0f);
            }
        }
        
        // Returns true even when the inventory rejected the item; only the error flyoff reports
        // that outcome.
        return true;
    }
}
