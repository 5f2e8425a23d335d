// Stand-in for Facepunch.Steamworks' SteamFriends: avatars come from Steam, which is not running
// here, so every request answers with no image.
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
	public static class SteamFriends
	{
		public static Task<Image?> GetSmallAvatarAsync(SteamId steamid)
		{
			return Task.FromResult<Image?>(null);
		}

		public static Task<Image?> GetMediumAvatarAsync(SteamId steamid)
		{
			return Task.FromResult<Image?>(null);
		}

		public static Task<Image?> GetLargeAvatarAsync(SteamId steamid)
		{
			return Task.FromResult<Image?>(null);
		}
	}
}
