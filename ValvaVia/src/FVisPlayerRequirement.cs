/*
 * A requirement over FPlayer whose XML factory allocates nothing and always returns null.
 */
using System.Xml;

public class FVisPlayerRequirement : FRequirement<FPlayer> {
    public static FRequirement<FPlayer> AllocateRequirementForXmlElement(XmlElement element) {
        return null;
    }
}
