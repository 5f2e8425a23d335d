/*
 * Keeps an insertion-ordered set of unique values, pairing a linked list that holds the order with
 * a dictionary that maps each value to its list node for constant-time lookup and removal. One
 * manual enumeration at a time runs through StartEnumeration, then repeated MoveNext and
 * GetCurrent calls, then EndEnumeration. Remove moves the shared cursor fields past a node it
 * deletes, so items can be removed during a loop.
 */
using System;
using System.Collections.Generic;

public class FFastList<T>
{
	private LinkedList<T> mList = new LinkedList<T>();
	private Dictionary<T, LinkedListNode<T>> mDictionary = new Dictionary<T, LinkedListNode<T>>();
	
	public int Count
	{
		get
		{
			return mList.Count;
		}
	}

	public bool Contains(T value)
	{
		return mDictionary.ContainsKey(value);
	}

	public void AddUnique (T value)
	{
		if (!mDictionary.ContainsKey(value))
		{
			LinkedListNode<T> node = mList.AddLast(value);
			mDictionary[value] = node;
		}
	}

	public void Remove (T value)
	{
		LinkedListNode<T> node = null;

		if (mDictionary.TryGetValue(value, out node) && node != null)
		{
			// Moving the cursor to the successor keeps GetCurrent off a node that is about to be
			// detached, and moving the look-ahead keeps the next MoveNext from stepping onto it.
			if (IsEnumerating && Current != null && node == Current)
			{
				Current = Current.Next;
			}
			if (IsEnumerating && Node != null && node == Node)
			{
				Node = Node.Next;
			}
			mDictionary.Remove(value);
			mList.Remove(node);
		}
	}

	private bool IsEnumerating;
	/// <summary>
	/// Current is the item last returned by MoveNext, and Node is the one the next MoveNext will
	/// return.
	/// </summary>
	private LinkedListNode<T> Current;
	private LinkedListNode<T> Node;
	public void StartEnumeration()
	{
		if (IsEnumerating)
		{
			throw new Exception("Can only enumerate in one location at a time");
		}
		IsEnumerating = true;

		Current = null;
		Node = mList.First;
	}

	public void EndEnumeration()
	{
		if (!IsEnumerating)
		{
			throw new Exception("EndEnumeration() does not match StartEnumeration()");
		}
		IsEnumerating = false;

		Current = null;
		Node = null;
	}

	public T GetCurrent()
	{
		if (!IsEnumerating)
		{
			throw new Exception("Enumeration must be started with StartEnumeration()");
		}

		if (Current == null)
		{
			return default(T);
		}
		return Current.Value;
	}

	public bool MoveNext()
	{
		if (!IsEnumerating)
		{
			throw new Exception("Enumeration must be started with StartEnumeration()");
		}

		// Node is read before it advances, so removing Current mid-loop cannot cut off the rest of
		// the list.
		Current = Node;
		if (Node == null)
		{
			return false;
		}
		Node = Node.Next;

		return true;
	}

	public void Clear()
	{
		mList.Clear();
		mDictionary.Clear();
		// Clear leaves the cursor fields set, and the next StartEnumeration resets them.
		IsEnumerating = false;
	}
}
