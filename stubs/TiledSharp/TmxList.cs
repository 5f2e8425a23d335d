// Stand-in for TiledSharp's TmxList: map elements in file order, keyed by name. A repeated name
// gets a counter appended to its key, so every element keeps its own entry.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TiledSharp
{
	public interface ITmxElement
	{
		string Name { get; }
	}

	public class TmxList<T> : KeyedCollection<string, T> where T : ITmxElement
	{
		readonly Dictionary<T, string> mKeys = new Dictionary<T, string>();
		readonly Dictionary<string, int> mNameCount = new Dictionary<string, int>();

		public new void Add(T item)
		{
			string name = item.Name ?? "";
			string key = name;
			int count;
			mNameCount.TryGetValue(name, out count);
			while (Contains(key))
			{
				count++;
				key = name + "_" + count;
			}
			mNameCount[name] = count;
			mKeys[item] = key;
			base.Add(item);
		}

		protected override string GetKeyForItem(T item)
		{
			string key;
			return mKeys.TryGetValue(item, out key) ? key : item.Name ?? "";
		}
	}
}
