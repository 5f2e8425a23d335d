/*
 * Maps each key to a list of values and creates the list on the first Add for that key. Reads look
 * the key up through GetSlow on the protected mDictionary and treat a null result as an absent
 * key, so they return 0, a default value or null instead of throwing. Enumeration flattens the map
 * into one key/value pair per stored value, so a value added twice is yielded twice.
 */
using System;
using System.Collections.Generic;

// A Key : List<Value> map, provided with convenience functions
public class FMultiDictionary<TKey,TValue> :  IEnumerable<KeyValuePair<TKey,TValue>>
{
	public void Add(TKey key, TValue val)
	{
		var list = mDictionary.GetSlow(key);
		if(list == null)
		{
			list = new List<TValue>();
			mDictionary[key] = list;
		}

		list.Add(val);
	}

	public void Remove(TKey key)
	{
		mDictionary.Remove(key);
	}

	/// <summary>
	/// Removes only the first matching value and leaves the key's list in place even when it
	/// becomes empty, so GetCount then reports 0.
	/// </summary>
	public void Remove(TKey key, TValue val)
	{
		var list = mDictionary.GetSlow(key);
		if(list == null) return;
		list.Remove(val);
	}

	/// <summary>
	/// Returns the stored list itself, so changes to it show up in the map; the result is null if
	/// the key was never added.
	/// </summary>
	public List<TValue> GetList(TKey key)
	{
		return mDictionary.GetSlow(key);
	}

	public int GetCount(TKey key)
	{
		var list = mDictionary.GetSlow(key);
		if(list == null) return 0;
		return list.Count;
	}

	public TValue Get(TKey key, int index)
	{
		var list = mDictionary.GetSlow(key);
		if(list == null) return default(TValue);
		if (index < 0 || index >= list.Count) return default(TValue);
		return list[index];
	}

	public TValue GetFirst(TKey key)
	{
		var list = mDictionary.GetSlow(key);
		if (list == null || list.Count < 1) return default(TValue);
		return list[0];
	}

	public TValue GetFirst(TKey key, TValue defaultValue)
	{
		var list = mDictionary.GetSlow(key);
		if (list == null || list.Count < 1) return defaultValue;
		return list[0];
	}

	public TValue GetLast(TKey key)
	{
		var list = mDictionary.GetSlow(key);
		if (list == null || list.Count < 1) return default(TValue);
		return list[list.Count - 1];
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public IEnumerator<KeyValuePair<TKey,TValue>> GetEnumerator()
	{
		foreach (var dicIter in mDictionary)
		{
			var key = dicIter.Key;
			var list = dicIter.Value;
			for (int i = 0; i < list.Count; ++i)
			{
				yield return new KeyValuePair<TKey,TValue>(key, list[i]);
			}
		}
	}

	protected Dictionary<TKey, List<TValue>> mDictionary = new Dictionary<TKey, List<TValue>>();
}
