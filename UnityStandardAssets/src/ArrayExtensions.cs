/// <summary>
/// Helpers on arrays.
/// </summary>
public static class ArrayExtensions
{
	public static bool CompareByteArrays(this byte[] a, byte[] b)
	{
		return FCoreUtil.CompareByteArrays(a, b);
	}

	public static bool Contains(this int[] array, int value)
	{
		// Array.IndexOf gives -1 when the value is absent, so any index of zero or above means
		// found.
		return System.Array.IndexOf(array, value) >= 0;
	}
}
