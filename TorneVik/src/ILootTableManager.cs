/*
 * Adds loot tables to requirement building: root nodes are found by name, and nodes and results
 * are built from XML elements.
 */
using System.Xml;

public interface ILootTableManager<ContextType, ResultType> : IRequirementManager<ContextType>
	where ResultType : class
{
	FLootNode<ContextType, ResultType> GetRootNode(string name);
	FLootNode<ContextType, ResultType> AllocateNodeForXmlElement(XmlElement xmlNode);
	ResultType GetResultForXmlElement(XmlElement xmlNode);
}
