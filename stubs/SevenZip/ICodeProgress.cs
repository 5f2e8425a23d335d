// Stand-in for the 7-Zip LZMA SDK's SevenZip.ICodeProgress (callers pass null).
namespace SevenZip
{
	public interface ICodeProgress
	{
	}
}
