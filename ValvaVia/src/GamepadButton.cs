/// <summary>
/// Gamepad buttons as Rewired action ids; Start is the options/pause button.
/// </summary>
public enum GamepadButton
{
	Start = RewiredConsts.Action.OptionsMenu,
}
