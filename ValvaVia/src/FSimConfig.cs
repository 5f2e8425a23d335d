/// <summary>
/// Static, writable settings for reconnect timeout, AI time limit and AI exception logging.
/// </summary>
public class FSimConfig
{
    public static float     ReconnectTimeout  = 30.0f;
    public static float     AITimeLimit       = 9.0f;
    public static bool      AIExceptionLogs   = false;
}
