using System.Collections.Generic;
using System.IO;

/// <summary>
/// Kerning pairs of a dynamic font, read from its "&lt;font resource&gt;Kern" binary asset: a
/// sequence of little-endian records, each UInt16 first char, UInt16 second char and Int16 amount,
/// up to the end of the stream. Amounts are in the font's kerning units (the text builder scales
/// them to the point size). A pair is looked up by (first &lt;&lt; 16) | second.
/// </summary>
public class FKerningPairs
{
	protected Dictionary<int, int> mPairs = new Dictionary<int, int>();

	public void Read(Stream stream)
	{
		using (BinaryReader reader = new BinaryReader(stream))
		{
			while (stream.Length - stream.Position >= 6)
			{
				int first = reader.ReadUInt16();
				int second = reader.ReadUInt16();
				int amount = reader.ReadInt16();
				mPairs[(first << 16) | second] = amount;
			}
		}
	}

	/// <summary>
	/// 0 for a pair that has no kerning.
	/// </summary>
	public int GetPair(int key)
	{
		int amount;
		if (mPairs.TryGetValue(key, out amount))
		{
			return amount;
		}
		return 0;
	}
}
