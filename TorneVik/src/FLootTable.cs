using System.Collections.Generic;
using System.Xml;

/// <summary>
/// An implementation of a generic loot/drop/spawn table
/// </summary>
/// <typeparam name="ContextType">Context that can be provided to all the loot requirements (in some games, this will be a generic context for the game-wide static list of requirements for all loot tables)</typeparam>
public abstract class FLootNode<ContextType, ResultType> where ResultType : class
{
	protected ILootTableManager<ContextType, ResultType> mManager;


	public int MinCount = 1;
	public int MaxCount = 1;
	public List<FRequirement<ContextType>> Requirements = new List<FRequirement<ContextType>>();


	// this logic can be overridden by subclasses
	protected abstract void EvaluateOnce(ContextType context, List<ResultType> resultItems, FRandom random);


	public FLootNode(ILootTableManager<ContextType, ResultType> manager)
	{
		mManager = manager;
	}


	public static FLootNode<ContextType, ResultType> AllocateNodeForXmlElement(XmlElement xmlNode, ILootTableManager<ContextType, ResultType> manager)
	{
		if(xmlNode.Name == "Result")
			return new FLootNodeResult<ContextType, ResultType>(manager);
		if(xmlNode.Name == "Empty")
			return new FLootNodeEmpty<ContextType, ResultType>(manager);
		else if(xmlNode.Name == "And")
			return new FLootNodeAnd<ContextType, ResultType>(manager);
		else if(xmlNode.Name == "Or")
			return new FLootNodeOr<ContextType, ResultType>(manager);
		else if(xmlNode.Name == "Include")
			return new FLootNodeInclude<ContextType, ResultType>(manager);
        else if (xmlNode.Name == "Script")
            return new FLootNodeScript<ContextType, ResultType>(manager);
        else
			return null;
	}


	public virtual bool CheckRequirements(ContextType context)
	{
		int num = Requirements.Count;
		for(int i=0;i<num;i++)
		{
			if(!Requirements[i].Evaluate(context))
				return false;
		}
		return true;
	}


	/// <summary>
	/// Evaluates this node and adds the results to the parameter
	/// </summary>
	/// <param name="context">A library-specific "game context" that can be used by requirement evaluators, e.g. to access game state</param>
	public virtual void Evaluate(ContextType context, List<ResultType> resultItems, FRandom random)
	{
		if(!CheckRequirements(context))
			return;

		int count = random.RangeInt(MinCount, MaxCount, "FLootNode.Evaluate string count");
		for(int i=0;i<count;i++)
		{
			EvaluateOnce(context, resultItems, random);
		}
	}


	public virtual bool LoadXml(XmlElement root)
	{
		int count;
		if(FParse.TryParseInt(root.GetAttribute("Count"), out count, 0))
		{
			MinCount = count;
			MaxCount = count;
		}
		else
		{
			MinCount = root.GetAttrib("MinCount", -1);
			MaxCount = root.GetAttrib("MaxCount", -1);
		}

		if(MinCount < 0)
		{
			if(MaxCount < 0)
				MaxCount = 1;

			MinCount = MaxCount;
		}

		if(MaxCount < 0)
			MaxCount = MinCount;

		if(MaxCount < MinCount)
			FCoreUtil.Swap(ref MinCount, ref MaxCount);

		bool ret = true;

		foreach(XmlNode node in root.ChildNodes)
		{
			switch(node.NodeType)
			{
			case XmlNodeType.Element:
				XmlElement subNode = node as XmlElement;
				if(subNode != null)
				{
					ParseXmlElement(subNode);
				}
				break;
			}
		}

		if(!PostLoadXml())
			ret = false;

		return ret;
	}


	protected virtual bool ParseXmlElement(XmlElement element)
	{
		if(element.Name == "Require")
		{
			FRequirement<ContextType> req = mManager.AllocateRequirementForXmlElement(element);
			if(req == null)
				return false;
			req.Init();
			if(!req.LoadXml(element))
				return false;
			Requirements.Add(req);
			return true;
		}

		return false;
	}


	protected virtual bool PostLoadXml()
	{
		return true;
	}
}


/// <summary>
/// Node always returning its associated result when evaluated (possibly multiple times with the count)
/// </summary>
public class FLootNodeResult<ContextType, ResultType> : FLootNode<ContextType, ResultType> where ResultType : class
{
	public ResultType Result;

	
	public FLootNodeResult(ILootTableManager<ContextType, ResultType> manager) : base(manager)
	{
	}


	public override bool LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		Result = mManager.GetResultForXmlElement(root);
		if(Result == null)
			return false;
		return true;
	}


	protected override void EvaluateOnce(ContextType context, List<ResultType> resultItems, FRandom random)
	{
		if(Result == null)
			return;
		resultItems.Add(Result);
	}
}


