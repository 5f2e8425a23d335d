/// <summary>
/// Debug logging for the sim; LevelError reports mistakes in level or unit data.
/// </summary>
public static class FDebug
{
    public static void Log(string msg)
    {
        FSim.Log(msg);
    }

    public static void LevelError(string msg)
    {
        FSim.Error(msg);
    }
}
