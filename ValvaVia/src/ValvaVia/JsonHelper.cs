/*
 * Converts objects to and from compact JSON with Newtonsoft.Json. One settings object serves both
 * reading and writing, and a verbose variant is used for writing only; both skip members marked
 * IgnoreDataMember.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace ValvaVia
{
	public static class JsonHelper
	{
		public static string SerializeVerbose(object value)
		{
			return Serialize(value, VerboseSettings);
		}

		public static string Serialize(object value, JsonSerializerSettings settings = null)
		{
			// A null argument falls back to DefaultSettings, so Serialize(x) leaves out nulls and
			// default values.
			if (settings == null)
			{
				settings = DefaultSettings;
			}
			return JsonConvert.SerializeObject(value, Formatting.None, settings);
		}

		/// <summary>
		/// Always reads with DefaultSettings, whichever settings wrote the JSON.
		/// </summary>
		public static T Deserialize<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json, DefaultSettings);
		}

		/// <summary>
		/// TypeNameHandling.Auto writes a $type entry only when a value's runtime type differs from
		/// its declared type, so Deserialize can rebuild derived types.
		/// </summary>
		public static JsonSerializerSettings DefaultSettings = new JsonSerializerSettings
		{
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			ContractResolver = new FateContractResolver(),
			DefaultValueHandling = DefaultValueHandling.Ignore | DefaultValueHandling.IgnoreAndPopulate,
			NullValueHandling = NullValueHandling.Ignore,
			TypeNameHandling = TypeNameHandling.Auto,
			PreserveReferencesHandling = PreserveReferencesHandling.None
		};

		/// <summary>
		/// Same as DefaultSettings except that null and default-valued members are written.
		/// </summary>
		public static JsonSerializerSettings VerboseSettings = new JsonSerializerSettings
		{
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			ContractResolver = new FateContractResolver(),
			DefaultValueHandling = DefaultValueHandling.Include,
			NullValueHandling = NullValueHandling.Include,
			TypeNameHandling = TypeNameHandling.Auto,
			PreserveReferencesHandling = PreserveReferencesHandling.None
		};

		public class FateContractResolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				bool flag = member.GetCustomAttributes(typeof(System.Runtime.Serialization.IgnoreDataMemberAttribute), true).Length > 0;
				if (flag)
				{
					// An ignored property is neither written nor read.
					property.Ignored = true;
				}
				return property;
			}
		}
	}
}
