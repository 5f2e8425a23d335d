using System.Collections.Generic;

/// <summary>
/// A bit array of any length; bits never set read as clear.
/// </summary>
public class FDynamicBitArray
{
	protected List<uint> mWords = new List<uint>();

	public bool IsBitSet(int index)
	{
		if (index < 0)
		{
			return false;
		}

		int word = index >> 5;
		if (word >= mWords.Count)
		{
			return false;
		}
		return (mWords[word] & (1u << (index & 31))) != 0;
	}
}
