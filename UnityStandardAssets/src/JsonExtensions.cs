using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// JSON text to plain objects: objects become Dictionary&lt;string, object&gt;, arrays
/// List&lt;object&gt;, whole numbers long, other numbers double, plus string, bool and null.
/// </summary>
public static class JsonExtensions
{
	/// <summary>
	/// Null when the text is not a JSON object.
	/// </summary>
	public static Dictionary<string, object> dictionaryFromJson(this string json)
	{
		if (json == null)
		{
			return null;
		}
		JObject root;
		try
		{
			JsonTextReader reader = new JsonTextReader(new StringReader(json));
			reader.DateParseHandling = DateParseHandling.None;
			root = JObject.Load(reader);
		}
		catch (JsonException)
		{
			return null;
		}
		return ToPlain(root) as Dictionary<string, object>;
	}

	private static object ToPlain(JToken token)
	{
		switch (token.Type)
		{
		case JTokenType.Object:
			Dictionary<string, object> dict = new Dictionary<string, object>();
			foreach (JProperty property in ((JObject)token).Properties())
			{
				dict[property.Name] = ToPlain(property.Value);
			}
			return dict;
		case JTokenType.Array:
			List<object> list = new List<object>();
			foreach (JToken item in (JArray)token)
			{
				list.Add(ToPlain(item));
			}
			return list;
		case JTokenType.Integer:
			return token.Value<long>();
		case JTokenType.Float:
			return token.Value<double>();
		case JTokenType.Boolean:
			return token.Value<bool>();
		case JTokenType.String:
			return (string)token;
		case JTokenType.Null:
		case JTokenType.Undefined:
			return null;
		default:
			return token.ToString();
		}
	}
}
