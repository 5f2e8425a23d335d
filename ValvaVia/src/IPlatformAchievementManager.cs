/*
 * Builds platform achievement IDs from an XML element and completes achievements by that ID.
 */
using System.Xml;

public interface IPlatformAchievementManager
{
	FAchievementPlatformID CreateAchievementPlatformID(XmlElement root);

	void Complete(FAchievementPlatformID platformID);
}
