using System.Collections.Generic;

// Pool items, using stack (LIFO)
public class FMemoryPoolSimple<T> where T : class, new()
{
	private const int cMaxPoolItems = 4000;

    // Debug
    private static int NoFreeCount = 0;
    private static int FreeCount = 0;
    private static int CreateCount = 0;
    private static int GetCount = 0;
    private static int MaxCount = 0;
    private static int FoundCount = 0;

    /// <summary>
    /// LIFO hands back the most recently freed item first.
    /// </summary>
    Stack<T> mData = new Stack<T>(); // enable LIFO (last in, first out)

	public void Free(T val)
	{
		if(val == null)
			return;

		// At most 4000 items are kept; frees past that are dropped and counted in NoFreeCount,
		// leaving the item to the garbage collector.
		if(mData.Count < cMaxPoolItems)
		{
			// recycle
			mData.Push(val);

			// debug
			FreeCount++;
			MaxCount = System.Math.Max(MaxCount, mData.Count);
		}
		else
		{
			// not going to free! pool is full
			NoFreeCount++;
		}
	}

	public T Get()
	{
        // With pooling switched off every Get allocates and no debug counters change; Free still
        // stores items.
        if(!FConfigCore.PoolFLetterQuad) return (new T());

		GetCount++;

		if(mData.Count > 0) 
		{
			T item = mData.Pop();
			// A null popped entry falls through to allocation rather than being returned.
			if(item != null)
			{
                FoundCount++;
				return item;
			}
		}

		CreateCount++;
		return new T();
	}

	/// <summary>
	/// Pre-allocates up to count items but never past the 4000 cap, e.g. Fill(5000) on an empty
	/// pool adds 4000.
	/// </summary>
	public void Fill(int count = cMaxPoolItems)
	{
		for(int i=0; i<count; ++i)
		{
			if(mData.Count >= cMaxPoolItems)
				break;

			T item = new T();
			mData.Push(item);
		}

		MaxCount = System.Math.Max(MaxCount, mData.Count);
	}
}

// Pool items, using stack (LIFO)
public class FMemoryPoolSimpleLetterQuad
{
	private const int cMaxPoolItems = 4000;

    // Debug
    private static int NoFreeCount = 0;
    private static int FreeCount = 0;
    private static int CreateCount = 0;

    private static int GetCount = 0;
    private static int MaxCount = 0;
    private static int FoundCount = 0;

    /// <summary>
    /// Capacity is reserved up front so pushes up to the cap never regrow the stack.
    /// </summary>
    Stack<FLetterQuad> mData = new Stack<FLetterQuad>(cMaxPoolItems); // enable LIFO (last in, first out)

	public void Free(FLetterQuad val)
	{
		if(val == null)
			return;

		if(mData.Count < cMaxPoolItems)
		{
			// recycle
			mData.Push(val);

			// debug
			FreeCount++;
			MaxCount = System.Math.Max(MaxCount, mData.Count);
		}
		else
		{
			// not going to free! pool is full
			NoFreeCount++;
		}
	}

	public FLetterQuad Get()
	{
        // Pooling is gated by the same config flag as the generic pool.
        if(!FConfigCore.PoolFLetterQuad) return (new FLetterQuad());

		GetCount++;

		if(mData.Count > 0) 
		{
			var item = mData.Pop();
			if(item != null)
			{
                FoundCount++;
				return item;
			}
		}

		// create new one
		CreateCount++;
		return new FLetterQuad();
	}
}

// Pool items, using stack (LIFO)
public class FMemoryPoolSimpleLetterQuadGroup
{
	private const int cMaxPoolItems = 4000;

    // Debug
    private static int NoFreeCount = 0;
    private static int FreeCount = 0;
    private static int CreateCount = 0;

    private static int GetCount = 0;
    private static int MaxCount = 0;
    private static int FoundCount = 0;

    /// <summary>
    /// Same cap and LIFO rules as the letter quad pool.
    /// </summary>
    Stack<FLetterQuadGroup> mData = new Stack<FLetterQuadGroup>(cMaxPoolItems); // enable LIFO (last in, first out)

	public void Free(FLetterQuadGroup val)
	{
		if(val == null)
			return;

		if(mData.Count < cMaxPoolItems)
		{
			// recycle
			mData.Push(val);

			// debug
			FreeCount++;
			MaxCount = System.Math.Max(MaxCount, mData.Count);
		}
		else
		{
			// not going to free! pool is full
			NoFreeCount++;
		}
	}

	public FLetterQuadGroup Get()
	{
        if(!FConfigCore.PoolFLetterQuad) return (new FLetterQuadGroup());

		GetCount++;

		if(mData.Count > 0) 
		{
			var item = mData.Pop();
			if(item != null)
			{
                FoundCount++;
				return item;
			}
		}

		// create new one
		CreateCount++;
		return new FLetterQuadGroup();
	}
}

// Pool items, using stack (LIFO)
public class FMemoryPoolSimpleLetterQuadLine
{
	private const int cMaxPoolItems = 4000;

    // Debug
    private static int NoFreeCount = 0;
    private static int FreeCount = 0;
    private static int CreateCount = 0;

    private static int GetCount = 0;
    private static int MaxCount = 0;
    private static int FoundCount = 0;

    /// <summary>
    /// Same cap and LIFO rules as the letter quad pool.
    /// </summary>
    Stack<FLetterQuadLine> mData = new Stack<FLetterQuadLine>(cMaxPoolItems); // enable LIFO (last in, first out)

	public void Free(FLetterQuadLine val)
	{
		if(val == null)
			return;

		if(mData.Count < cMaxPoolItems)
		{
			// recycle
			mData.Push(val);

			// debug
			FreeCount++;
			MaxCount = System.Math.Max(MaxCount, mData.Count);
		}
		else
		{
			// not going to free! pool is full
			NoFreeCount++;
		}
	}

	public FLetterQuadLine Get()
	{
        if(!FConfigCore.PoolFLetterQuad) return (new FLetterQuadLine());

		GetCount++;

		if(mData.Count > 0) 
		{
			var item = mData.Pop();
			if(item != null)
			{
                FoundCount++;
				return item;
			}
		}

		// create new one
		CreateCount++;
		return new FLetterQuadLine();
	}
}
