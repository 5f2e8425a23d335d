using System.Xml;

/// <summary>
/// Interface for platform specific achievement ids. Each instance
/// contains whatever platform-specific data is required to mark
/// the achievement as complete.
/// </summary>
public abstract class FAchievementPlatformID
{
  /// <summary>
  /// Reads the platform-specific fields; false rejects the whole achievement.
  /// </summary>
  public abstract bool LoadXml(XmlElement root);
}
