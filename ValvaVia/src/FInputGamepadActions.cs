/// <summary>
/// Input actions (Rewired action ids) of the in-game menu panels.
/// </summary>
public static class FInputGamepadActions
{
	public const int Interaction = RewiredConsts.Action.Interact;
	public const int MenuBack = RewiredConsts.Action.Cancel;
	public const int MenuPause = RewiredConsts.Action.OptionsMenu;
	// The HUD buttons that step to the next and previous menu panel.
	public const int HUDTrinkets = RewiredConsts.Action.TabNext;
	public const int HUDClass = RewiredConsts.Action.TabPrev;
}
