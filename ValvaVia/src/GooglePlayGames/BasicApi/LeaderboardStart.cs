/*
 * Start at top scores or around the player; values begin at 1, so zero is unnamed.
 */
namespace GooglePlayGames.BasicApi
{
	public enum LeaderboardStart
	{
		TopScores = 1,
		PlayerCentered
	}
}
