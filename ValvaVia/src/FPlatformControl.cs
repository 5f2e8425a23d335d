/// <summary>
/// The input actions (Rewired action ids) behind the platform's standard menu controls.
/// </summary>
public static class FPlatformControl
{
	public const int UIMenu = RewiredConsts.Action.OptionsMenu;
	public const int UICancel = RewiredConsts.Action.Cancel;
}
