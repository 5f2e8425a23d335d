/*
 * Builds a requirement for a given context type from one XML element.
 */
using System.Xml;

public interface IRequirementManager<ContextType>
{
	FRequirement<ContextType> AllocateRequirementForXmlElement(XmlElement element);
}