/// <summary>
/// Node returning nothing (useful for "AndList" to have zero possibilities for one of the entries)
/// </summary>
public class FLootNodeEmpty<ContextType, ResultType> : FLootNode<ContextType, ResultType> where ResultType : class
{
	public FLootNodeEmpty(ILootTableManager<ContextType, ResultType> manager) : base(manager)
	{
	}

	
	protected override void EvaluateOnce(ContextType context, List<ResultType> resultItems, FRandom random)
	{
	}
}


/// <summary>
/// Base class for keeping a list of nodes associated with each node
/// </summary>
public abstract class FLootNodeList<ContextType, ResultType> : FLootNode<ContextType, ResultType> where ResultType : class
{
	public List<FLootNodeListEntry<ContextType, ResultType>> Entries = new List<FLootNodeListEntry<ContextType, ResultType>>();


	public FLootNodeList(ILootTableManager<ContextType, ResultType> manager) : base(manager)
	{
	}


	protected override bool ParseXmlElement(XmlElement element)
	{
		if(base.ParseXmlElement(element))
			return true;

		FLootNode<ContextType, ResultType> node = mManager.AllocateNodeForXmlElement(element);
		if(node == null)
			return false;

		if(node.LoadXml(element))
		{
			FLootNodeListEntry<ContextType, ResultType> listEntry = AllocateListEntry();
			listEntry.Node = node;
			if(listEntry.LoadXml(element))
				Entries.Add(listEntry);
		}

		return true;
	}

	// override to allocate another entry type with additional information
	protected virtual FLootNodeListEntry<ContextType, ResultType> AllocateListEntry()
	{
		return new FLootNodeListEntry<ContextType, ResultType>();
	}


	protected override void EvaluateOnce(ContextType context, List<ResultType> resultItems, FRandom random)
	{
	}
}


/// <summary>
/// Node always evaluates its associated nodes
/// </summary>
public class FLootNodeAnd<ContextType, ResultType> : FLootNodeList<ContextType, ResultType> where ResultType : class
{
	public FLootNodeAnd(ILootTableManager<ContextType, ResultType> manager) : base(manager)
	{
	}


	public override bool LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		return true;
	}


	protected override void EvaluateOnce(ContextType context, List<ResultType> resultItems, FRandom random)
	{
		int leng = Entries.Count;
		for(int i=0;i<leng;i++)
		{
			Entries[i].Node.Evaluate(context, resultItems, random);
		}
	}
}


/// <summary>
/// List entry for an "OrList" node, containing a weight
/// </summary>
public class FLootNodeListEntryOr<ContextType, ResultType> : FLootNodeListEntry<ContextType, ResultType> where ResultType : class
{
	public int Weight { get; protected set; }


	public override bool LoadXml(XmlElement root)
	{
		Weight = root.GetAttrib("Weight", 1);
		return true;
	}
}


/// <summary>
/// Node with weighted list of nodes, one of its entries will evaluate
/// </summary>
public class FLootNodeOr<ContextType, ResultType> : FLootNodeList<ContextType, ResultType> where ResultType : class
{
	public FLootNodeOr(ILootTableManager<ContextType, ResultType> manager) : base(manager)
	{
	}


	public override bool LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		return true;
	}

	protected override void EvaluateOnce(ContextType context, List<ResultType> resultItems, FRandom random)
	{
		int totalWeight = ComputeTotalWeight(context);
		if(totalWeight <= 0)
			return;
		int rand = random.RangeInt(0, totalWeight-1, "FSimLootNodeOr string main roll");

		int cur = 0;
		int leng = Entries.Count;
		for(int i=0;i<leng;i++)
		{
			FLootNodeListEntryOr<ContextType, ResultType> entry = Entries[i] as FLootNodeListEntryOr<ContextType, ResultType>;
			if(!entry.Node.CheckRequirements(context))
				continue;
			cur += entry.Weight;
			if(rand < cur)
			{
				entry.Node.Evaluate(context, resultItems, random);
				return;
			}
		}
	}


	protected override FLootNodeListEntry<ContextType, ResultType> AllocateListEntry()
	{
		return new FLootNodeListEntryOr<ContextType, ResultType>();
	}


	protected int ComputeTotalWeight(ContextType context)
	{
		int totalWeight = 0;
		int leng = Entries.Count;
		for(int i=0;i<leng;i++)
		{
			FLootNodeListEntryOr<ContextType, ResultType> entry = Entries[i] as FLootNodeListEntryOr<ContextType, ResultType>;
			if(!entry.Node.CheckRequirements(context))
				continue;
			totalWeight += entry.Weight;
		}
		return totalWeight;
	}
}
