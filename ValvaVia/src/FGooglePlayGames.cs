/// <summary>
/// A static facade whose methods all have empty bodies, so calling them has no effect. Its only
/// state is IsAvailable, which any caller may set, and an authenticated flag kept in
/// sAuthenticated.
/// </summary>
public class FGooglePlayGames
{
    public static bool IsAvailable { get; set; }

    protected static bool sAuthenticated = false;
    public static bool IsAuthenticated
    {
        get 
        {
            return sAuthenticated;
        }
        set
        {
            // Writes only on a change. Nothing else happens, so setting the same value again does
            // nothing.
            if ( value != sAuthenticated )
            {
                sAuthenticated = value;
            }
        }
    }

    #region Stub Methods

    public static void Init() 
    {
    }

    public static void Login() 
    { 
    }

    public static void Logout() 
    { 
    }

    public static void ShowAchievementsUI()
    {
    }
    
    public static void ShowLeaderboardUI() 
    { 
    }
    
    public static void ReportProgress( string achievementID, float progress)
    {
    }

    public static void ReportScore( string leaderboardID, long score ) 
    {
    }

    private static void ServiceReadyEvent()
    { 
    }

    #endregion
}
