// Stand-in for Facepunch.Steamworks' SteamClient: the connection to a running Steam client. No
// Steam client runs here, so Init fails as the real one does without a client, the client never
// becomes valid or logged on, and nothing reaches a Steam server.
using System;

namespace Steamworks
{
	public static class SteamClient
	{
		public static bool IsValid { get { return false; } }

		public static SteamId SteamId { get { throw NotRunning(); } }
		public static string Name { get { throw NotRunning(); } }

		/// <summary>Fails: there is no Steam client to connect to.</summary>
		public static void Init(uint appid, bool asyncCallbacks = true)
		{
			throw new Exception("SteamApi_Init returned false. Steam isn't running, couldn't find Steam, App ID is unreleased, or the App ID isn't owned.");
		}

		/// <summary>With no connection there are no callbacks to run.</summary>
		public static void RunCallbacks()
		{
		}

		public static void Shutdown()
		{
		}

		static Exception NotRunning()
		{
			return new InvalidOperationException("The Steam client is not initialized.");
		}
	}
}
