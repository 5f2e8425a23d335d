// Stand-in for Facepunch.Steamworks' SteamRemoteStorage (Steam Cloud files). Without a Steam
// client the cloud is off, holds no files, and refuses writes and deletes.
namespace Steamworks
{
	public static class SteamRemoteStorage
	{
		public static bool IsCloudEnabled { get { return false; } }

		public static bool FileExists(string filename)
		{
			return false;
		}

		public static byte[] FileRead(string filename)
		{
			return null;
		}

		public static bool FileWrite(string filename, byte[] data)
		{
			return false;
		}

		public static bool FileDelete(string filename)
		{
			return false;
		}
	}
}
