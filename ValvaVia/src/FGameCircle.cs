/*
 * Static entry points for showing achievement and leaderboard screens and for reporting
 * achievement progress and leaderboard scores. ServiceReadyEvent only writes a log message.
 */
using UnityEngine;

public class FGameCircle
{
    public static void Init()
    {        
    }

    public static void ShowAchievementsUI()
    {
    }

    public static void ShowLeaderboardUI()
    {
    }

    public static void ReportProgress(string achievementID, float progress)
    {
    }
    
    public static void ReportScore(string leaderboardID, int score)
    {
    }

    private static void ServiceReadyEvent()
    {
        Debug.Log("serviceReadyEvent");
    }
}
