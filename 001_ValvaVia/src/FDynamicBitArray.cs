using System.Collections.Generic;

/// <summary>
/// A bit array that grows as bits are set; bits never set read as clear.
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

	public void SetBit(int index, bool value)
	{
		if (index < 0)
		{
			return;
		}

		int word = index >> 5;
		while (word >= mWords.Count)
		{
			mWords.Add(0);
		}

		if (value)
		{
			mWords[word] |= 1u << (index & 31);
		}
		else
		{
			mWords[word] &= ~(1u << (index & 31));
		}
	}
}
