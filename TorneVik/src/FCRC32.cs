/*
 * Computes standard CRC-32 checksums (reflected polynomial 0xEDB88320) a byte at a time, using a
 * table the static constructor fills once. An instance is used by calling Init, then Update or
 * UpdateByte, then GetDigest. The static helpers send every call through the one shared instance
 * sCRC32 and reset it first.
 */
using System;
using System.Text;

public class FCRC32
{
	public static readonly uint[] Table;
	/// <summary>
	/// Each entry is the byte value shifted through eight rounds of the polynomial, so Table[0]
	/// stays 0.
	/// </summary>
	static FCRC32() {
		Table = new uint[256];
		for (uint i = 0; i < 256; i++)
		{
			uint r = i;
			for (int j = 0; j < 8; j++)
			{
				if ((r & 1) != 0)
				{
					r = (r >> 1) ^ 0xEDB88320;
				}
				else
				{
					r >>= 1;
				}
			}
			Table[i] = r;
		}
	}

	uint _value = 0xFFFFFFFF;

	public void Init()
	{
		_value = 0xFFFFFFFF;
	}

	public void UpdateByte(byte b)
	{
		_value = Table[((byte)_value) ^ b] ^ (_value >> 8);
	}

	public void Update(byte[] data, uint offset, Int64 size)
	{
		for (uint i = 0; i < size; i++) {
			_value = Table[(byte)_value ^ data[offset + i]] ^ (_value >> 8);
		}
	}

	/// <summary>
	/// The final inversion undoes the all-ones start value, so empty input gives 0xFFFFFFFF ^
	/// 0xFFFFFFFF = 0.
	/// </summary>
	public uint GetDigest() { return _value ^ 0xFFFFFFFF; }

	public static FCRC32 sCRC32 = new FCRC32();

	public static UInt32 CalculateDigest(byte[] data, uint offset, Int64 size) {
		sCRC32.Init();
		sCRC32.Update(data, offset, (long)size);
		return sCRC32.GetDigest();
	}

	public static UInt32 CalculateDigest(byte[] data) {
		return CalculateDigest(data, 0, data.LongLength);
	}

	public static UInt32 CalculateDigest(string str) {
		sCRC32.Init();
		return CalculateDigest(System.Text.Encoding.ASCII.GetBytes(str));
	}

	public static bool VerifyDigest(UInt32 digest, byte[] data, uint offset, Int64 size)
	{
		return (CalculateDigest(data, offset, size) == digest);
	}
}
