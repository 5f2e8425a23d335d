/// <summary>
/// Helpers on string, forwarding to FCoreUtil.
/// </summary>
public static class StringExtensions
{
	/// <summary>
	/// True for a string that is neither null nor empty.
	/// </summary>
	public static bool Valid(this string str)
	{
		return FCoreUtil.Valid(str);
	}

	public static string RemovePrefix(this string str, string prefix)
	{
		return FCoreUtil.RemovePrefix(str, prefix);
	}
}
