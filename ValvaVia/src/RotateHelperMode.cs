/// <summary>
/// Rotation choices keyed to tile Y on screen or to the player's side.
/// </summary>
public enum RotateHelperMode
{
	None,
	KeepOnScreenByTileY,
	FromPlayerSideKeepOnScreen,
	FromPlayerSide
}
