/// <summary>
/// Class defining parameter names for tracking events,
/// please use for clarity on event tracking calls.
/// </summary>
public class AFInAppEvents
{
  /// <summary>
  /// Every member is a const and is read through the type name, so an instance holds no state.
  /// Const values are copied into the code that uses them, so changing one needs those callers
  /// rebuilt.
  /// </summary>
  public AFInAppEvents() {}

  /// <summary>
  /// User has completed purchase
  /// </summary>
  public const string PURCHASE              	= "af_purchase";

    /// <summary>
    /// Tracking the startup caused by push notification
    /// </summary>
    public const string APP_OPENED              = "af_app_opened";

    /// <summary>
    /// When the player starts playing
    /// </summary>
    public const string LOGIN                 = "af_login";
    
    
    /// <summary>
    /// Finish the introduction flow
    /// </summary>
    public const string FTUE_INTRO_COMPLETED                 = "af_ftue_intro_completed";

    /// <summary>
    /// User has progressed to level 2
    /// </summary>
    public const string LEVEL2                 = "af_level_2";

    /// <summary>
    /// User has progressed to level 3
    /// </summary>
    public const string LEVEL3                 = "af_level_3";

    /// <summary>
    /// User has progressed to level 4
    /// </summary>
    public const string LEVEL4                 = "af_level_4";

    /// <summary>
    /// User has progressed to level 5
    /// </summary>
    public const string LEVEL5                 = "af_level_5";

    /// <summary>
    /// User has progressed to level 6
    /// </summary>
    public const string LEVEL6                 = "af_level_6";

    /// <summary>
    /// Content type
    /// </summary>
    public const string CONTENT_TYPE = "af_content_type";

    /// <summary>
    /// Parameter key rather than an event name, like the keys below it. The string itself is what
    /// gets reported, so editing it changes the reported key.
    /// </summary>
    public const string CONTENT_ID = "af_content_id";

    /// <summary>
    /// Currency
    /// </summary>
    public const string CURRENCY = "af_currency";

    /// <summary>
    /// Revenue
    /// </summary>
    public const string REVENUE = "af_revenue";

    /// <summary>
    /// Is it sandbox?
    /// </summary>
    public const string IS_SANDBOX = "af_is_sandbox";
}
