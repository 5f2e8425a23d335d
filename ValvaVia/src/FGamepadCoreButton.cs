/// <summary>
/// Core gamepad buttons, valued as Rewired action ids.
/// </summary>
public enum FGamepadCoreButton
{
	// The back / cancel button.
	B = RewiredConsts.Action.Cancel,
}
