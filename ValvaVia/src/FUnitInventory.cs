/// <summary>
/// Inventory owned by one unit that forwards add and change notifications to that unit and its
/// world. AddAndCreateItem adds an item from its proto, creating a unit per item for instanced
/// types.
/// </summary>
[SaveVersion(0)]
public class FUnitInventory : FInventory, ISaveRef
{
    public FUnit Unit { get; protected set; }
    
    /// <summary>
    /// Leaves Unit unset; LoadInternal restores it from the savegame reference.
    /// </summary>
    public FUnitInventory() //use when loading
        : base()
    {
    }

    /// <summary>
    /// unit.SimID is read in the base call, so unit must be non-null. Init clears Unit, so it has
    /// to run before the assignment.
    /// </summary>
    public FUnitInventory(FUnit unit)
        : base(unit.SimID)
    {
        Init();
        Unit = unit;
        if (Unit != null)
        {
            mWorld = unit.World;
        }
    }

    public void Init ()
    {
        Unit = null;
    }

    public override string ToString()
    {
        return Unit.LogName + ":Inventory: ";
    }

    public void SetSharedInventory (FInventory sharedInventory)
    {
        mSharedInventory = sharedInventory;
    }

    public bool AddAndCreateItem (FProtoUnit protoUnit, int quantity, bool doPostLoad, bool ignoreInventoryLimit = false, bool fromLoad = false)
    {
        if (protoUnit == null)
        {
            return false;
        }

        // Instanced items get a unit each, created and added one at a time with quantity 1. The
        // first failure returns false, and items added before it stay in the inventory.
        if (protoUnit.InstancedInventory)
        {
            for (int i = 0; i < quantity; i++)
            {
                FUnit goldUnit = mWorld.CreateUnitForInventory(protoUnit, Unit.Player, doPostLoad);
                if (goldUnit == null)
                {
                    return false;
                }

                if (!AddItem(goldUnit, goldUnit.ProtoUnit, 1, ignoreInventoryLimit, fromLoad))
                {
                    return false;
                }
            }

            return true;
        }
        else
        {
            // Non-instanced items are stored as a count with no unit behind them.
            return AddItem(null, protoUnit, quantity, ignoreInventoryLimit, fromLoad);
        }
    }

    protected override void HandleAddedToInventory (FUnit unit)
    {
        unit.HandleAddedToInventory(Unit);
    }

    protected override void HandleInventoryChanged (FProtoUnit item, int amount, bool fromLoad)
    {
        mWorld.HandleInventoryChanged(Unit, item, amount);
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        // Written after the base data, and LoadInternal reads it back in the same order.
        writer.WriteRef(Unit);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        Unit = reader.ReadRef<FUnit>();
    }
}
