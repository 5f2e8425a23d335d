using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads back what FSavegameWriter wrote: the uncompressed header (file tag with its version and
/// the compression mode), then from the uncompressed data the version and enum tables, then the
/// content. Objects and types share one id space, so an object saved twice comes back as one.
/// </summary>
public class FSavegameReader : FBinReader
{
	protected FBinReader mInputReader;
	protected bool mDisposeReader;
	protected FSavegameCompressionMode mCompressionMode;

	protected Dictionary<int, object> mLoadRefs = new Dictionary<int, object>(); // ID to reference mapping
	protected Dictionary<string, int> mVersions;
	protected Dictionary<string, Dictionary<long, string>> mEnumMap;

	/// <summary>
	/// The reader of the uncompressed data, which is this reader itself.
	/// </summary>
	public FBinReader BinReader { get { return this; } }

	/// <summary>
	/// Throws FSavegameLoadVersionUnsupportedException when the file version is below minVersion.
	/// </summary>
	public FSavegameReader(FBinReader reader, bool disposeReader, string fileTag, int minVersion)
		: base(new MemoryStream())
	{
		mInputReader = reader;
		mDisposeReader = disposeReader;

		StartLoad(fileTag, minVersion, FSavegameCompressionMode.INVALID);
	}

	/// <summary>
	/// Any file version is accepted; a mode other than INVALID must match the one in the file.
	/// </summary>
	public FSavegameReader(FBinReader reader, bool disposeReader, string fileTag, FSavegameCompressionMode compressionMode)
		: base(new MemoryStream())
	{
		mInputReader = reader;
		mDisposeReader = disposeReader;

		StartLoad(fileTag, 0, compressionMode);
	}

	protected void StartLoad(string fileTag, int minVersion, FSavegameCompressionMode expectedMode)
	{
		// Uncompressed header
		int version;
		if (!mInputReader.ReadTag(fileTag, out version))
			throw new FSavegameLoadException("Savegame does not start with tag " + fileTag);
		if (version < minVersion)
			throw new FSavegameLoadVersionUnsupportedException("Savegame version " + version + " is below " + minVersion);
		mCompressionMode = (FSavegameCompressionMode)mInputReader.ReadInt();
		if (expectedMode != FSavegameCompressionMode.INVALID && expectedMode != mCompressionMode)
			throw new FSavegameLoadException("Savegame compression is " + mCompressionMode + ", expected " + expectedMode);

		mInputReader.UncompressAndRead(mStream, mCompressionMode);

		// Compressed header
		mVersions = FSavegameStaticData.LoadVersions(this);
		mEnumMap = FSavegameStaticData.LoadEnumMap(this);
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);

		if (disposing && mDisposeReader && mInputReader != null)
		{
			mInputReader.Dispose();
			mInputReader = null;
		}
	}

	/// <summary>
	/// The SaveVersion the type had when the savegame was written; 0 if it had none.
	/// </summary>
	public int GetVersion(Type type)
	{
		int version;
		if (mVersions.TryGetValue(type.FullName, out version))
			return version;
		return 0;
	}

	public T GetLoadRef<T>(int id) where T : class
	{
		object obj;
		if (mLoadRefs.TryGetValue(id, out obj))
			return obj as T;
		return null;
	}

	public void AddLoadRef(int id, object obj)
	{
		mLoadRefs[id] = obj;
	}

	public Type LoadTypeRef()
	{
		int typeId = ReadInt();
		Type type = GetLoadRef<Type>(typeId);
		if (type != null)
			return type;

		string typeName = ReadString();
		type = Type.GetType(typeName);
		if (type == null)
			throw new FSavegameLoadException("Unknown type in savegame: " + typeName);
		AddLoadRef(typeId, type);
		return type;
	}

	/// <summary>
	/// Reads the type the writer stored and creates an instance of it (through the allocator when
	/// one is given); the type must be T or derive from it.
	/// </summary>
	public T CreateTypeFromReader<T>(Func<T> allocator) where T : class, new()
	{
		Type type = LoadTypeRef();
		if (!typeof(T).IsAssignableFrom(type))
			throw new FSavegameLoadException("Savegame holds " + type.Name + " where " + typeof(T).Name + " was expected");
		if (allocator != null)
			return allocator();
		return (T)Activator.CreateInstance(type, true);
	}

	public T CreateTypeFromReaderUnchecked<T>(Func<T> allocator) where T : class
	{
		Type type = LoadTypeRef();
		if (allocator != null)
			return allocator();
		return Activator.CreateInstance(type, true) as T;
	}

	/// <summary>
	/// Reads a value written by WriteEnum. For a SaveEnum enum the value is mapped through the
	/// name it had when saved; a name or value the enum no longer holds gives defaultValue.
	/// </summary>
	public T ReadEnum<T>(T defaultValue = default(T)) where T : struct, IConvertible
	{
		long value = ReadLong();
		Type type = typeof(T);

		Dictionary<long, string> savedNames;
		if (mEnumMap.TryGetValue(type.FullName, out savedNames))
		{
			string name;
			T result;
			if (savedNames.TryGetValue(value, out name) && Enum.IsDefined(type, name) && Enum.TryParse(name, out result))
				return result;
			return defaultValue;
		}

		object enumValue = Enum.ToObject(type, value);
		if (Enum.IsDefined(type, enumValue) || type.IsDefined(typeof(FlagsAttribute), false))
			return (T)enumValue;
		return defaultValue;
	}

	public List<T> ReadEnumList<T>() where T : struct, IConvertible
	{
		return ReadNonRefList(r => r.ReadEnum<T>());
	}

	public List<T> ReadList<T>(Func<FSavegameReader, T> loadFunc) where T : class
	{
		if (!ReadBool())
			return null;

		int count = ReadInt();
		List<T> list = new List<T>(count);
		for (int i = 0; i < count; i++)
		{
			list.Add(ReadBool() ? loadFunc(this) : null);
		}
		return list;
	}

	public Queue<T> ReadQueue<T>(Func<FSavegameReader, T> loadFunc) where T : class
	{
		if (!ReadBool())
			return null;

		int count = ReadInt();
		Queue<T> queue = new Queue<T>(count);
		for (int i = 0; i < count; i++)
		{
			queue.Enqueue(ReadBool() ? loadFunc(this) : null);
		}
		return queue;
	}

	public HashSet<T> ReadHashSet<T>(Func<FSavegameReader, T> loadFunc) where T : class
	{
		return ReadNonRefHashSet(loadFunc);
	}

	public HashSet<T> ReadNonRefHashSet<T>(Func<FSavegameReader, T> loadFunc)
	{
		if (!ReadBool())
			return null;

		int count = ReadInt();
		HashSet<T> hashSet = new HashSet<T>();
		for (int i = 0; i < count; i++)
		{
			hashSet.Add(loadFunc(this));
		}
		return hashSet;
	}

	public Dictionary<K, V> ReadDictValType<K, V>(Func<FSavegameReader, K> loadKeyFunc, Func<FSavegameReader, V> loadValueFunc) where V : struct
	{
		if (!ReadBool())
			return null;

		int count = ReadInt();
		Dictionary<K, V> dict = new Dictionary<K, V>(count);
		for (int i = 0; i < count; i++)
		{
			K key = loadKeyFunc(this);
			dict[key] = loadValueFunc(this);
		}
		return dict;
	}

	public Dictionary<K, V> ReadDict<K, V>(Func<FSavegameReader, K> loadKeyFunc, Func<FSavegameReader, V> loadValueFunc) where V : class
	{
		if (!ReadBool())
			return null;

		int count = ReadInt();
		Dictionary<K, V> dict = new Dictionary<K, V>(count);
		for (int i = 0; i < count; i++)
		{
			K key = loadKeyFunc(this);
			dict[key] = ReadBool() ? loadValueFunc(this) : null;
		}
		return dict;
	}

	public List<T> ReadNonRefList<T>(Func<FSavegameReader, T> loadFunc)
	{
		if (!ReadBool())
			return null;

		int count = ReadInt();
		List<T> list = new List<T>(count);
		for (int i = 0; i < count; i++)
		{
			list.Add(loadFunc(this));
		}
		return list;
	}
}
