/// <summary>
/// Input actions (Rewired action ids) of the trinket picker.
/// </summary>
public enum eFantagridsActions
{
	UI_CANCEL_CURRENT_ACTION = RewiredConsts.Action.Cancel,
	UI_PANEL_BUTTON_3 = RewiredConsts.Action.Select,
}
