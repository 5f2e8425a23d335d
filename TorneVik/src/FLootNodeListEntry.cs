using System.Xml;

/// <summary>
/// Shimmed from the game, defines a single Item=, Loot=, or Weight=
/// </summary>
public class FLootNodeListEntry<ContextType, ResultType> where ResultType : class
{
	//="Loot=, Weight=, or Item= node"
    public FLootNode<ContextType, ResultType> Node;

    /// <summary>
    /// Always reports success and reads nothing, so Node stays unset.
    /// </summary>
    public virtual bool LoadXml(XmlElement root)
    {
		return true;
    }
}
