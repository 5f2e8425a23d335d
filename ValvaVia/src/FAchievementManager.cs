using System;
using System.Collections.Generic;
using System.Xml;


/// <summary>
/// Loads the achievements from data and reports their completion
/// to the platform-specific achievement manager.
/// </summary>
public static class FAchievementManager
{
  /// <summary>
  /// Reporting needs init, authentication and load all true; only the init flag is set in this
  /// class.
  /// </summary>
  private static bool CanReportAchievements { get { return mInitialized && mAuthenticated && mLoaded; } }

  public static IPlatformAchievementManager PlatformManager { get; set; }

  private static bool mInitialized = false;
  private static bool mAuthenticated = false;
  private static bool mLoaded = false;

  private static Dictionary<string, FAchievement> mAchievements = new Dictionary<string, FAchievement>();


  /// <summary>
  /// Runs once; without a platform manager it returns early and can be tried again later.
  /// </summary>
  public static void Init()
  {
    if (mInitialized)
      return;

    if (PlatformManager == null)
      return;   // no reason to even init at this point

    try
    {
      XmlElement doc = FUtil.LoadXmlAsset("Data/Achievements");
      if (doc == null)
      {
        // if there is no file, just assume there are no achievements, so don't fail
        return;
      }


      foreach (XmlElement element in doc.Elements())
      {
        // Entries with an unknown Type are skipped without failing the load.
        FAchievement achieve = FDerivedTypeFactory<FAchievement>.Create(element.GetAttrib("Type"));
        if (achieve == null)
          continue;

        // Achievements that fail to load are left out; a duplicate Name throws and the catch below
        // ends the load.
        if (achieve.LoadXml(element))
        {
          mAchievements.Add(achieve.Name, achieve);
        }
      }
    }
    catch (Exception)
    {
      // Any exception leaves mInitialized false and discards the partial load, so a later Init
      // reloads from an empty set.
      mAchievements.Clear();
      return;
    }

    mInitialized = true;
  }
  
  public static void Complete(FAchievement achievement)
  {
    if (PlatformManager == null)
      return;

    PlatformManager.Complete(achievement.PlatformID);
  }

  /// <summary>
  /// Null or unknown names are ignored.
  /// </summary>
  public static void Complete(string achievementName)
  {
    if (PlatformManager == null)
      return;

    FAchievement achievement;
    if (achievementName == null || !mAchievements.TryGetValue(achievementName, out achievement))
      return;
    if (achievement == null)
      return;

    PlatformManager.Complete(achievement.PlatformID);
  }

  /// <summary>
  /// The platform creates the ID type; it then reads its own data from the same element.
  /// </summary>
  public static FAchievementPlatformID CreateAchievementPlatformID(XmlElement root)
  {
    if (PlatformManager == null)
      return null;

    FAchievementPlatformID id = PlatformManager.CreateAchievementPlatformID(root);
    if (!id.LoadXml(root))
      return null;

    return id;
  }
}
