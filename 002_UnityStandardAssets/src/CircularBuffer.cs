using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Fixed-capacity ring of the most recent items. Peek(1) is the newest item put, Peek(2) the one
/// before, up to Peek(Size). With allowOverflow a Put on a full buffer drops the oldest item;
/// without it that Put throws. Enumeration runs from the oldest item to the newest.
/// </summary>
public class CircularBuffer<T> : IEnumerable<T>
{
	protected T[] mItems;
	protected int mHead; // index the next Put writes to
	protected int mSize;
	protected bool mAllowOverflow;

	public CircularBuffer(int capacity, bool allowOverflow = false)
	{
		if (capacity <= 0)
		{
			throw new ArgumentOutOfRangeException("capacity");
		}
		mItems = new T[capacity];
		mAllowOverflow = allowOverflow;
	}

	public int Size { get { return mSize; } }

	public int Count { get { return mSize; } }

	public void Put(T item)
	{
		if (mSize == mItems.Length)
		{
			if (!mAllowOverflow)
			{
				throw new InvalidOperationException("CircularBuffer is full");
			}
		}
		else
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
