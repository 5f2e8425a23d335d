/// <summary>
/// Gamepad stick axes (Rewired action ids) used to scroll lists.
/// </summary>
public static class FGamepadInput
{
	public const int RightStickX = RewiredConsts.Action.ScrollHoriz;
	public const int RightStickY = RewiredConsts.Action.ScrollVert;
}
