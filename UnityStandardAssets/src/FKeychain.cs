/// <summary>
/// Always reports the keychain as unavailable; setters discard their input, and getters return null
/// for every key.
/// </summary>
public class FKeychain
{
	public static bool Available
	{
		get
		{
			return false;
		}
	}

	public static void SetString(string key, string val, bool compressed)
	{
	}

	public static string GetString(string key, bool compressed)
	{
		return null;
	}

	public static void SetBytes(string key, byte[] bytes)
	{
	}

	public static byte[] GetBytes(string key)
	{
		return null;
	}
}
