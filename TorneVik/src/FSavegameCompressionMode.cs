/// <summary>
/// LZMA is the zero value, so an unset mode means LZMA, not None.
/// </summary>
public enum FSavegameCompressionMode
{
	LZMA,
	LZ4,
	None,
	// Names the game uses for the same modes; INVALID (reader only) means "whatever the file says"
	BestCompression = LZMA, GZip = LZ4, Uncompressed = None, Nothing = None, INVALID = -1,
}
