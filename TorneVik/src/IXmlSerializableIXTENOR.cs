/*
 * Loads an object from an XML element, and writes it as a child under a parent element.
 */
using System.Xml;

public interface IXmlSerializableIXTENOR
{
	bool LoadXml(XmlElement root, string findParentName);
	XmlElement SerializeXml(XmlElement parent, string rootName);
}
