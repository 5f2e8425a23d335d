/*
 * Keeps its items as an implicit binary tree in mItems. The children of index i sit at 2i+1 and
 * 2i+2, and no child compares smaller than its parent. Insert sifts a new item up and ExtractMin
 * sifts the moved last item down. Saving writes the list in its current order, so loading restores
 * the same heap layout.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Binary min-heap: ExtractMin returns the smallest item by CompareTo. Saved as a list of
/// references to its items.
/// </summary>
[SaveVersion(0)]
public class FMinHeap<T> : ISaveRef where T : class, IComparable<T>, ISaveRef, new()
{
	protected List<T> mItems;

	public FMinHeap()
	{
		mItems = new List<T>();
	}

	public FMinHeap(int capacity)
	{
		// A negative capacity is clamped to zero.
		mItems = new List<T>(Math.Max(capacity, 0));
	}

	public int Count
	{
		get { return mItems.Count; }
	}

	public void Clear()
	{
		mItems.Clear();
	}

	public void Insert(T item)
	{
		mItems.Add(item);
		int index = mItems.Count - 1;
		while (index > 0)
		{
			int parent = (index - 1) / 2;
			// Equal items are not swapped, so items that compare equal do not come out in
			// insertion order. For example, inserting 2 into [1,5,3] swaps it with 5 and stops
			// under 1, giving [1,2,3,5].
			if (mItems[index].CompareTo(mItems[parent]) >= 0)
			{
				break;
			}
			Swap(index, parent);
			index = parent;
		}
	}

	/// <summary>
	/// Null when the heap is empty.
	/// </summary>
	public T ExtractMin()
	{
		if (mItems.Count == 0)
		{
			return null;
		}

		T min = mItems[0];
		int last = mItems.Count - 1;
		// With one item, last is 0, so the list becomes empty and the sift loop exits at once.
		mItems[0] = mItems[last];
		mItems.RemoveAt(last);

		int index = 0;
		while (true)
		{
			int left = index * 2 + 1;
			int right = left + 1;
			int smallest = index;
			if (left < mItems.Count && mItems[left].CompareTo(mItems[smallest]) < 0)
			{
				smallest = left;
			}
			if (right < mItems.Count && mItems[right].CompareTo(mItems[smallest]) < 0)
			{
				smallest = right;
			}
			if (smallest == index)
			{
				break;
			}
			Swap(index, smallest);
			index = smallest;
		}
		return min;
	}

	protected void Swap(int a, int b)
	{
		T temp = mItems[a];
		mItems[a] = mItems[b];
		mItems[b] = temp;
	}

	public void SaveInternal(FSavegameWriter writer)
	{
		FSaveRef.WriteRefList(writer, mItems);
	}

	public void LoadInternal(FSavegameReader reader)
	{
		// The saved order is taken as it is, with no re-heapify.
		mItems = FSaveRef.ReadRefList<T>(reader);
	}
}
