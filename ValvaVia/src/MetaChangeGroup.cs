/// <summary>
/// Groups a meta change can target, from player and inventory to quest and crafting station.
/// </summary>
public enum MetaChangeGroup
{
	None,
	Player,
	Inventory,
	NewThings,
	RandomSeedQueue,
	Pack,
	Level,
	Reward,
	Individual,
	Quest,
	CraftingStation
}
