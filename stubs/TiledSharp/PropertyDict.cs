// Stand-in for TiledSharp's PropertyDict: the custom properties of a map element, name to value
// (the value attribute, or the element's text for multi-line values). Get reads one as a typed
// value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace TiledSharp
{
	public class PropertyDict : Dictionary<string, string>
	{
		public PropertyDict(XElement xmlProp)
		{
			if (xmlProp == null)
				return;

			foreach (XElement p in xmlProp.Elements("property"))
			{
				string name = p.Attribute("name").Value;
				XAttribute value = p.Attribute("value");
				this[name] = value != null ? value.Value : p.Value;
			}
		}

		/// <summary>
		/// The named value converted to T ("true"/"false" for bool, invariant-culture numbers, enum
		/// names), or defaultValue when the property is absent.
		/// </summary>
		public T Get<T>(string name, T defaultValue)
		{
			string value;
			if (!TryGetValue(name, out value))
				return defaultValue;
			if (typeof(T).IsEnum)
				return (T)Enum.Parse(typeof(T), value);
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}
	}
}
