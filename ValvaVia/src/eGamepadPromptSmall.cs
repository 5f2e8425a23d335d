/// <summary>
/// Small prompt glyphs by gamepad button, as Rewired action ids.
/// </summary>
public enum eGamepadPromptSmall
{
	BUTTON_B = RewiredConsts.Action.Cancel,
}
