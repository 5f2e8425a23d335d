// Stand-in for Facepunch.Steamworks' SteamUserStats: achievements are kept by Steam, which is not
// running here, so there are none to list or unlock.
using System.Collections.Generic;
using Steamworks.Data;

namespace Steamworks
{
	public static class SteamUserStats
	{
		public static IEnumerable<Achievement> Achievements
		{
			get { yield break; }
		}
	}
}
