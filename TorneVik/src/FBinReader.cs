/*
 * Reads values from a binary stream through a wrapped BinaryReader: primitives, nullable values,
 * arrays, lists, sets, dictionaries and IBinReadWrite objects. Nullable values carry a one-byte
 * presence flag before the value, and most collections carry a 4-byte int count before their
 * elements. Tagged chunks are checked by comparing CRC32 digests of tag strings, and BeginChunk
 * and EndChunk share a stack of expected end positions, so every BeginChunk must be matched by an
 * EndChunk or SkipRestOfChunk with the same tag, innermost first. UncompressAndRead unpacks an
 * LZMA, LZ4 or uncompressed block into another stream and rewinds that stream to position zero for
 * reading.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using TorneVik;
using System.Security.Cryptography;

/// <summary>
/// Binary Reader utility class designed to make it easy to read objects and primitives from a binary format / stream.
/// Most (if not all) core data structures are supported including dictionaries, arrays, hashsets, even nested ones.
/// </summary>
public class FBinReader: IDisposable
{
	/// <summary>
	/// The stream that every read consumes; Position and EnsureAvailable use it directly, and
	/// mReader wraps it.
	/// </summary>
	protected Stream mStream;
	protected BinaryReader mReader;
	/// <summary>
	/// Set by the first Dispose call so that later calls do nothing.
	/// </summary>
	private bool mDisposed = false;

	/// <summary>
	/// When using chunks, allow for chunking within chunks
	/// </summary>
	protected Stack<FChunkEntry> mChunkStack;

	/// <summary>
	/// Construct a reader for byte array
	/// </summary>
	/// <param name="bytes"></param>
	public FBinReader(byte[] bytes)
	{
		// Set the stream
		mStream = new MemoryStream(bytes);
		// The BinaryReader is created without leaveOpen, so closing it in Dispose also closes the
		// memory stream.
		mReader = new BinaryReader(mStream);
	}

	/// <summary>
	/// Construct a reader for byte array inside a range
	/// </summary>
	/// <param name="bytes"></param>
	public FBinReader(byte[] bytes, int index, int count)
	{
		// Set the stream
		mStream = new MemoryStream(bytes, index, count);
		mReader = new BinaryReader(mStream);
	}

	/// <summary>
	/// Construct a reader for an existing stream (which must be readable)
	/// </summary>
	/// <param name="stream"></param>
	public FBinReader(Stream stream)
	{
		// Set the stream
		mStream = stream;
		// The passed stream becomes owned by this reader: Dispose closes it through the
		// BinaryReader.
		mReader = new BinaryReader(mStream);
	}

	/// <summary>
	/// Create a file-backed FBinReader
	/// </summary>
	/// <param name="filename"></param>
	/// <returns></returns>
	public static FBinReader CreateForFile(string filename)
	{
		// FileShare.ReadWrite lets other handles keep the file open for reading or writing while
		// this reader has it; the FileStream is closed when the reader is disposed.
		FBinReader reader = new FBinReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
		return reader;
	}

	public static T Deserialize<T>(byte[] data) where T : IBinReadWrite, new()
	{
		FBinReader reader = new FBinReader(data);
		T res = new T();
		// A BinRead that reports failure gives default(T), which is null for reference types,
		// instead of a partly filled object.
		if (!res.BinRead(reader))
			return default(T);
		else
			return res;
	}

	public static T DeserializeBase64<T>(string base64Data) where T : IBinReadWrite, new()
	{
		// Convert.FromBase64String throws FormatException on malformed input before any
		// deserializing starts.
		byte[] data = Convert.FromBase64String(base64Data);
		return Deserialize<T>(data);
	}

	#region Reading

	public long Position
	{
		get { return mStream.Position; }
		// Setting this seeks the underlying stream directly, so it throws on streams that cannot
		// seek.
		set { mStream.Position = value; }
	}

    /// <summary>
    /// Returns the raw underlying stream, if you need to read from it directly.
    /// Do not use this stream to create a new FBinReader.
    /// </summary>
    public Stream Stream
    {
        get { return mStream; }
    }

    public int ReadInt()
	{
		return mReader.ReadInt32();
	}

	public int? ReadNullableInt()
	{
		// Format is a bool flag byte, then the 4-byte int only when the flag is true.
		int? res = null;
		if (mReader.ReadBoolean())
			res = mReader.ReadInt32();
		return res;
	}

    /// <summary>
    /// Works like ReadUint() but seeks back the previous read cursor position
    /// iff the value read is less than minValue.
    /// </summary>
    /// <param name="minValue"></param>
    /// <returns></returns>
    public uint TestReadUInt(uint minValue)
    {
        // The position is saved before the read so it can be restored; on a non-seekable stream
        // the four bytes stay consumed.
        long readPos = mReader.BaseStream.Position;
        uint val = ReadUInt();
        // The value is returned in both cases; only the cursor differs. For example, with minValue
        // 5 and a stored 3, the cursor returns to readPos and 3 is returned.
        if(val < minValue && mReader.BaseStream.CanSeek)
            mReader.BaseStream.Seek(readPos, SeekOrigin.Begin);
        return val;
    }

    public uint ReadUInt()
	{
		return mReader.ReadUInt32();
	}

	public long ReadLong()
	{
		return mReader.ReadInt64();
	}

	public short ReadShort()
	{
		return mReader.ReadInt16();
	}

	public DateTime ReadDateTime()
	{
		// The 64-bit value is passed to DateTime.FromBinary, which restores both the ticks and the
		// DateTimeKind.
		return DateTime.FromBinary(ReadLong());
	}

	public string ReadString()
	{
		// BinaryReader strings are a 7-bit encoded length prefix followed by the encoded bytes, so
		// they never read back as null; ReadNullableString adds a flag byte for that.
		return mReader.ReadString();
	}

	public string ReadNullableString()
	{
		if (!mReader.ReadBoolean())
			return null;
		else
			return mReader.ReadString();
	}

	public ulong? ReadNullableUInt64()
	{
		if (mReader.ReadBoolean())
			return mReader.ReadUInt64();
		else
			return null;
	}

	public DateTime? ReadNullableDateTime()
	{
		if(ReadBool())
			return ReadDateTime();
		else
			return null;
	}

	public decimal ReadDecimal()
	{
		// BinaryReader stores a decimal as 16 bytes.
		return mReader.ReadDecimal();
	}

	public float ReadFloat()
	{
		return mReader.ReadSingle();
	}

	public double ReadDouble()
	{
		return mReader.ReadDouble();
	}

	public FPoint2 ReadFPoint2()
	{
		// The order matters: x is read before y, so the data must store x first.
		int x = ReadInt();
		int y = ReadInt();
		return new FPoint2(x, y);
	}

	public bool ReadBool()
	{
		return mReader.ReadBoolean();
	}

	public byte ReadByte()
	{
		return mReader.ReadByte();
	}

	public ulong ReadUlong()
	{
		return mReader.ReadUInt64();
	}

	public ushort ReadUshort()
	{
		return mReader.ReadUInt16();
	}

	public int[] ReadIntArray()
	{
		int count = ReadInt();
		// A zero or negative count gives null, not an empty array.
		if (count <= 0)
			return null;
		// This runs before allocating, so a corrupt count larger than the remaining bytes throws
		// instead of building a huge array.
		EnsureAvailable(count, sizeof(int));
		int[] arr = new int[count];
		for (int i = 0; i < count; i++)
		{
			arr[i] = ReadInt();
		}
		return arr;
	}

    public uint[] ReadUIntArray()
    {
        int count = ReadInt();
        if (count <= 0)
            return null;
        EnsureAvailable(count, sizeof(uint));
        uint[] arr = new uint[count];
        for (int i = 0; i < count; i++)
        {
            arr[i] = ReadUInt();
        }
        return arr;
    }

    public List<int> ReadIntList(bool nullForEmpty = false)
    {
        int count = ReadInt();
        // Unlike the arrays, a zero or negative count gives an empty list unless nullForEmpty is
        // set.
        if (count <= 0)
            return nullForEmpty ? null : new List<int>();

        List<int> res = new List<int>();
        for (int i = 0; i < count; i++)
        {
            int val = ReadInt();
            res.Add(val);
        }
        return res;
    }

    public List<float> ReadFloatList(bool nullForEmpty = false)
    {
        int count = ReadInt();
        if (count <= 0)
            return nullForEmpty ? null : new List<float>();

        List<float> res = new List<float>();
        for (int i = 0; i < count; i++)
        {
            float val = ReadFloat();
            res.Add(val);
        }
        return res;
    }

    public List<double> ReadDoubleList(bool nullForEmpty = false)
    {
        int count = ReadInt();
        if (count <= 0)
            return nullForEmpty ? null : new List<double>();

        List<double> res = new List<double>();
        for (int i = 0; i < count; i++)
        {
            double val = ReadDouble();
            res.Add(val);
        }
        return res;
    }

    public List<long> ReadLongList(bool nullForEmpty = false)
    {
        int count = ReadInt();
        if (count <= 0)
            return nullForEmpty ? null : new List<long>();

        List<long> res = new List<long>();
        for (int i = 0; i < count; i++)
        {
            long val = ReadLong();
            res.Add(val);
        }
        return res;
    }

    public List<short> ReadShortList(bool nullForEmpty = false)
    {
        int count = ReadInt();
        if (count <= 0)
            return nullForEmpty ? null : new List<short>();

        List<short> res = new List<short>();
        for (int i = 0; i < count; i++)
        {
            short val = ReadShort();
            res.Add(val);
        }
        return res;
    }

    public List<bool> ReadBoolList(bool nullForEmpty = false)
    {
        int count = ReadInt();
        if (count <= 0)
            return nullForEmpty ? null : new List<bool>();

        List<bool> res = new List<bool>();
        for (int i = 0; i < count; i++)
        {
            bool val = ReadBool();
            res.Add(val);
        }
        return res;
    }

    public List<Guid> ReadGuidList(bool nullForEmpty = false)
    {
        int count = ReadInt();
        // With nullForEmpty false and a zero or negative count, the loop does not run and an empty
        // list is returned.
        if (count <= 0 && nullForEmpty)
            return null;

        List<Guid> res = new List<Guid>();
        for (int i = 0; i < count; i++)
        {
            Guid val = ReadGuid();
            res.Add(val);
        }
        return res;
    }

    public List<FPoint2> ReadFPoint2List(bool nullForEmpty = false)
    {
        int count = ReadInt();
        if (count <= 0)
            return nullForEmpty ? null : new List<FPoint2>();

        List<FPoint2> res = new List<FPoint2>();
        for (int i = 0; i < count; i++)
        {
            FPoint2 val = ReadFPoint2();
            res.Add(val);
        }
        return res;
    }

    public byte[] ReadByteArray(int count = -1)
	{
		// -1 means the length comes from a 4-byte prefix; any other value is an exact length with
		// no prefix, as ReadGuid uses.
		if (count == -1)
			count = ReadInt();
		if (count <= 0)
			return null;
		EnsureAvailable(count, sizeof(byte));

		byte[] arr = new byte[count];
		for (int i = 0; i < count; i++)
		{
			arr[i] = ReadByte();
		}
		return arr;
	}

    public byte[] ReadRawBytes(int count)
    {
        byte[] arr = new byte[count];
        // BinaryReader.Read returns how many bytes it got, and that count is not checked here, so
        // near the end of the stream the tail of arr stays zero.
        mReader.Read(arr, 0, count);
        return arr;
    }

    public BitArray ReadBitArray()
	{
		int count = ReadInt();
		// Bits are stored most significant bit first: bit i of the result comes from bit (7 - i %
		// 8) of byte i / 8.
		int idx = 7;
		byte curByte = 0;
		// The count is cast to long so that adding 7 cannot overflow; for example, 10 bits need
		// (10 + 7) / 8 = 2 bytes.
		EnsureAvailable(((long)count + 7) / 8, sizeof(byte));
		BitArray arr = new BitArray(count);
		for (int i = 0; i < count; i++)
		{
			if ((i % 8) == 0)
			{
				// Read the next byte
				curByte = ReadByte();
				idx = 7;	// Reinit index
			}
			// Example: a byte of 0xA0 (1010 0000) gives true, false, true, false, then four falses
			// for its eight bits.
			bool val = (curByte & (1 << idx)) != 0;
			arr.Set(i, val);
			idx--;
		}
		return arr;
	}

    public void ReadRawBytes(byte[] buff, int index, int count)
    {
        mReader.Read(buff, index, count);
    }

    public Guid ReadGuid()
	{
		// A GUID is exactly 16 raw bytes with no length prefix; the Guid constructor interprets
		// them in its own byte order.
		return new Guid(ReadByteArray(16));
	}

	public Guid? ReadNullableGuid()
	{
		if (mReader.ReadBoolean())
			return ReadGuid();
		else
			return null;
	}

	public List<string> ReadStringList(bool nullForEmpty = false)
	{
		int count = ReadInt();
		if (count <= 0)
			return nullForEmpty ? null : new List<string>();

		List<string> res = new List<string>();
		for (int i = 0; i < count; i++)
		{
			string val = ReadString();
			res.Add(val);
		}
		return res;
	}

	public List<byte[]> ReadByteArrayList(bool nullForEmpty = false, bool allowNullValues = false)
	{
		int count = ReadInt();
		if (count <= 0 && nullForEmpty)
			return null;

		List<byte[]> res = new List<byte[]>();
		for (int i = 0; i < count; i++)
		{
			// Each element carries its own count prefix, and an element with a zero or negative
			// count reads back as null.
			byte[] val = ReadByteArray();
			res.Add(val);
		}
		return res;
	}

	public List<T> ReadBinaryObjectList<T>(bool nullForEmpty = false, bool allowNullValues = false) where T : IBinReadWrite, new()
	{
		int count = ReadInt();
		if (count <= 0 && nullForEmpty)
			return null;

		List<T> res = new List<T>();
		for (int i = 0; i < count; i++)
		{
			// Each element has its own presence flag only when allowNullValues is true, so the
			// flag must match how the data was written.
			T val = ReadBinaryObject<T>(allowNullValues);
			res.Add(val);
		}
		return res;
	}

	public Dictionary<string, T> ReadStringBinaryObjectDictionary<T>(bool nullForEmpty = false, bool allowNullValues = false) where T : IBinReadWrite, new()
	{
		int count = ReadInt();
		if (count <= 0 && nullForEmpty)
			return null;

		Dictionary<string, T> res = new Dictionary<string, T>();
		for (int i = 0; i < count; i++)
		{
			string key = ReadString();
			T val = ReadBinaryObject<T>(allowNullValues);
			// Dictionary.Add throws ArgumentException if the stream holds the same key twice.
			res.Add(key, val);
		}
		return res;
	}

	public Dictionary<int, T> ReadIntBinaryObjectDictionary<T>(bool nullForEmpty = false, bool allowNullValues = false) where T : IBinReadWrite, new()
	{
		int count = ReadInt();
		if (count <= 0 && nullForEmpty)
			return null;

		Dictionary<int, T> res = new Dictionary<int, T>();
		for (int i = 0; i < count; i++)
		{
			int key = ReadInt();
			T val = ReadBinaryObject<T>(allowNullValues);
			res.Add(key, val);
		}
		return res;
	}

	public string[] ReadStringArray(bool nullForEmpty = false)
	{
		int count = ReadInt();
		if (count <= 0)
			return nullForEmpty ? null : new string[0];

		// Each string takes at least one length-prefix byte, so count bytes is the minimum that
		// must remain.
		EnsureAvailable(count, sizeof(byte));
		string[] res = new string[count];
		for (int i = 0; i < count; i++)
		{
			res[i] = ReadString();
		}
		return res;
	}

	public HashSet<int> ReadIntHashSet()
	{
		// Sets begin with a presence flag instead of using a non-positive count, so an empty set
		// and a null set read back differently.
		if (!ReadBool())
			return null;

		int count = ReadInt();
		HashSet<int> res = new HashSet<int>();
		for (int i = 0; i < count; i++)
		{
			int val = ReadInt();
			// Duplicate values in the stream merge silently into one entry.
			res.Add(val);
		}
		return res;
	}

	public HashSet<string> ReadStringHashSet()
	{
		if (!ReadBool())
			return null;

		int count = ReadInt();
		HashSet<string> res = new HashSet<string>();
		for (int i = 0; i < count; i++)
		{
			string val = ReadString();
			res.Add(val);
		}
		return res;
	}

	/// <summary>
	/// Queues are currently stored the exact same as arrays.
	/// </summary>
	/// <returns></returns>
	public Queue<int> ReadIntQueue()
	{
		// The format has no presence flag; elements are enqueued in stream order, so the first one
		// read is dequeued first.
		int count = ReadInt();
		Queue<int> res = new Queue<int>();
		for (int i = 0; i < count; i++)
		{
			int val = ReadInt();
			res.Enqueue(val);
		}
		return res;
	}

	public Dictionary<string, ulong> ReadStringUlongDictionary(bool nullForEmpty = false)
	{
		int count = ReadInt();
		if (count <= 0 && nullForEmpty)
			return null;

		Dictionary<string, ulong> res = new Dictionary<string, ulong>();
		for (int i = 0; i < count; i++)
		{
			string key = ReadString();
			ulong val = ReadUlong();
			res.Add(key, val);
		}
		return res;
	}

	public Dictionary<string, int> ReadStringIntDictionary(bool nullForEmpty = false)
	{
		int count = ReadInt();
		if (count <= 0 && nullForEmpty)
			return null;

		Dictionary<string, int> res = new Dictionary<string, int>();
		for (int i = 0; i < count; i++)
		{
			string key = ReadString();
			int val = ReadInt();
			res.Add(key, val);
		}
		return res;
	}

	public Dictionary<int, int> ReadIntIntDictionary(bool nullForEmpty = false)
	{
		int count = ReadInt();
		if (count <= 0 && nullForEmpty)
			return null;

		Dictionary<int, int> res = new Dictionary<int, int>();
		for (int i = 0; i < count; i++)
		{
			int key = ReadInt();
			int val = ReadInt();
			res.Add(key, val);
		}
		return res;
	}

	public Dictionary<int, string> ReadIntStringDictionary(bool nullForEmpty = false)
	{
		int count = ReadInt();
		if (count <= 0 && nullForEmpty)
			return null;

		Dictionary<int, string> res = new Dictionary<int, string>();
		for (int i = 0; i < count; i++)
		{
			int key = ReadInt();
			string val = ReadString();
			res.Add(key, val);
		}
		return res;
	}

	public Dictionary<string, DateTime> ReadStringDateTimeDictionary(bool nullForEmpty = false)
	{
		int count = ReadInt();
		if (count <= 0 && nullForEmpty)
			return null;

		Dictionary<string, DateTime> res = new Dictionary<string, DateTime>();
		for (int i = 0; i < count; i++)
		{
			string key = ReadString();
			DateTime val = ReadDateTime();
			res.Add(key, val);
		}
		return res;
	}

	/// <summary>
	/// Read an object delegating to IBinReadWrite
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="allowNull"></param>
	public T ReadBinaryObject<T>(bool allowNull = false) where T : IBinReadWrite, new()
	{
		T val = default(T);
		// With allowNull the object is preceded by a bool flag and false yields default(T);
		// without it no flag byte is read and an object is always built.
		bool readValue = allowNull ? ReadBool() : true;
		if (readValue)
		{
			val = new T();
			// The object reads its own fields from this reader and moves the cursor past them; the
			// bool BinRead returns is ignored here.
			val.BinRead(this);
		}
		return val;
	}

	/// <summary>
	/// Read a tag and check it matches the expected: optionally rewinds if not found
	/// </summary>
	/// <param name="expectedTag"></param>
	/// <returns></returns>
	public bool ReadTag(string expectedTag, out uint expectedTagCrc, bool rewindOnFailure = true, bool silent = false)
	{
		// The position is saved before the four tag bytes so a mismatch can be undone.
		long pos = mReader.BaseStream.Position;
		// A tag is stored as the 4-byte CRC32 of its string, and the digest is handed back to the
		// caller through expectedTagCrc even when the tag does not match.
		expectedTagCrc = FCRC32.CalculateDigest(expectedTag);
		if(ReadUInt() == expectedTagCrc)
		{
			return true;
		}
		if (!silent)
			FCoreUtil.Error("Did not find expected tag: " + expectedTag);
		// On a non-seekable stream a mismatch leaves the four bytes consumed even when
		// rewindOnFailure is set.
		if (rewindOnFailure && mReader.BaseStream.CanSeek)
			mReader.BaseStream.Seek(pos, SeekOrigin.Begin);
		return false;
	}

	/// <summary>
	/// Simple version of ReadTag.
	/// </summary>
	/// <param name="expectedTag"></param>
	/// <param name="rewindOnFailure"></param>
	/// <param name="silent"></param>
	/// <returns></returns>
	public bool ReadTag(string expectedTag, bool rewindOnFailure = true, bool silent = false)
	{
		uint crc;
		return ReadTag(expectedTag, out crc, rewindOnFailure, silent);
	}

	public bool ReadTag(string expectedTag, out int version, int maxVersion = int.MaxValue)
	{
		try
		{
			// A missing tag rewinds and reports an error; the stream then sits where the tag
			// should have been.
			if (!ReadTag(expectedTag, true))
			{
				version = -1;
				return false;
			}
			version = ReadInt();
			// When the version is too high, the tag and the version int are both consumed and
			// version keeps the value that was read, but false is returned.
			if (version > maxVersion)
			{
				FCoreUtil.Error("Version for tag " + expectedTag + ": " + version + ", expected max: " + maxVersion);
				return false;
			}
			return true;
		}
		catch (Exception)
		{
			version = -1;
			return false;
		}
	}

	public bool BeginChunk(string tag, bool throwOnFailure = true)
	{
		// The start is taken before the tag, so the stored size counts from the first tag byte;
		// for example, a start of 100 and a size of 20 put the chunk end at 120.
		long start = mStream.Position;
		uint tagCrc;
		// ReadTag rewinds on a mismatch, so a false return with throwOnFailure off leaves the
		// stream unchanged.
		if (!ReadTag(tag, out tagCrc))
		{
			if(throwOnFailure)
			    throw new FChunkException();
			return false;
		}
		uint chunkSize = ReadUInt();
		long chunkStart = start + chunkSize;
		// The stack is created on the first chunk; until then it is null, which EndChunk and
		// SkipRestOfChunk check.
		if (mChunkStack == null)
			mChunkStack = new Stack<FChunkEntry>();
		mChunkStack.Push(new FChunkEntry(chunkStart, tagCrc));
		return true;
	}

	public bool EndChunk(string tag, bool throwOnFailure = true)
	{
		if (mChunkStack == null || mChunkStack.Count < 1)
		{
			if(throwOnFailure)
			    throw new FChunkException();
			return false;
		}
		// The entry is popped before it is validated, so a failed check still removes it and the
		// stack stays aligned with the nesting.
		var chunk = mChunkStack.Pop();
		// The content must have been read exactly to the chunk end; reading too few or too many
		// bytes fails here.
		if (chunk.ChunkPosition != mStream.Position)
		{
			if(throwOnFailure)
			    throw new FChunkException();
			return false;
		}
		// Tags are compared by CRC, so the tag string passed here must match the one given to
		// BeginChunk.
		if (FCRC32.CalculateDigest(tag) != chunk.TagCrc)
		{
			if(throwOnFailure)
			    throw new FChunkException();
			return false;
		}
		return true;
	}

	public bool SkipChunk(string tag)
	{
		if (!BeginChunk(tag))
			return false;
		// BeginChunk throws on a missing tag because it is called with throwOnFailure left true,
		// so the false return above is never reached.
		return SkipRestOfChunk(tag);
	}

	public bool SkipRestOfChunk(string tag, bool throwOnFailure = true)
	{
		if (mChunkStack == null || mChunkStack.Count < 1)
		{
			if(throwOnFailure)
				throw new FChunkException();
			return false;
		}
		var chunk = mChunkStack.Pop();
		if (FCRC32.CalculateDigest(tag) != chunk.TagCrc)
		{
			if(throwOnFailure)
				throw new FChunkException();
			return false;
		}
		// Seeks to the recorded chunk end without checking the current position, which lets
		// callers ignore any unread fields inside the chunk.
		mStream.Position = chunk.ChunkPosition;
		return true;
	}

	/// <summary>
	/// Read an enumeration from a stored int. Returns true if the value could be parsed, or false if not, in which case a default will be supplied
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="result"></param>
	/// <param name="defaultResult"></param>
	/// <returns></returns>
	public bool ReadUnremappedEnumFromInt<T>(out T result, T defaultResult = default(T)) where T : struct, IConvertible
	{
		// Four bytes are always consumed, even when the stored int does not convert to T.
		return FEnum.FromInt<T>(ReadInt(), out result, defaultResult);
	}

	/// <summary>
	/// Read an enumeration from a stored int. If the value cannot be converted, the default will be returned
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="defaultResult"></param>
	/// <returns></returns>
	public T ReadUnremappedEnumFromInt<T>(T defaultResult = default(T)) where T : struct, IConvertible
	{
		T result;
		// The bool that reports whether the value converted is dropped, so callers cannot tell a
		// stored default apart from a fallback.
		FEnum.FromInt<T>(ReadInt(), out result, defaultResult);
		return result;
	}

	private void EnsureAvailable(long count, int elementSize)
	{
		// Only seekable streams can report how much remains, so on other streams the check is
		// skipped and a short read throws later. The product is taken in long, so 1000 ints need
		// 4000 bytes, and if only 3000 bytes remain it throws.
		if (mStream.CanSeek && count * elementSize > mStream.Length - mStream.Position)
			throw new EndOfStreamException();
	}

	#endregion

	#region IDisposable
		public void Dispose()
	{
		Dispose(true);
		// The class has no finalizer, so this call only stops finalizers declared in derived
		// classes.
		GC.SuppressFinalize(this);
	}
	#endregion

	#region IDisposable 
	protected virtual void Dispose(bool disposing)
	{
		if (mDisposed)
			return;
		if (disposing && mReader != null)
			mReader.Close();
		mDisposed = true;
	}
	#endregion
	
	/// <summary>
	/// Decompresses and reads the entire stream into the specified uncompressedStream.
	/// Works both with uncompressed and compressed data, depending on the specified mode.
	/// </summary>
	/// <param name="uncompressedStream"></param>
	/// <param name="compressionMode"></param>
	public void UncompressAndRead(Stream uncompressedStream, FSavegameCompressionMode compressionMode)
	{
		SevenZip.Compression.LZMA.Decoder decoder = null;
		if (compressionMode == FSavegameCompressionMode.LZMA)
		{
			decoder = new SevenZip.Compression.LZMA.Decoder();
			// LZMA data starts with 5 raw property bytes, read before the two size fields, so the
			// layout for LZMA differs from the other modes.
			byte[] properties = new byte[5];
			this.Stream.Read(properties, 0, 5);
			decoder.SetDecoderProperties(properties);
		}
		
		// Both sizes are read for every mode; the encoded size is only used by LZMA.
		long unencodedSize = this.ReadLong();
		long encodedSize = this.ReadLong();

		if (compressionMode == FSavegameCompressionMode.LZMA)
		{
			decoder.Code(this.Stream, uncompressedStream, encodedSize, unencodedSize, null);
		}
		else if (compressionMode == FSavegameCompressionMode.LZ4)
		{
			// IsolateInnerStream keeps this reader's stream open when the LZ4 wrapper is done, and
			// the last argument sets a 1 MiB block size.
			LZ4.LZ4Stream lz4 = new LZ4.LZ4Stream(this.Stream, LZ4.LZ4StreamMode.Decompress, LZ4.LZ4StreamFlags.IsolateInnerStream, 1 * 1024 * 1024);
            MemoryStream memStream = uncompressedStream as MemoryStream;
			if (memStream != null)
			{
				// A MemoryStream target is cleared first so leftover bytes cannot follow the new
				// data; other stream types are written to wherever their cursor is.
				memStream.SetLength(0);
			}
			{
				byte[] buff = new byte[1024];
				int bytesRead;
				long remaining = unencodedSize;
				do
				{
					int readCount;
					// Each read asks for at most 1024 bytes and never more than remain; for
					// example, 2500 bytes arrive as 1024, 1024 and 452.
					if (buff.Length > remaining)
						readCount = (int)remaining;
					else
						readCount = buff.Length;
					bytesRead = lz4.Read(buff, 0, readCount);
					uncompressedStream.Write(buff, 0, bytesRead);
					remaining -= bytesRead;
				} while (bytesRead > 0 && remaining > 0);
			}
		}
		else if (compressionMode == FSavegameCompressionMode.None)
		{
			// The size is cast to int, so this path only handles blocks under 2 GiB.
			FCoreUtil.CopyBytesTo(this.Stream, uncompressedStream, (int)unencodedSize);
		}

		// The target is rewound so it can be read from the start, which means it must be seekable.
		uncompressedStream.Position = 0;
	}
}
