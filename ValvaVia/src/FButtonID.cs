/// <summary>
/// Input actions (Rewired action ids) of the crafting panel; the same buttons as the inventory
/// panel uses for confirm, filter, close and paging.
/// </summary>
public enum FButtonID
{
	CraftItem = RewiredConsts.Action.Select,
	SortItems = RewiredConsts.Action.FaceButtonTop,
	Cancel = RewiredConsts.Action.Cancel,
	Inventory = RewiredConsts.Action.ShowInventory,
	PreviousCarousel = RewiredConsts.Action.TabPrev,
	NextCarousel = RewiredConsts.Action.TabNext,
}
