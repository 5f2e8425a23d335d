/*
 * Turns a method name into a delegate bound to a static method of this class whose parameters
 * match the delegate type, and writes a delegate as that name so loading can look it up again.
 */
using System;
using System.Reflection;

public class FScriptEffectManager
{
	public static T Get<T>(string name, bool silent = false) where T : class
	{
		if (name == null)
		{
			return null;
		}
		Type typeFromHandle = typeof(T);
		// Non-delegate types give null.
		if (!typeof(MulticastDelegate).IsAssignableFrom(typeFromHandle))
		{
			return null;
		}
		ParameterInfo[] parameters = typeFromHandle.GetMethod("Invoke").GetParameters();
		int num = parameters.Length;
		Type[] array = new Type[num];
		for (int i = 0; i < num; i++)
		{
			array[i] = parameters[i].ParameterType;
		}
		// Lookup matches the name and the Invoke parameter types; a return type mismatch makes
		// CreateDelegate throw, which is caught as null.
		System.Reflection.MethodInfo method = typeof(FScriptEffectManager).GetMethod(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy, null, array, null);
		if (method == null)
		{
			return null;
		}
		try
		{
			return (T)(object)Delegate.CreateDelegate(typeof(T), method);
		}
		catch (Exception)
		{
			return null;
		}
	}

	public static void SaveScriptRef<T>(FBinWriter writer, T action) where T : class
	{
		if ((object)action == null)
		{
			writer.Write(false);
			return;
		}
		MulticastDelegate multicastDelegate = (object)action as MulticastDelegate;
		if (multicastDelegate == null)
		{
			writer.Write(false);
			return;
		}
		string name = multicastDelegate.Method.Name;
		T val = Get<T>(name, false);
		// Only delegates that rebuild equal from their method name are saved; others, such as ones
		// bound to methods of other classes, write false and load as null.
		if ((object)val == null || !val.Equals(action))
		{
			writer.Write(false);
			return;
		}
		writer.Write(true);
		writer.Write(name);
	}

	public static T LoadScriptRef<T>(FBinReader reader) where T : class
	{
		if (!reader.ReadBool())
		{
			return null;
		}
		T val = Get<T>(reader.ReadString(), false);
		return val;
	}
}
