using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// The tables at the head of every savegame: the SaveVersion of each class, and the names and
/// values of each SaveEnum enum, gathered once from the loaded assemblies.
/// </summary>
public static class FSavegameStaticData
{
	static Dictionary<Type, int> mVersions;
	static List<Type> mSaveEnums;

	static void Gather()
	{
		if (mVersions != null)
			return;

		var versions = new Dictionary<Type, int>();
		var saveEnums = new List<Type>();
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types;
			}

			foreach (Type type in types)
			{
				if (type == null)
					continue;
				SaveVersion version = Attribute.GetCustomAttribute(type, typeof(SaveVersion), false) as SaveVersion;
				if (version != null)
					versions[type] = version.Version;
				if (type.IsEnum && Attribute.IsDefined(type, typeof(SaveEnum), false))
					saveEnums.Add(type);
			}
		}
		mSaveEnums = saveEnums;
		mVersions = versions;
	}

	/// <summary>
	/// Layout: count, then per class its full name and version.
	/// </summary>
	public static void SaveVersions(FBinWriter writer)
	{
		Gather();
		writer.Write(mVersions.Count);
		foreach (var kvp in mVersions)
		{
			writer.Write(kvp.Key.FullName);
			writer.Write(kvp.Value);
		}
	}

	/// <summary>
	/// Class full name to saved version.
	/// </summary>
	public static Dictionary<string, int> LoadVersions(FBinReader reader)
	{
		int count = reader.ReadInt();
		var versions = new Dictionary<string, int>(count);
		for (int i = 0; i < count; i++)
		{
			string name = reader.ReadString();
			versions[name] = reader.ReadInt();
		}
		return versions;
	}

	/// <summary>
	/// Layout: count, then per enum its full name, its name count, and each name with its value.
	/// </summary>
	public static void SaveEnumMap(FBinWriter writer)
	{
		Gather();
		writer.Write(mSaveEnums.Count);
		foreach (Type type in mSaveEnums)
		{
			writer.Write(type.FullName);
			string[] names = Enum.GetNames(type);
			writer.Write(names.Length);
			foreach (string name in names)
			{
				writer.Write(name);
				writer.Write(Convert.ToInt64(Enum.Parse(type, name)));
			}
		}
	}

	/// <summary>
	/// Enum full name to (saved value to saved name); where names share a value the first one is kept.
	/// </summary>
	public static Dictionary<string, Dictionary<long, string>> LoadEnumMap(FBinReader reader)
	{
		int count = reader.ReadInt();
		var enumMap = new Dictionary<string, Dictionary<long, string>>(count);
		for (int i = 0; i < count; i++)
		{
			string enumName = reader.ReadString();
			int nameCount = reader.ReadInt();
			var values = new Dictionary<long, string>(nameCount);
			for (int j = 0; j < nameCount; j++)
			{
				string name = reader.ReadString();
				long value = reader.ReadLong();
				if (!values.ContainsKey(value))
					values[value] = name;
			}
			enumMap[enumName] = values;
		}
		return enumMap;
	}
}
