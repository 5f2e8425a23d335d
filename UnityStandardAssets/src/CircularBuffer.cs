using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Fixed-capacity ring of the most recent items. Peek(1) is the newest item put, Peek(2) the one
/// before, up to Peek(Size). A Put on a full buffer drops the oldest item. Enumeration runs from
/// the oldest item to the newest. The second argument that FPerf and FFPSGraph pass (true) is
/// taken and not read.
/// </summary>
public class CircularBuffer<T> : IEnumerable<T>
{
	protected T[] mItems;
	protected int mHead; // index the next Put writes to
	protected int mSize;

	public CircularBuffer(int capacity, bool allowOverflow = true)
	{
		if (capacity <= 0)
		{
			throw new ArgumentOutOfRangeException("capacity");
		}
		mItems = new T[capacity];
	}

	public int Size { get { return mSize; } }

	public void Put(T item)
	{
		if (mSize < mItems.Length)
		{
			mSize++;
		}
		mItems[mHead] = item;
		mHead = (mHead + 1) % mItems.Length;
	}

	/// <summary>
	/// The item put back steps ago, so 1 is the newest.
	/// </summary>
	public T Peek(int back)
	{
		if (back < 1 || back > mSize)
		{
			throw new ArgumentOutOfRangeException("back");
		}
		int index = (mHead - back + mItems.Length) % mItems.Length;
		return mItems[index];
	}

	public void Clear()
	{
		Array.Clear(mItems, 0, mItems.Length);
		mHead = 0;
		mSize = 0;
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int back = mSize; back >= 1; back--)
		{
			yield return Peek(back);
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
