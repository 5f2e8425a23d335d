using System.Collections;
using System.Collections.Generic;
using System;
using System.Xml;


/// <summary>
/// BinReadWrite class handling seed randomization
/// 
/// Manages a pool of random seeds and provides a method that
/// returns an FRandom object built from the next seed in the queue
/// </summary>
public class FRandomSeedQueue : IBinReadWrite, IEnumerable<int>
{
	public uint BinaryVersion { get; protected set; }
	private const uint cCurrentBinaryVersion = 0;

	public Action<FMetaChange> StateChangeEvent;

	/// <summary>
	/// The queue is only refilled up to this many seeds; Push can grow it past that.
	/// </summary>
	protected const int cQueueSize = 10;
	protected Queue<int> mQueue;

	public FRandomSeedQueue()
	{
		mQueue = new Queue<int>(cQueueSize);
	}

	#region Getters
	public IEnumerator<int> GetEnumerator()
	{
		return mQueue.GetEnumerator();
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return mQueue.GetEnumerator();
	}

	/// <summary>
	/// Dequeue throws when the queue is empty, so callers must fill the queue first.
	/// </summary>
	protected int GetNextSeed()
	{
		return mQueue.Dequeue();
	}

	/// <summary>
	/// Gets the next seed and returns this as FRandom object
	/// </summary>
	/// <returns></returns>
	public FRandom GetNextRandom()
	{
		return new FRandom(GetNextSeed());
	}
	#endregion

	/// <summary>
	/// Fills the queue with seeds if there is room and returns those
	/// </summary>
	/// <returns></returns>
	public List<int> FillQueue()
	{
		int roomLeft = cQueueSize - mQueue.Count;
		List<int> added = new List<int>(cQueueSize);
		if (roomLeft > 0)
		{
			FRandom rndMgr = FRandom.Generic;
			for (int i = 0; i < roomLeft; i++)
			{
				int newSeed = rndMgr.NextInt();
				mQueue.Enqueue(newSeed);
				added.Add(newSeed);
			}
		}
		return added;
	}

	/// <summary>
	/// Pops the next seed off the queue if one exists
	/// </summary>
	/// <returns></returns>
	public int Pop()
	{
		return mQueue.Dequeue();
	}

	public void	Push(int seed)
	{
		mQueue.Enqueue(seed);
	}

	public override string ToString()
	{
		if (mQueue != null && mQueue.Count > 0)
		{
			string str = "Random Seed Queue has " + mQueue.Count + " seeds" + "\n";
			foreach (int seed in mQueue)
			{
				str += "  " + seed.ToString() + "\n";
			}
			return str;
		}
		return "Random Seed Queue does not have a valid queue";
	}

	public void Clear()
	{
		mQueue.Clear();
	}


	#region Save/Load
	public void Save(XmlElement root, string createParentName = null)
	{
		if (!string.IsNullOrEmpty(createParentName))
		{
			root = root.AddChild(createParentName);
		}
		foreach (int seed in mQueue)
		{
			root.AddChild("Seed", seed);
		}
	}

	public void Load(List<int> seeds)
	{
		Clear();
		if (seeds == null)
		{
			return;
		}

		for (int i = 0; i < seeds.Count; ++i)
		{
			mQueue.Enqueue(seeds[i]);
		}
	}

	/// <summary>
	/// If findParentName is given but absent, the queue is left untouched; otherwise it is cleared
	/// first. Elements other than Seed and non-integer text are skipped.
	/// </summary>
	public void Load(XmlElement root, string findParentName = null)
	{
		if (!string.IsNullOrEmpty(findParentName))
		{
			root = root.GetChild(findParentName);
			if (root == null)
			{
				return;
			}
		}
		Clear();
		foreach (XmlElement seedElem in root.Elements())
		{
			int seed;
			if (seedElem.Name == "Seed" && int.TryParse(seedElem.InnerText, out seed))
			{
				mQueue.Enqueue(seed);
			}
		}
	}
	#endregion

	public void FireChangeEvent(FMetaChange change)
	{
		if (StateChangeEvent != null) { StateChangeEvent(change); }
	}

	/// <summary>
	/// Replaces the queue with the one read, so its capacity is whatever the reader produced.
	/// </summary>
	public bool BinRead(FBinReader reader)
	{
		Clear();
		BinaryVersion = reader.ReadUInt();
		mQueue = reader.ReadIntQueue();

		return true;
	}

	public void BinWrite(FBinWriter writer)
	{
		writer.Write(cCurrentBinaryVersion);
		writer.WriteIntQueue(mQueue);
	}
}
