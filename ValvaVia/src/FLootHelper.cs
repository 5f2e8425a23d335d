/*
 * Turns loot tables into spawned units and handles picking loot up. RollLootTable evaluates a
 * named table into a flat list of proto units, repeating each one by its quantity. The two Apply
 * methods then place those units in the world, either around a source unit or on random passable
 * tiles of a room. CanPickup checks a pickup and ReceiveLoot performs one; both first resolve a
 * PickupAlias, so that the aliased proto unit decides inventory handling, messages and effects.
 * The remaining helpers choose a unit's loot table name and build the localized flyoff texts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class FLootHelper
{
    /// <summary>
    /// Returns an empty list, never null, when the name is empty, the table is unknown, or
    /// evaluation yields no results.
    /// </summary>
    public static List<FProtoUnit> RollLootTable(FContext context, string lootTableName)
    {
        List<FProtoUnit> lootResults = new List<FProtoUnit>();
        if (string.IsNullOrEmpty(lootTableName) == true)
        {
            return lootResults;
        }

        FVisLootTable lootTable = FApp.VisLootTableManager.GetLootTable(lootTableName);
        if (lootTable == null)
        {
            return lootResults;
        }

        List<string> results = lootTable.Evaluate(context, FRandom.Generic);
        if (results == null || results.Count <= 0)
        {
            return lootResults;
        }

        for (int i = 0; i < results.Count; i++)
        {
            string r = results[i];
            if (string.IsNullOrEmpty(r))
            {
                continue;
            }

            string unitID = "";
            int quantity = 1;

            // Each result is either a bare unit ID or "unitID.quantity". For example, "Coin.3"
            // adds three Coin entries. A result with more than one dot is skipped.
            if (r.Contains(".") == false)
            {
                unitID = r;
                quantity = 1;
            }
            else
            {
                string[] tokens = r.Split('.');
                if (tokens.Length != 2)
                {
                    continue;
                }
                unitID = tokens[0];
                // Convert.ToInt32 throws a FormatException on a non-numeric quantity, and nothing
                // here catches it.
                quantity = Convert.ToInt32(tokens[1]);
            }

            // A quantity of zero or less, or an unknown unit ID, drops that result without any
            // message.
            if (quantity <= 0)
            {
                continue;
            }

            FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(unitID);
            if (protoUnit == null)
            {
                continue;
            }

            // The same proto unit reference is added once per unit of quantity, so callers receive
            // one list item for each unit to spawn.
            for (int q = 0; q < quantity; q++)
            {
                lootResults.Add(protoUnit);
            }
        }

        return lootResults;
    }

    /// <summary>
    /// Spawns one unit for each result around sourceUnit. Nothing happens if the source, the world
    /// or the list is null, and null list items are skipped.
    /// </summary>
    public static void ApplyLootTableResultsFromUnit(FUnit sourceUnit, FWorld world, List<FProtoUnit> lootTableResults, FUnit optionalRecipientUnit = null, bool forceCelebrate = false)
    {
        if (sourceUnit == null || world == null || lootTableResults == null)
        {
            return;
        }

        Vector3 sourcePos = sourceUnit.SimPosition;

        int count = lootTableResults.Count;
        for (int i = 0; i < count; i++)
        {
            FProtoUnit protoUnit = lootTableResults[i];
            if (protoUnit == null)
            {
                continue;
            }

            // Pickups always spawn at the exact source position, owned by World. They are given a
            // loot-item action that carries the optional recipient and the source unit.
            if (protoUnit.IsTag(FSimTagManager.PickupTagID) == true)
            {
                FUnit pickupUnit = world.CreateUnit(protoUnit, "World", sourcePos, FAnim2DEntry.AnimFacing.Down);
                if (pickupUnit != null)
                {
                    pickupUnit.ForceCelebrateWhenPickedUp = forceCelebrate;
                    FUnitActionLootItem lootUnitPickupAction = new FUnitActionLootItem(pickupUnit, -1, optionalRecipientUnit, sourceUnit, new Vector3(-1, -1, -1));
                    if (lootUnitPickupAction != null)
                    {
                        pickupUnit.AddAction(lootUnitPickupAction);
                    }
                }
            }
            else
            {
                string owner = "World";
                // Units tagged Mob are owned by Player2. Every other non-pickup unit is owned by
                // World.
                if (protoUnit.IsTag(FSimTagManager.MobTagID) == true)
                {
                    owner = "Player2";
                }

                if (protoUnit.SpawnAtLootSourcePosition == true)
                {
                    world.CreateUnit(protoUnit, owner, sourcePos, FAnim2DEntry.AnimFacing.Down);
                }
                else if (protoUnit.SpawnAtLootSourceGroundPosition == true)
                {
                    // Drops the height component: for example, (4, 2.5, 7) becomes (4, 0, 7).
                    Vector3 groundPos = Vector3.Scale(sourcePos, new Vector3(1, 0, 1));
                    world.CreateUnit(protoUnit, owner, groundPos, FAnim2DEntry.AnimFacing.Down);
                }
                else
                {
                    // Otherwise the unit goes on a random tile within the source proto unit's
                    // LootDropRadius of the source tile. If no tile comes back, that unit is not
                    // spawned.
                    FPoint2 cellPos = FWorld.SimToTile(sourcePos);
                    FTile cell = FTileHelper.GetRandomTileWithinTileRadius(world, cellPos, 0, sourceUnit.ProtoUnit.LootDropRadius, true, true);
                    if (cell != null)
                    {
                        Vector3 location = FWorld.TileCenterToSim(cell.Position.x, cell.Position.z);
                        world.CreateUnit(protoUnit, owner, location, FAnim2DEntry.AnimFacing.Down);
                    }
                }
            }
        }
    }

    public static void ApplyLootTableResultsFromRoom(FRoom room, FWorld world, List<FProtoUnit> lootTableResults)
    {
        if (room == null || world == null || lootTableResults == null)
        {
            return;
        }

        // Works on a copy, so invalid tiles can be discarded without changing the proto room's
        // coordinate list.
        List<FPoint2> coords = new List<FPoint2>(room.ProtoRoom.TileCoords);
        int count = lootTableResults.Count;
        for (int i = 0; i < count; i++)
        {
            FProtoUnit unit = lootTableResults[i];
            if (unit != null)
            {
                FPoint2? point = null;
                // Draws random coordinates until one is valid and passable, removing each bad one
                // so the loop must end. If the list runs out, the method returns and the remaining
                // results are not spawned. Good tiles stay in the list, so several results can
                // land on the same tile.
                while (point == null)
                {
                    if (coords.Count == 0)
                    {
                        return;
                    }
                    int randomIndex = FRandom.Generic.RangeInt(0, coords.Count - 1);
                    if (FTileHelper.IsTileValidAndPassable(world, coords[randomIndex]) == true)
                    {
                        point = coords[randomIndex];
                    }
                    else
                    {
                        coords.RemoveAt(randomIndex);
                    }
                }

                Vector3 location = FWorld.TileCenterToSim(point.Value.x, point.Value.z);
                // Room pickups get no recipient and no source unit, and celebration is always off.
                if (unit.IsTag(FSimTagManager.PickupTagID) == true)
                {
                    FUnit pickupUnit = world.CreateUnit(unit, "World", location, FAnim2DEntry.AnimFacing.Down);
                    if (pickupUnit != null)
                    {
                        pickupUnit.ForceCelebrateWhenPickedUp = false;
                        FUnitActionLootItem lootUnitPickupAction = new FUnitActionLootItem(pickupUnit, -1, null, null, new Vector3(-1, -1, -1));
                        if (lootUnitPickupAction != null)
                        {
                            pickupUnit.AddAction(lootUnitPickupAction);
                        }
                    }
                }
                else
                {
                    string owner = "World";
                    if (unit.IsTag(FSimTagManager.MobTagID) == true)
                    {
                        owner = "Player2";
                    }
                    world.CreateUnit(unit, owner, location, FAnim2DEntry.AnimFacing.Down);
                }
            }
        }
    }

    /// <summary>
    /// Resolves the PickupAlias, if there is one, and lets the loot unit apply the effect of the
    /// resolved proto unit. An alias that names no known proto unit makes this do nothing.
    /// </summary>
    public static void ApplyLootEffect(FUnit recipientUnit, FUnit lootUnit)
    {
        if (recipientUnit == null)
        {
            return;
        }

        if (lootUnit == null)
        {
            return;
        }

        FProtoUnit pickupUnit = lootUnit.ProtoUnit;
        if (string.IsNullOrEmpty(pickupUnit.PickupAlias) == false)
        {
            pickupUnit = FProtoUnitManager.GetProtoUnit(pickupUnit.PickupAlias);
            if (pickupUnit == null)
            {
                return;
            }
        }

        lootUnit.ApplyLootEffect(recipientUnit, pickupUnit);
    }

    /// <summary>
    /// Only loot tagged Pickup can be picked up, and the recipient's own CanPickup decides the
    /// rest. The error flyoff appears only when flyoffError is set and neither the loot's proto
    /// unit nor its alias target is tagged AutoPickup, so automatic pickups fail silently.
    /// </summary>
    public static bool CanPickup(FUnit recipientUnit, FUnit lootUnit, bool flyoffError)
    {
        if (recipientUnit == null || lootUnit == null)
        {
            return false;
        }

        if (lootUnit.IsTag(FSimTagManager.PickupTagID) == false)
        {
            return false;
        }

        FProtoUnit pickupUnit = lootUnit.ProtoUnit;
        if (string.IsNullOrEmpty(pickupUnit.PickupAlias) == false)
        {
            pickupUnit = FProtoUnitManager.GetProtoUnit(pickupUnit.PickupAlias);
            if (pickupUnit == null)
            {
                return false;
            }
        }

        int pickupQuantity = lootUnit.Quantity;
        if (recipientUnit.CanPickup(lootUnit, pickupUnit, pickupQuantity) == false)
        {
            if (flyoffError == true &&
                pickupUnit.IsTag(FSimTagManager.AutoPickupTagID) == false &&
                lootUnit.ProtoUnit.IsTag(FSimTagManager.AutoPickupTagID) == false)
            {
                recipientUnit.FlyoffError(GetLootPickupFailString(pickupUnit, pickupQuantity));
            }
            return false;
        }

        return true;
    }

    public static bool ReceiveLoot(FWorld world, FUnit recipientUnit, FUnit lootUnit)
    {
        if (world == null || recipientUnit == null || lootUnit == null || lootUnit.ProtoUnit == null)
        {
            return false;
        }

        FProtoUnit pickupUnit = lootUnit.ProtoUnit;
        if (string.IsNullOrEmpty(pickupUnit.PickupAlias) == false)
        {
            pickupUnit = FProtoUnitManager.GetProtoUnit(pickupUnit.PickupAlias);
            if (pickupUnit == null)
            {
                return false;
            }
        }

        int pickupQuantity = lootUnit.Quantity;
        bool removeUnit = false;
        bool refreshRenderer = false;
        // With instanced inventory, the loot unit itself is handed to Pickup and stays in the
        // world; only its GameObject is released afterwards. For other items, null is passed and
        // the loot unit is queued for removal. SkipActualPickup skips the inventory call but still
        // removes the unit and applies its effect.
        if (pickupUnit.InstancedInventory == true)
        {
            // When an instanced pickup fails, the method returns without an error flyoff; the
            // non-instanced path below does show one.
            if (recipientUnit.Pickup(lootUnit, pickupUnit, pickupQuantity) == false)
            {
                return false;
            }

            refreshRenderer = true;
        }
        else
        {
            if (pickupUnit.SkipActualPickup == false && recipientUnit.Pickup(null, pickupUnit, pickupQuantity) == false)
            {
                recipientUnit.FlyoffError(GetLootPickupFailString(pickupUnit, pickupQuantity));
                return false;
            }

            removeUnit = true;
        }

        float yOffset = 0.0f;
        // When the recipient starts a pickup celebration, the loot unit is neither removed nor
        // released here, and the flyoff text is raised by 112.
        if (lootUnit.CelebrateWhenPickedUp == true)
        {
            if (recipientUnit.DoPickupCelebrate(lootUnit) == true)
            {
                yOffset = 112.0f;
                removeUnit = false;
                refreshRenderer = false;
            }
        }

        if (pickupUnit.DoPickupFlyoff == true)
        {
            string flyoff = GetLootFlyoffString(pickupUnit, pickupQuantity);
            recipientUnit.FlyoffText(FlyoffTypes.Loot, flyoff, -1, -1, false, yOffset);
        }

        // The effect uses the alias-resolved proto unit and runs before removal is queued, so the
        // loot unit still exists while the effect applies.
        lootUnit.ApplyLootEffect(recipientUnit, pickupUnit);

        if (removeUnit)
        {
            world.QueueUnitForRemoval(lootUnit);
        }
        else if (refreshRenderer)
        {
            lootUnit.ReleaseGO();
        }

        return true;
    }

    /// <summary>
    /// The unit's LootTableOverride takes priority over the proto unit's UseLootTable. The result
    /// is an empty string when neither is set.
    /// </summary>
    public static string GetLootTable(FUnit sourceUnit)
    {
        if (sourceUnit == null)
        {
            return string.Empty;
        }

        if (string.IsNullOrEmpty(sourceUnit.LootTableOverride) == false)
        {
            return sourceUnit.LootTableOverride;
        }

        FProtoUnit sourceProtoUnit = sourceUnit.ProtoUnit;
        if (sourceProtoUnit != null && string.IsNullOrEmpty(sourceProtoUnit.UseLootTable) == false)
        {
            return sourceProtoUnit.UseLootTable;
        }

        return string.Empty;
    }

    /// <summary>
    /// The same LootTableOverride also takes priority over DeathLootTable, so one override replaces
    /// both kinds of table.
    /// </summary>
    public static string GetDeathLootTable(FUnit sourceUnit)
    {
        if (sourceUnit == null)
        {
            return string.Empty;
        }

        if (string.IsNullOrEmpty(sourceUnit.LootTableOverride) == false)
        {
            return sourceUnit.LootTableOverride;
        }

        FProtoUnit sourceProtoUnit = sourceUnit.ProtoUnit;
        if (sourceProtoUnit != null && string.IsNullOrEmpty(sourceProtoUnit.DeathLootTable) == false)
        {
            return sourceProtoUnit.DeathLootTable;
        }

        return string.Empty;
    }

    public static string GetLootFlyoffString(FUnit unit)
    {
        if (unit == null)
        {
            return string.Empty;
        }

        return GetLootFlyoffString(unit.ProtoUnit, unit.Quantity);
    }

    public static string GetLootFlyoffString(FProtoUnit protoUnit, int quantity)
    {
        if (protoUnit == null)
        {
            return string.Empty;
        }

        string flyoffString;

        // Money quantities are in hundredths. For example, 1250 gives money 12 and cents 50 for
        // the MoneyFormat string.
        if (protoUnit.IsTag(FSimTagManager.MoneyUnitTagID) == true)
        {
            int money = quantity / 100;
            int cents = quantity % 100;
            string moneyString = FLoc.Format("Resource.MoneyFormat", money, cents);
            flyoffString = FLoc.Format("Loot.Flyoff", moneyString);
        }
        else if (quantity > 1)
        {
            flyoffString = FLoc.Format("Loot.Flyoff.Quantity", protoUnit.VisibleName, quantity);
        }
        else
        {
            flyoffString = FLoc.Format("Loot.Flyoff", protoUnit.VisibleName);
        }

        return flyoffString;
    }

    public static string GetLootPickupFailString(FProtoUnit protoUnit, int quantity)
    {
        if (protoUnit == null)
        {
            return string.Empty;
        }

        string flyoffString;

        // Units tagged PowerUse get their own "full" message; every other unit gets the generic
        // one.
        if (protoUnit.IsTag(FSimTagManager.PowerUseTagID) == true)
        {
            flyoffString = FLoc.GetString("Loot.Flyoff.Full.PowerUse");
        }
        else
        {
            flyoffString = FLoc.GetString("Loot.Flyoff.Full");
        }
        
        return flyoffString;
    }
}
