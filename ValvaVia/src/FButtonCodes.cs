/// <summary>
/// Input axes (Rewired action ids) for scrolling a view with the gamepad stick.
/// </summary>
public static class FButtonCodes
{
	public const int GamepadStickX = RewiredConsts.Action.ScrollHoriz;
	public const int GamepadStickY = RewiredConsts.Action.ScrollVert;
}
