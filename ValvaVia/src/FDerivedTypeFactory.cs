using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Finds the classes derived from T by their short name, the class name without the base name in
/// front: for T = FEffect&lt;FContext&gt;, "SaveGame" is FEffectSaveGame. The full class name works
/// too. The table is built on first use.
/// </summary>
public static class FDerivedTypeFactory<T> where T : class
{
	private static Dictionary<string, Type> mDerivedTypes;

	/// <summary>
	/// Returns null for an unknown name, logging it when asked.
	/// </summary>
	public static Type GetDerivedType(string name, bool logMissing = false)
	{
		if (mDerivedTypes == null)
		{
			BuildTable();
		}

		Type type = null;
		if (name != null)
		{
			mDerivedTypes.TryGetValue(name, out type);
		}

		if (type == null && logMissing)
		{
			FLog.FinalWarning(string.Format("No {0} type named '{1}'", BaseName(), name));
		}
		return type;
	}

	/// <summary>
	/// A new instance of the named derived class, or null when the name is unknown.
	/// </summary>
	public static T Create(string name, bool logMissing = false)
	{
		Type type = GetDerivedType(name, logMissing);
		if (type == null)
		{
			return null;
		}
		return Activator.CreateInstance(type) as T;
	}

	private static string BaseName()
	{
		string baseName = typeof(T).Name;
		int tick = baseName.IndexOf('`');
		return tick >= 0 ? baseName.Substring(0, tick) : baseName;
	}

	private static void BuildTable()
	{
		mDerivedTypes = new Dictionary<string, Type>();
		string baseName = BaseName();
		Assembly baseAssembly = typeof(T).Assembly;
		string baseAssemblyName = baseAssembly.GetName().Name;

		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			// Only the base's own assembly and those built on it can hold derived classes.
			bool related = assembly == baseAssembly;
			if (!related)
			{
				foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
				{
					if (reference.Name == baseAssemblyName)
					{
						related = true;
						break;
					}
				}
			}
			if (!related)
			{
				continue;
			}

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
				if (type == null || type.IsAbstract || type.ContainsGenericParameters || !typeof(T).IsAssignableFrom(type))
				{
					continue;
				}

				mDerivedTypes[type.Name] = type;
				if (type.Name.Length > baseName.Length && type.Name.StartsWith(baseName, StringComparison.Ordinal))
				{
					mDerivedTypes[type.Name.Substring(baseName.Length)] = type;
				}
			}
		}
	}
}
