/// <summary>
/// Global switches and tuning values read across the program, held as static members that can be
/// changed at any time; the auto-properties start false. Most are plain fields with defaults, so
/// assigning them has no side effect. Two properties act on assignment: HideCursorInGamepadMode
/// notifies the cursor code, and UIHotspots sets three text-caching flags together.
/// </summary>
public class FConfigCore
{
    public static bool ObfuscateAndCompressInEditor
    {
        get;
        set;
    }

    public static bool FailOnBadSignatureInEditor
    {
        get;
        set;
    }

	public static bool LabelGeomCache = false;

	/// <summary>
	/// Has no default and stays null until assigned.
	/// </summary>
	public static string AssetBundleRootURL;
	public static bool IgnoreStreamingAssetBundles;

	public static string InputLoggerOptions = "None";
	public static bool LogConsumedInput = false;
	public static bool LogUnconsumedInput = false;

    public static bool ForceUnityLog
    {
        get;
        set;
    }

    public static bool WinMouseHack = true;

	public static bool LowResSupport = true; 

    public static bool AssetBundleUnloading = true;
	public static bool AbFX = true;
	public static bool AbSound = true;
	public static bool AbUnits = true;
	public static bool AbAtlas = true;
    public static bool AbAtlasStartOnly = true;
	public static bool AbDelayLoad = false;

	public static bool AssetJITPreload = true;
	public static bool JITCards = true;
	public static bool JITUnits = true;
	public static bool JITSounds = true;
	public static bool JITLog = false;
	public static bool AbAsync = true;
	public static bool JITMaxCache = false;
	public static float JITTimeout = 2.0f;
	public static int JITTimeoutCount = 200;
	public static bool JITImproved = true;

	public static bool DontWaitOnAsyncLoading = false;
	public static bool LoadOnDemandFX = true;
	public static bool LoadOnDemandSound = true;
	public static bool LoadIfAvailable = false;
	
	public static bool AtlasUnloading = true;
	public static bool CompressedAtlases = true;	
	public static bool LowMemTest = false;
	public static bool DisableConsoleSpew = false;
	
	public static bool BackgroundDownloads = false;
	public static int BundleDownloadTimeout = 20;

	public static bool DynamicFonts = true;
	public static bool HybridDynamicFonts = false;
	public static bool DynamicFontsFallback = false;
	public static bool DynamicSuperSample = false;
	public static bool FontClampFix = true;
	public static bool DynamicMaxFonts = false;
	
	public static bool SoundFix = true;
	public static bool SoundDataUnloading = false;

	public static bool TestDisable7330 = false;
	public static bool GCFix1 = true;
    public static bool LoadDelayFix = true;
    public static bool DisableDynamicIcons = true;
	public static bool PoolFLetterQuad = true;
	public static bool CacheXMLMarkup = true;
	public static bool CacheFCharInfo = true;
	public static bool CullNodesX = false;
	public static bool LessLabelInv = false;

	public static bool PreloadAllBundles = false;
	public static bool LoadDelayedBundles = true;
	
	public static bool SceneDelayLoad = true;
	public static bool QueuePreloadAssetBundle = false;
	public static bool TAN6463_AnimSpeed = false;

	public static bool WideScreenSupport = true;
	public static int UnloadFrames = 30;

    // hotspot-specific fixes
    private static bool mUIHotspots = true;
    /// <summary>
    /// Every assignment, even of the same value, stores it and then passes the current
    /// FInputManager.GamepadMode to FCursor.OnInputModeChanged.
    /// </summary>
    public static bool HideCursorInGamepadMode { get { return mHideCursorInGamepadMode; } set { mHideCursorInGamepadMode = value; FCursor.OnInputModeChanged(FInputManager.GamepadMode); } }
    protected static bool mHideCursorInGamepadMode = true;
    public static int MouseMoveShowCursorThreshold = 10;
    public static bool ForceProController = false;
    public static int ForceControllerLayout = -1;
    /// <summary>
    /// The setter writes PoolFLetterQuad, CacheXMLMarkup, CacheFCharInfo and the backing field,
    /// whose defaults all start true. The getter reads only the backing field, so changing one of
    /// the three flags afterwards leaves UIHotspots reporting its last assigned value.
    /// </summary>
    public static bool UIHotspots { get { return mUIHotspots; } set { PoolFLetterQuad = value; CacheXMLMarkup = value; CacheFCharInfo = value; mUIHotspots = value; } }

    public static bool DeallocateListItems = true;
    public static int VSyncLevel = -1;
    //MH4201: False == scissor & framestencil nested clipping
    public static bool NestedClippingEnabled = true;

    public static bool EnableGCCollect = true;
    public static bool EnableUnloadUnused = true;
    public static bool LazyPoolFix = true;
    public static bool DontInitG = false;
    public static bool DontLoginG = false;
}
