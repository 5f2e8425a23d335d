/// <summary>
/// Lets a type write itself to, and read itself back from, binary streams.
/// </summary>
public interface IBinReadWrite
{
	bool BinRead(FBinReader reader);
	void BinWrite(FBinWriter writer);
}
