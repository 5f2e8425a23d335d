/*
 * Forwards achievement progress to Unity's Social.ReportProgress and does not observe the result.
 */
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public class AchievementProgressWrapper
	{
		public static void ReportAchievement(string achievementID, float percentComplete, bool showBanner)
		{
			// The callback is null, so success or failure of the report is never seen.
			Social.ReportProgress(achievementID, percentComplete, null);
		}
	}
}
