/*
 * Leaderboard collections numbered from 1, so the default zero matches no member.
 */
namespace GooglePlayGames.BasicApi
{
	public enum LeaderboardCollection
	{
		Public = 1,
		Social
	}
}
