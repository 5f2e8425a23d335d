/// <summary>
/// Input actions (Rewired action ids) of the map panel.
/// </summary>
public static class FInput
{
	public const int UI_Pause = RewiredConsts.Action.OptionsMenu;
	public const int UI_MapCancel = RewiredConsts.Action.Cancel;
	public const int PrevPage = RewiredConsts.Action.TabPrev;
	public const int NextPage = RewiredConsts.Action.TabNext;
}
