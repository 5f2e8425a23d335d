using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Shimmed from the game.
/// Tag node that, when evaluated, pulls the children from a different
/// root node (looked up from the same table)
/// </summary>
public class FLootNodeInclude<ContextType, ResultType> : FLootNode<ContextType, ResultType> where ResultType : class
{
	//="The lootlist to include via TryLoot"
    public string IncludeName;

    public FLootNodeInclude(ILootTableManager<ContextType, ResultType> manager) : base(manager)
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        base.LoadXml(root);

        IncludeName = root.GetAttribute("LootTable");
        // GetAttribute returns an empty string when LootTable is missing, so a missing or blank
        // attribute fails the load.
        if (string.IsNullOrEmpty(IncludeName))
        {
            return false;
        }

        return true;
    }

    protected override void EvaluateOnce(ContextType context, List<ResultType> resultItems, FRandom random)
    {
        // The lookup happens on every roll, so the included table can be loaded after this node.
        // An unknown name adds nothing to the results.
        FLootNode<ContextType, ResultType> targetNode = mManager.GetRootNode(IncludeName);
        if (targetNode == null)
        {
            return;
        }

        targetNode.Evaluate(context, resultItems, random);
    }
}
