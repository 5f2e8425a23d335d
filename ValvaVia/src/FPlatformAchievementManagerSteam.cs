/*
 * Links achievements to Steam. IDs are created empty, so the caller must fill them through
 * LoadXml. Complete does nothing for a wrong ID type, an invalid ID or a Steam client that is not
 * valid.
 */
using System.Xml;
using System.Linq;

using Steamworks;

public class FPlatformAchievementManagerSteam : IPlatformAchievementManager
{
    public FAchievementPlatformID CreateAchievementPlatformID(XmlElement root)
    {
        return new FAchievementPlatformIDSteam();
    }

    public void Complete(FAchievementPlatformID platformID)
    {
        FAchievementPlatformIDSteam steamID = platformID as FAchievementPlatformIDSteam;
        if (steamID == null || steamID.ID.Valid() == false || SteamClient.IsValid == false) return;

        try
        {
            // If no achievement matches, First throws, and the empty catch swallows it, as it does
            // any Steam error.
            var achievement = SteamUserStats.Achievements.Where(a => a.Identifier == steamID.ID).First();
            if (achievement.State == false)
            {
                achievement.Trigger();
            }
        }
        catch (System.Exception)
        {
        }
    }
}
