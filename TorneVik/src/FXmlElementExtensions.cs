using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

/// <summary>
/// XML reading and writing helpers. Attributes and child values are written with the invariant
/// culture (DateTime as round-trip "o") and read back with FParse; a missing or unparsable value
/// gives the default.
/// </summary>
public static class FXmlElementExtensions
{
	static string ToXmlString(object value)
	{
		if (value == null)
			return null;
		if (value is DateTime)
			return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
		return Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	static bool TryParseDateTime(string str, out DateTime val, DateTime defaultVal)
	{
		if (DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out val))
			return true;
		val = defaultVal;
		return false;
	}

	#region Attributes
	/// <summary>
	/// Null when the attribute is missing.
	/// </summary>
	public static string GetAttrib(this XmlElement element, string attribName)
	{
		XmlAttribute attrib = element.GetAttributeNode(attribName);
		return attrib != null ? attrib.Value : null;
	}

	public static string GetAttrib(this XmlElement element, string attribName, string defaultResult)
	{
		return element.GetAttrib(attribName) ?? defaultResult;
	}

	public static int GetAttrib(this XmlElement element, string attribName, int defaultResult)
	{
		return FParse.ParseInt(element.GetAttrib(attribName), defaultResult);
	}

	public static long GetAttrib(this XmlElement element, string attribName, long defaultResult)
	{
		return FParse.ParseLong(element.GetAttrib(attribName), defaultResult);
	}

	public static float GetAttrib(this XmlElement element, string attribName, float defaultResult)
	{
		return FParse.ParseFloat(element.GetAttrib(attribName), defaultResult);
	}

	public static bool GetAttrib(this XmlElement element, string attribName, bool defaultResult)
	{
		return FParse.ParseBool(element.GetAttrib(attribName), defaultResult);
	}

	public static FPoint2 GetAttrib(this XmlElement element, string attribName, FPoint2 defaultResult)
	{
		return FParseCoreUtilTypes.ParseFPoint2(element.GetAttrib(attribName), defaultResult);
	}

	/// <summary>
	/// The ref forms leave result untouched unless the attribute parses, and tell whether it did.
	/// </summary>
	public static bool GetAttrib(this XmlElement element, string attribName, ref int result)
	{
		int temp;
		if (!FParse.TryParseInt(element.GetAttrib(attribName), out temp))
			return false;
		result = temp;
		return true;
	}

	public static bool GetAttrib(this XmlElement element, string attribName, ref float result)
	{
		float temp;
		if (!FParse.TryParseFloat(element.GetAttrib(attribName), out temp))
			return false;
		result = temp;
		return true;
	}

	public static bool GetAttrib(this XmlElement element, string attribName, ref bool result)
	{
		bool temp;
		if (!FParse.TryParseBool(element.GetAttrib(attribName), out temp))
			return false;
		result = temp;
		return true;
	}

	public static T GetAttribEnum<T>(this XmlElement element, string attribName, T defaultResult)
	{
		FEnum.TryParse(element.GetAttrib(attribName), ref defaultResult);
		return defaultResult;
	}

	public static bool GetAttribEnum<T>(this XmlElement element, string attribName, ref T result)
	{
		return FEnum.TryParse(element.GetAttrib(attribName), ref result);
	}

	public static void AddAttribute(this XmlElement element, string attribName, object value)
	{
		element.SetAttribute(attribName, ToXmlString(value));
	}
	#endregion

	#region Children
	public static IEnumerable<XmlElement> Elements(this XmlNode node)
	{
		foreach (XmlNode child in node.ChildNodes)
		{
			XmlElement element = child as XmlElement;
			if (element != null)
				yield return element;
		}
	}

	/// <summary>
	/// The first child element with the name, or null.
	/// </summary>
	public static XmlElement GetChild(this XmlNode node, string name)
	{
		foreach (XmlElement element in node.Elements())
		{
			if (element.Name == name)
				return element;
		}
		return null;
	}

	public static XmlElement AddChild(this XmlNode parent, string name)
	{
		XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
		XmlElement child = doc.CreateElement(name);
		parent.AppendChild(child);
		return child;
	}

	/// <summary>
	/// A child holding the value as its text (none for null).
	/// </summary>
	public static XmlElement AddChild(this XmlNode parent, string name, object value)
	{
		XmlElement child = parent.AddChild(name);
		if (value != null)
			child.InnerText = ToXmlString(value);
		return child;
	}

	public static XmlElement AddChild(this XmlNode parent, string name, string attribName, object attribValue)
	{
		XmlElement child = parent.AddChild(name);
		child.AddAttribute(attribName, attribValue);
		return child;
	}

	/// <summary>
	/// A child holding the value as its text, and attributes from name/value pairs.
	/// </summary>
	public static XmlElement AddChild(this XmlNode parent, string name, object value, params object[] attribNamesAndValues)
	{
		XmlElement child = parent.AddChild(name, value);
		for (int i = 0; i + 1 < attribNamesAndValues.Length; i += 2)
			child.AddAttribute(attribNamesAndValues[i].ToString(), attribNamesAndValues[i + 1]);
		return child;
	}

	/// <summary>
	/// The text of the first child with the name, or defaultResult when there is no such child.
	/// </summary>
	public static string GetChildValue(this XmlNode node, string name, string defaultResult)
	{
		XmlElement child = node.GetChild(name);
		return child != null ? child.InnerText : defaultResult;
	}

	public static int GetChildValue(this XmlNode node, string name, int defaultResult)
	{
		return FParse.ParseInt(node.GetChildValue(name, null), defaultResult);
	}

