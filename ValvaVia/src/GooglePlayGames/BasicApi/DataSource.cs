/*
 * Chooses whether reads may use the cache or must go to the network; ReadCacheOrNetwork is zero.
 */
namespace GooglePlayGames.BasicApi
{
	public enum DataSource
	{
		ReadCacheOrNetwork,
		ReadNetworkOnly
	}
}
