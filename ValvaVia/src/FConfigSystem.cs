using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Reads and sets config values by name. The values are the public static fields and settable
/// static properties of the registered config classes (and of their base classes).
/// </summary>
public static class FConfigSystem
{
	private static List<Type> mClasses = new List<Type>();

	public static void AddClass(Type type)
	{
		if (type != null && !mClasses.Contains(type))
		{
			mClasses.Add(type);
		}
	}

	/// <summary>
	/// Config text: one "Name = Value" a line. Blank lines and lines starting with "//" or "#" are
	/// skipped; the value may be quoted.
	/// </summary>
	public static void ProcessString(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return;
		}

		string[] lines = text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
		foreach (string rawLine in lines)
		{
			string line = rawLine.Trim();
			if (line.Length == 0 || line.StartsWith("//") || line.StartsWith("#"))
			{
				continue;
			}

			int equals = line.IndexOf('=');
			if (equals <= 0)
			{
				FLog.FinalWarning("Config: cannot read line '" + line + "'");
				continue;
			}

			SetFromString(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim(), true, true, true);
		}
	}

	/// <summary>
	/// Returns false when no registered value has that name or the text does not convert to its
	/// type. The flags say which of: unknown name, new value, bad value, get logged.
	/// </summary>
	public static bool SetFromString(string name, string value, bool reportMissing, bool reportChange, bool reportBadValue)
	{
		MemberInfo member = FindMember(name);
		if (member == null)
		{
			if (reportMissing)
			{
				FLog.FinalWarning("Config: no value named '" + name + "'");
			}
			return false;
		}

		object converted;
		if (!TryConvert(Unquote(value), GetMemberType(member), out converted))
		{
			if (reportBadValue)
			{
				FLog.FinalWarning("Config: '" + value + "' is not a valid value for " + member.Name);
			}
			return false;
		}

		FieldInfo field = member as FieldInfo;
		if (field != null)
		{
			field.SetValue(null, converted);
		}
		else
		{
			(member as PropertyInfo).SetValue(null, converted, null);
		}

		if (reportChange)
		{
			FLog.FinalLog("Config: " + member.Name + " = " + value);
		}
		return true;
	}

	/// <summary>
	/// Returns null when no readable value has that name.
	/// </summary>
	public static string GetAsString(string name)
	{
		MemberInfo member = FindMember(name);
		if (member == null)
		{
			return null;
		}

		object value = GetValue(member);
		if (value == null)
		{
			return "";
		}
		return Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Names of every registered value, sorted.
	/// </summary>
	public static List<string> GetNames()
	{
		List<string> names = new List<string>();
		foreach (Type type in mClasses)
		{
			foreach (MemberInfo member in GetMembers(type))
			{
				if (!names.Contains(member.Name))
				{
					names.Add(member.Name);
				}
			}
		}
		names.Sort(StringComparer.OrdinalIgnoreCase);
		return names;
	}

	private static IEnumerable<MemberInfo> GetMembers(Type type)
	{
		BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
		foreach (FieldInfo field in type.GetFields(flags))
		{
			if (!field.IsLiteral && !field.IsInitOnly)
			{
				yield return field;
			}
		}
		foreach (PropertyInfo property in type.GetProperties(flags))
		{
			if (property.GetIndexParameters().Length == 0 && property.GetSetMethod() != null)
			{
				yield return property;
			}
		}
	}

	private static MemberInfo FindMember(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}

		foreach (Type type in mClasses)
		{
			foreach (MemberInfo member in GetMembers(type))
			{
				if (string.Equals(member.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					return member;
				}
			}
		}
		return null;
	}

	private static Type GetMemberType(MemberInfo member)
	{
		FieldInfo field = member as FieldInfo;
		return field != null ? field.FieldType : (member as PropertyInfo).PropertyType;
	}

	private static object GetValue(MemberInfo member)
	{
		FieldInfo field = member as FieldInfo;
		if (field != null)
		{
			return field.GetValue(null);
		}

		PropertyInfo property = member as PropertyInfo;
		if (property.GetGetMethod() == null)
		{
			return null;
		}
		return property.GetValue(null, null);
	}

	private static string Unquote(string value)
	{
		if (value != null && value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
		{
			return value.Substring(1, value.Length - 2);
		}
		return value;
	}

	/// <summary>
	/// Numbers use the invariant culture; bools also take 1, 0 and empty (on); enums match names
	/// ignoring case.
	/// </summary>
	public static bool TryConvert(string text, Type type, out object result)
	{
		result = null;
		if (text == null)
		{
			return false;
		}

		try
		{
			if (type == typeof(string))
			{
				result = text;
			}
			else if (type == typeof(bool))
			{
				// A bare switch ("-Name" on the command line) comes with an empty value and means on.
				if (text == "" || text == "1" || text == "0")
				{
					result = text != "0";
				}
				else
				{
					result = bool.Parse(text);
				}
			}
			else if (type.IsEnum)
			{
				result = Enum.Parse(type, text, true);
			}
			else
			{
				result = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			}
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}
}
