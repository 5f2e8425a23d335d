/// <summary>
/// Gamepad sticks and buttons (Rewired action ids) read by the button selection nodes: the left
/// stick moves the selection, the right stick drives a selected slider, A presses.
/// </summary>
public static class FGamepad
{
	public const int AXIS_JOYL_X = RewiredConsts.Action.UIHoriz;
	public const int AXIS_JOYL_Y = RewiredConsts.Action.UIVert;
	public const int HOR_JOY = RewiredConsts.Action.ScrollHoriz;
	public const int VERT_JOY = RewiredConsts.Action.ScrollVert;
	public const int A = RewiredConsts.Action.Select;
}
