using System;
using System.Collections.Generic;

/// <summary>
/// Helpers on List&lt;T&gt;.
/// </summary>
public static class ListExtensions
{
	/// <summary>
	/// Adds the item unless the list already holds it. True when it was added.
	/// </summary>
	public static bool UniqueAdd<T>(this List<T> list, T item)
	{
		if (list.Contains(item))
		{
			return false;
		}
		list.Add(item);
		return true;
	}

	/// <summary>
	/// The last item, or default(T) for an empty list.
	/// </summary>
	public static T GetLastObject<T>(this List<T> list)
	{
		if (list.Count == 0)
		{
			return default(T);
		}
		return list[list.Count - 1];
	}

	/// <summary>
	/// Fisher-Yates shuffle of the items from startIndex to the end; the items before startIndex
	/// keep their places.
	/// </summary>
	public static void Shuffle<T>(this List<T> list, FRandom rng, int startIndex = 0)
	{
		for (int i = list.Count - 1; i > startIndex; i--)
		{
			int j = rng.RangeInt(startIndex, i);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	public static void Shuffle<T>(this List<T> list, int startIndex = 0)
	{
		Shuffle(list, FRandom.Generic, startIndex);
	}

	/// <summary>
	/// Stable in-place sort; fast when the list is already nearly sorted, as child lists sorted
	/// every frame are.
	/// </summary>
	public static void InsertionSort<T>(List<T> list, Comparison<T> comparison)
	{
		for (int i = 1; i < list.Count; i++)
		{
			T item = list[i];
			int j = i - 1;
			while (j >= 0 && comparison(list[j], item) > 0)
			{
				list[j + 1] = list[j];
				j--;
			}
			list[j + 1] = item;
		}
	}
}
