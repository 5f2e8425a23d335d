/// <summary>
/// Placement choices: row center, first or last on the source player's side, or map center.
/// </summary>
public enum PlacementHelperMode
{
	None,
	RowCenter,
	RowFirstOnSourcePlayerSide,
	RowLastOnSourcePlayerSide,
	MapCenter
}
