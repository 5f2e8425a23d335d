/// <summary>
/// LZMA is the zero value, so an unset mode means LZMA, not None.
/// </summary>
public enum FSavegameCompressionMode
{
	LZMA,
	LZ4,
	None,
}
