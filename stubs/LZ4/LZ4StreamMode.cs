// Stand-in for the LZ4 stream library's LZ4.LZ4StreamMode.
namespace LZ4
{
	public enum LZ4StreamMode
	{
		Compress,
		Decompress,
	}
}
