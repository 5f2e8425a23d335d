using System.Collections.Generic;

/// <summary>
/// Helpers on HashSet&lt;T&gt;.
/// </summary>
public static class HashSetExtensions
{
	/// <summary>
	/// Adds every item of the sequence.
	/// </summary>
	public static void Add<T>(this HashSet<T> set, IEnumerable<T> items)
	{
		set.UnionWith(items);
	}

	/// <summary>
	/// The items in a new list, sorted by their default order, so they can be written in a fixed
	/// order.
	/// </summary>
	public static List<T> ToSortedList<T>(this HashSet<T> set)
	{
		List<T> list = new List<T>(set);
		list.Sort();
		return list;
	}
}
