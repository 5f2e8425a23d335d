/*
 * Leaderboard time spans Daily, Weekly and AllTime numbered 1 to 3; zero is unnamed.
 */
namespace GooglePlayGames.BasicApi
{
	public enum LeaderboardTimeSpan
	{
		Daily = 1,
		Weekly,
		AllTime
	}
}
