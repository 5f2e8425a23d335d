using System.Collections.Generic;

/// <summary>
/// Lookups that give a default instead of throwing for a missing key.
/// </summary>
public static class FDictionaryExtensions
{
	public static V Get<K, V>(this Dictionary<K, V> dict, K key, V defaultValue = default(V))
	{
		V value;
		// A null key is missing too (FWorld.GetUnitByUniqueName is asked for null names).
		return key != null && dict.TryGetValue(key, out value) ? value : defaultValue;
	}

	public static V Get<K, V>(this IDictionary<K, V> dict, K key, V defaultValue = default(V))
	{
		V value;
		return dict.TryGetValue(key, out value) ? value : defaultValue;
	}

	// GetSlow and GetFast are the same lookup as Get under the names callers use
	public static V GetSlow<K, V>(this Dictionary<K, V> dict, K key, V defaultValue = default(V))
	{
		V value;
		return dict.TryGetValue(key, out value) ? value : defaultValue;
	}

	public static V GetFast<K, V>(this Dictionary<K, V> dict, K key, V defaultValue = default(V))
	{
		V value;
		return dict.TryGetValue(key, out value) ? value : defaultValue;
	}

	public static List<K> GetSortedKeys<K, V>(this Dictionary<K, V> dict)
	{
		List<K> keys = new List<K>(dict.Keys);
		keys.Sort();
		return keys;
	}
}
