using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dictionary the engine can serialize: before serializing, the pairs are copied into two
/// lists, and after deserializing they are read back from them.
/// </summary>
[Serializable]
public class FSerializeableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
	[SerializeField]
	protected List<TKey> mKeys = new List<TKey>();

	[SerializeField]
	protected List<TValue> mValues = new List<TValue>();

	public void OnBeforeSerialize()
	{
		mKeys.Clear();
		mValues.Clear();
		foreach (KeyValuePair<TKey, TValue> pair in this)
		{
			mKeys.Add(pair.Key);
			mValues.Add(pair.Value);
		}
	}

	public void OnAfterDeserialize()
	{
		Clear();
		int count = Math.Min(mKeys.Count, mValues.Count);
		for (int i = 0; i < count; i++)
		{
			this[mKeys[i]] = mValues[i];
		}
	}
}