	public static long GetChildValue(this XmlNode node, string name, long defaultResult)
	{
		return FParse.ParseLong(node.GetChildValue(name, null), defaultResult);
	}

	public static float GetChildValue(this XmlNode node, string name, float defaultResult)
	{
		return FParse.ParseFloat(node.GetChildValue(name, null), defaultResult);
	}

	public static bool GetChildValue(this XmlNode node, string name, bool defaultResult)
	{
		return FParse.ParseBool(node.GetChildValue(name, null), defaultResult);
	}

	public static DateTime GetChildValue(this XmlNode node, string name, DateTime defaultResult)
	{
		DateTime result;
		TryParseDateTime(node.GetChildValue(name, null), out result, defaultResult);
		return result;
	}

	/// <summary>
	/// Layout: &lt;name&gt;&lt;entryName&gt;value&lt;/entryName&gt;...&lt;/name&gt;
	/// </summary>
	public static XmlElement AddChildList<T>(this XmlNode parent, string name, IEnumerable<T> values, string entryName)
	{
		XmlElement listElement = parent.AddChild(name);
		foreach (T value in values)
			listElement.AddChild(entryName, value);
		return listElement;
	}

	/// <summary>
	/// Reads an AddChildList list; a missing list gives null or an empty list, as asked.
	/// </summary>
	public static List<int> GetChildListInt(this XmlNode node, string name, bool nullIfMissing)
	{
		XmlElement listElement = node.GetChild(name);
		if (listElement == null)
			return nullIfMissing ? null : new List<int>();

		List<int> list = new List<int>();
		foreach (XmlElement entry in listElement.Elements())
		{
			int value;
			if (FParse.TryParseInt(entry.InnerText, out value))
				list.Add(value);
		}
		return list;
	}

	/// <summary>
	/// Layout: &lt;name&gt;&lt;entryName keyAttrib="key" valueAttrib="value"/&gt;...&lt;/name&gt;
	/// </summary>
	public static XmlElement AddChildDict<K, V>(this XmlNode parent, string name, IDictionary<K, V> dict, string keyAttrib, string valueAttrib, string entryName)
	{
		XmlElement dictElement = parent.AddChild(name);
		foreach (var kvp in dict)
		{
			XmlElement entry = dictElement.AddChild(entryName);
			entry.AddAttribute(keyAttrib, kvp.Key);
			entry.AddAttribute(valueAttrib, kvp.Value);
		}
		return dictElement;
	}

	static Dictionary<string, V> GetChildDict<V>(XmlNode node, string name, string keyAttrib, string valueAttrib, bool nullIfMissing, Func<string, V> parse)
	{
		XmlElement dictElement = node.GetChild(name);
		if (dictElement == null)
			return nullIfMissing ? null : new Dictionary<string, V>();

		Dictionary<string, V> dict = new Dictionary<string, V>();
		foreach (XmlElement entry in dictElement.Elements())
		{
			string key = entry.GetAttrib(keyAttrib);
			if (key != null)
				dict[key] = parse(entry.GetAttrib(valueAttrib));
		}
		return dict;
	}

	/// <summary>
	/// Reads an AddChildDict dictionary; a missing dictionary gives null or an empty one, as asked.
	/// </summary>
	public static Dictionary<string, int> GetChildDictInt(this XmlNode node, string name, string keyAttrib, string valueAttrib, bool nullIfMissing)
	{
		return GetChildDict(node, name, keyAttrib, valueAttrib, nullIfMissing, s => FParse.ParseInt(s));
	}

	public static Dictionary<string, bool> GetChildDictBool(this XmlNode node, string name, string keyAttrib, string valueAttrib, bool nullIfMissing)
	{
		return GetChildDict(node, name, keyAttrib, valueAttrib, nullIfMissing, s => FParse.ParseBool(s));
	}

	/// <summary>
	/// Calls onEnter for the node and then each node below it in document order, and onExit for a
	/// node once everything below it has been visited.
	/// </summary>
	public static void DoDepthFirst(XmlNode node, Action<XmlNode> onEnter, Action<XmlNode> onExit = null)
	{
		if (onEnter != null)
			onEnter(node);
		foreach (XmlNode child in node.ChildNodes)
			DoDepthFirst(child, onEnter, onExit);
		if (onExit != null)
			onExit(node);
	}
	#endregion

	#region Documents and errors
	/// <summary>
	/// The whole document that holds the element, as text.
	/// </summary>
	public static string ConvertDocToString(this XmlNode node, bool indent)
	{
		XmlDocument doc = node as XmlDocument ?? node.OwnerDocument;
		XmlWriterSettings settings = new XmlWriterSettings();
		settings.Indent = indent;
		settings.Encoding = new UTF8Encoding(false);
		using (MemoryStream stream = new MemoryStream())
		{
			using (XmlWriter writer = XmlWriter.Create(stream, settings))
				doc.Save(writer);
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}

	static string Describe(XmlNode node)
	{
		XmlElement element = node as XmlElement;
		string name = element != null ? element.GetAttrib("Name") : null;
		return "<" + node.Name + (name != null ? " Name=\"" + name + "\"" : "") + ">";
	}

	/// <summary>
	/// Logs a problem with the data in this node.
	/// </summary>
	public static void Error(this XmlNode node, string message)
	{
		FCoreUtil.Error("XML error in {0}: {1}", Describe(node), message);
	}

	/// <summary>
	/// Logs that this node could not be loaded.
	/// </summary>
	public static void Fail(this XmlNode node, string message)
	{
		FCoreUtil.Error("XML load failed for {0}: {1}", Describe(node), message);
	}
	#endregion
}
