/// <summary>
/// Multiplayer mode is Arranged or MatchMade, with None as zero.
/// </summary>
public enum MultiplayerMode
{
	None,
	Arranged,
	MatchMade
}
