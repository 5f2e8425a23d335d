using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using TorneVik;

using Rewired;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;

using System.Threading.Tasks;


public class FApp {
	protected static FApp mInstance;
	protected StreamWriter mLogFile;

	public const int MigrationVersion = 0;

	protected static bool mNeedsBootstrap = true;

	protected static bool mInitComplete = false;

	protected static bool mPreInitCommandComplete = false;

	protected static bool mFirstDidBecomeActiveCall = true;

	public static FMultiDictionary<string, string> CommandLineParameters;

	public static GameObject UnityEventSystemObject;
	public static EventSystem UnityEventSystem;

	public static bool DoPostLoadSave = false;

	public static FUtil.RECT OriginalCursorLimits;

	protected static TimeSpan mTimeOffset;

	public const float cTimeMultitaskedOutForProgressRefresh = 60f;
	public const float cTimeMultitaskedOutForPendingReceipts = 30f;
	public const float cTimeMultitaskedOutForStatSession = 300f;

	protected static float mLastStartupYieldTime;
	protected static float mInitPercentage = 0f;

	protected static Dictionary<string, Assembly> mVersionTolerantAssemblies = new Dictionary<string, Assembly>();

	public static Stopwatch TimeSinceStartup = Stopwatch.StartNew();

	protected static bool mIsStartingGame;
	protected static bool mIsQuittingGame;

	public static FWorld InducedLeak = null;
	public static FProtoWorld CurrentMinigame = null;
	public static IMinigamePage MinigamePage = null;
	public static IPlatform Platform = null;

	protected static List<FDataFileManagerEntry> mDataFileManagers = new List<FDataFileManagerEntry>();

	public const int cResolutionCountdownTime = 15;

	public const float cSixteenByNine = 1.7777778f;

	// Steam app id placeholder; set the application's own id here.
	protected const uint cSteamAppId = 0u;

	public static FWorldManager WorldManager { get; set; }

	public static FWorld World { get; set; }
	public static FPageWorld PageWorld { get { return World != null ? World.PageVisWorld : null; } }

	public static FInputLogger InputLogger { get; set; }

	public static FLowPriorityDebugInputHandler LowPriorityDebugInputHandler { get; set; }

	public static FHighPriorityDebugInputHandler HighPriorityDebugInputHandler { get; set; }

	public static FHUD HUD { get; set; }
	public static FSoundManager SoundManager { get; set; }

	public static FObjectManager ObjectManager { get; set; }
	public static FUnityObjectTracker UnityObjectTracker { get; set; }
	public static FResourceManager ResourceManager { get; set; }

    public static FTriggerManager GlobalTriggers { get; set; }

	public static FNameGenerator NameGenerator { get; set; }

	public static FKeymapper Keymapper { get; set; }

	public static FLazyPrefabPool PrefabPool { get; set; }

    public static FVisLootTableManager VisLootTableManager { get; protected set; }
    public static FGibLootTableManager GibLootTableManager { get; protected set; }

    public static FConversationManager ConversationManager { get; set; }

    public static FCinematicManager CinematicManager { get; set; }

	public static bool NeedsBootstrap { get { return mNeedsBootstrap; } set { mNeedsBootstrap = value; } }

    public static FUnityPurchaser UnityPurchaser { get; protected set; }

	public static AudioListener Listener { get; set; }

    public static string UserConfigFilename { get { return Path.Combine(FUtil.PersistentDataPath, "UserConfig.txt"); } }
    public static string UserCommandsFilename { get { return Path.Combine(FUtil.PersistentDataPath, "UserCommands.txt"); } }

    public static FGameStartData LastGameStartData { get; set; }
    public static GameTypes LastGameType { get; set; }
	public static GameModes LastGameMode { get; set; }

    public static FPlayerData PlayerData { get; set; }
    public static FPlayerMeta PlayerMeta { get; set; }
    public static bool QueueShowRequests { get; set; }
    public static DateTime TimeUserMultitaskedOut { get; set; }

    public static bool InitComplete  { get { return mInitComplete; } }

	protected static bool mInEditor = false;
	public static bool InEditor { get { return mInEditor; } set { mInEditor = value; } }

    public static bool IsCoOp { get; private set; }

    public static int InventoryCapacity { get; set; }

    public static event Action<bool> CoopChangedEvent;
    public static event Action QuitGameCompleteEvent;

    public static float LastLoadTime { get; set; }
    public static float TimeToAddToSaveOnLoad { get; set; }
    public static float RunningTimeTotal { get; set; }
    public static float SessionTimeTotal { get; set; }

    public static float InitPercentage { get { return mInitPercentage; } }
    public static bool IsStartingGame { get { return mIsStartingGame; } }
    public static bool IsQuittingGame { get { return mIsQuittingGame; } }

    static FApp()
	{
        FCoreUtil.LogHandler = (string msg) =>
        {
        };

        FCoreUtil.LogWarningHandler = (string msg) =>
        {
        };

        FCoreUtil.LogErrorHandler = (string msg) =>
        {
        };

        FCoreUtil.LogFileHandler = (string msg) =>
        {
        };

        FCoreUtil.LogFileWarningHandler = (string msg) =>
        {
        };

        FCoreUtil.LogFileErrorHandler = (string msg) =>
        {
        };

		FSim.LogHandler = (string msg) =>
		{
		};

        FSim.LogWarningHandler = (string msg) =>
		{
		};

		FSim.LogErrorHandler = (string msg) =>
		{
		};

		FSim.LogFileHandler = (string msg) =>
		{
		};

        FSim.LogFileWarningHandler = (string msg) =>
		{
		};

		FSim.LogFileErrorHandler = (string msg) =>
		{
		};

		FSim.LogAIHandler = (string msg) =>
		{
		};

        SetupAssemblyInfo();

        AppDomain.CurrentDomain.TypeResolve += (TypeResolver);

        FAsyncUtil.Init((e) => {
            FGameUtil.StartCoroutine(e);
        });
    }

	protected class FDataFileManagerEntry
	{
		public Action ClearFunc;
		public Func<FDataFileList> GetDataFilesFunc;

		public FDataFileManagerEntry(Type managerType)
		{
			ClearFunc = FCoreUtil.GetStaticDelegate<Action>(managerType, "Clear", false);
			GetDataFilesFunc = FCoreUtil.GetStaticDelegate<Func<FDataFileList>>(managerType, "GetDataFiles", false);
		}

		public FDataFileManagerEntry(object obj)
		{
			ClearFunc = FCoreUtil.GetDelegate<Action>(obj, "Clear", false);
			GetDataFilesFunc = FCoreUtil.GetDelegate<Func<FDataFileList>>(obj, "GetDataFiles", false);
		}
	}

	public static FApp Instance
	{
		get
		{
			if (mInstance == null)
			{
				Init();
			}

			return mInstance;
		}
	}

	public static DateTime UtcNow
	{
		get
		{
			var now = DateTime.UtcNow;
			now = now.ToUniversalTime() - mTimeOffset;
			now = now.ToUniversalTime();
			return now;
		}
		set
		{
			mTimeOffset = DateTime.UtcNow.ToUniversalTime() - value.ToUniversalTime();
		}
	}

	public static DateTime GetUtcNow()
	{
		return UtcNow;
	}

	public static DateTime Now
	{
		get
		{
			return DateTime.Now;
		}
	}
	public static FWorld.GameState PauseState
	{
		get
		{
            if (World != null)
            {
                return World.State;
            }
            else if (MinigamePage != null)
            {
                if (MinigamePage.IsPaused())
                {
                    return FWorld.GameState.PAUSED;
				}
				else
				{
                    return FWorld.GameState.RUNNING;
				}
			}
			else
            {
                return FWorld.GameState.RUNNING;
            }
		}
	}

	// Whole hours between local time and UTC, truncated towards zero.
	public static int HackGetLocalTimeZone
	{
		get
		{
			TimeSpan offset = DateTime.Now - DateTime.UtcNow;
			int hours = 0;
			double totalHours = offset.TotalHours;
			if (totalHours > 0.0)
			{
				hours = (int)Math.Floor(totalHours);
			}
			else
			{
				hours = (int)Math.Ceiling(totalHours);
			}
			return hours;
		}
	}

	[Conditional("DEBUG_STARTUP_TIMING")]
	public static void StartupTiming(string str)
	{
	}

	private static void GlobalExceptionHandler(object sender, UnhandledExceptionEventArgs args)
	{
		Exception exception = (Exception)args.ExceptionObject;
		if (FConfig.FinalCrashDialog)
		{
			WriteCrashReport(exception.Message, exception.StackTrace, FCoreUtil.SafeToString(exception.InnerException),
				exception.InnerException != null ? FCoreUtil.SafeToString(exception.InnerException.StackTrace) : "");
			FAssert.ShowExceptionDialog(exception.ToString(), exception.StackTrace);
		}
	}

	public static void WriteCrashReport(string message, string trace, string innerException, string innerExceptionTrace)
	{
		StreamWriter writer = new StreamWriter(new FileStream(GetCrashReportFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.Read));
		writer.WriteLine("Crash in Version: " + FVersionInfo.GetVersionString());
		writer.WriteLine("Exception: " + message);
		writer.WriteLine("Stack:\n" + trace);
		if (!string.IsNullOrEmpty(innerException))
		{
			writer.WriteLine("\n\nInner Exception: " + innerException);
			writer.WriteLine("Inner Exception Stack:\n" + innerExceptionTrace);
		}
		writer.Close();
	}

	public static string GetCrashReportFileName()
	{
		return Path.Combine(FUtil.PersistentDataPath, "CrashReport.txt");
	}

	protected static Assembly GetLoadedAssemblyByShortName(string shortName)
	{
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			if (assembly.GetName().Name == shortName)
			{
				return assembly;
			}
		}
		return null;
	}

	protected static void AddVersionTolerantAssembly(string shortName)
	{
		Assembly assembly = GetLoadedAssemblyByShortName(shortName);
		if (assembly == null)
		{
			return;
		}
		mVersionTolerantAssemblies[shortName] = assembly;
	}

	protected static void SetupAssemblyInfo()
	{
		AddVersionTolerantAssembly("TorneVik");
		AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver;
	}

	protected static Assembly AssemblyResolver(object sender, ResolveEventArgs args)
	{
		string shortName = new AssemblyName(args.Name).Name;
		return mVersionTolerantAssemblies.Get(shortName, null);
	}

	protected static void OnAssetBundleManagerStateChange(string clientActionName, string data1, string data2, string data3)
	{
	}

	public static void OnJoinStateChanged()
    {
        FRewiredPlayer playerA = FInputManager.GetFRewiredPlayerFromRewiredPlayer(FInputManager.RewiredPlayerForHumanPlayerA);
        FRewiredPlayer playerB = FInputManager.GetFRewiredPlayerFromRewiredPlayer(FInputManager.RewiredPlayerForHumanPlayerB);

        bool isNowCoop = playerA.IsJoined && playerB.IsJoined;

        FInputManager.LogJoystickEvent(string.Format("FApp.OnJoinStateChanged() - PlayerA.IsJoined:{0}, PlayerB.IsJoined:{1}, IsNowCoop:{2}, IsCoop:{3}", playerA.IsJoined, playerB.IsJoined, isNowCoop, IsCoOp));

        // if our user is a coop player and both players have joined, don't accept player A to be left.
        if (FUserManager.CoopUser != null && !isNowCoop)
        {
            return;
        }

        if (isNowCoop != IsCoOp)
        {
            IsCoOp = isNowCoop;
            if (CoopChangedEvent != null)
            {
                CoopChangedEvent.Invoke(IsCoOp);
            }
        }

        FHUD hud = FApp.HUD;
        if (hud == null)
        {
            return;
        }

        FPagePause pagePause = hud.PagePause;
        if (pagePause == null)
        {
            return;
        }

        if (!pagePause.OnStage)
        {
            return;
        }

        pagePause.LayoutPage();
    }

    public static IEnumerator Init()
	{
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        if (mInstance != null)
		{
			yield break;
		}

        // Initialize ConfigSystem.
        FConfigSystem.AddClass(typeof(FConfig));

		var cla = Environment.GetCommandLineArgs();
        CommandLineParameters = FCommandLineParser.Parse(cla, false);

        string dataStem = CommandLineParameters.GetLast("DataStem");
        if (!string.IsNullOrEmpty(dataStem))
        {
            FUtil.SetPersistentDataPathStem(dataStem);
        }

        // Load server configs here
        ParseConfigs();

        // Platform specific services
        PlatformSpecificInit();

        // WE NEED USER PLATFORM OBJECTS TO BE SETUP BEFORE ANY INIT HAPPENS.  SO PUT ALL PRE-USER, PRE-INIT LOGIC ABOVE THIS COMMENT
        FUserManager.PreInit();

        Task hTask = FUserManager.ObtainInitialUserAsync();

        // Create the UnityEventSystemObject object.
        UnityEventSystemObject = FUtil.ClonePrefab("EventSystem", new Vector3());
        // if not null, make it DontDestroy, and find the component on it.
        if (UnityEventSystemObject != null)
        {
            UnityEngine.Object.DontDestroyOnLoad(UnityEventSystemObject);
            UnityEventSystem = UnityEventSystemObject.GetComponent<EventSystem>();
        }

        FLog.AddUpdateLogHandler(UpdateLogHandler, false);

        FUnityServices.Init();

        FPluginRelay.Init();

        FDownloadRequestManager.Init();

        FCursor.Init("Data/Cursors");

        FAssertHandler.Init();

        // Launch the crash/error report if something fails
        FAssert.SendReportEvent -= SendAssertExceptionReport;  // Avoid any multi-register
        FAssert.SendReportEvent += SendAssertExceptionReport;

        AppDomain.CurrentDomain.UnhandledException += GlobalExceptionHandler;

        FDelayedDestroyQueue.Init();

        FSim.Init();

        FVersionInfo.Init();

        if (CheckStartupYield())
        {
            yield return null;
        }

        AddNodeConstructorInfo();

        FBucketer.Init("Data/Buckets");

        mInstance = new FApp();

        FConsole.Init();
        FConsoleCore.Output("Data folder: " + FUtil.PersistentDataPath);

        FUtil.SetupForceAspect(1.1904763f, 2f);

        if (CheckStartupYield())
        {
            yield return null;
        }

        yield return FAsyncCoroutineExtensions.AsCoroutine(hTask);

        // WE NEED USERS TO BE SETUP BEFORE ANY INIT HAPPENS.  SO PUT ALL PRE-USER, PRE-INIT LOGIC ABOVE THIS COMMENT

        FUserOptions.Init();

        PlayerData = new FPlayerData();
        PlayerData.PreLoad();
        PlayerMeta = new FPlayerMeta();

        mInitPercentage = 10;

		if (FConfig.LogFileOn)
        {
            FLog.Init("Fate.txt", 3);
		    FLog.FinalLog("//===================================");
		    FLog.FinalLog("//  " + DateTime.Now);
            FLog.FinalLog("//  Version: " + FVersionInfo.GetVersionString());
		    FLog.FinalLog("//  SName: " + FConfig.MetaServerName);
		    FLog.FinalLog("//===================================");
		}
        QualitySettings.GetQualityLevel();

        FPerformanceManager.SafetyUpadeMipLevel();

		Application.logMessageReceived += (logString, stackTrace, type) =>
		{
			if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
			{
				if (String.IsNullOrEmpty(stackTrace)) {
					stackTrace = new StackTrace().ToString();
				}

				if (type == LogType.Exception)
				{
					WriteCrashReport(logString, stackTrace, null, null);

					if (FConfig.FinalCrashDialog)
					{
						FAssert.ShowExceptionDialog(logString, stackTrace);
					}

                    Application.Quit();
                }
            }
		};

        if (CheckStartupYield())
        {
            yield return null;
        }

        FUtil.GetClipCursor(ref OriginalCursorLimits);
        Screen.SetResolution(Screen.width, Screen.height, Screen.fullScreen);
        FPerformanceManager.InitialResolutionHeight = Screen.height;
        FPerformanceManager.InitialResolutionWidth = Screen.width;

        if (CheckStartupYield())
        {
            yield return null;
        }

        string locale;
        if (!string.IsNullOrEmpty(FConfig.ForceLocale))
        {
            locale = FConfig.ForceLocale;
        }
        else
        {
            locale = FLoc.SystemLocale;
        }

        string language;
        if (!string.IsNullOrEmpty(FConfig.ForceLanguage))
        {
            language = FConfig.ForceLanguage;
        }
        else
        {
            language = FLoc.SystemLanguage;
        }

        TextAsset[] stringTableAssets = Resources.LoadAll<TextAsset>("Languages/en");
        string[] excludedTables = new string[] { "LocImageNames", "StringTable" };
        FLoc.AddStringTable("StringTable");
        foreach (TextAsset tableAsset in stringTableAssets)
        {
            if (!excludedTables.Contains(tableAsset.name))
            {
                FLoc.AddStringTable(tableAsset.name);
            }
        }
        FLoc.SetLocaleAndLanguage(locale, language);
        FLoc.SpecialXMLNodeFunc += FTextMarkupContext.ParseSpecialXMLTag;

        WorldManager = FWorldManager.CreateFromFile("Data/Worlds");

        FTipManager.Init();

        ValvaVia.FMeta.PreLoadData();

        LogInstallation();

        mInitPercentage = 20;

        yield return FGameUtil.StartCoroutine(FAssetBundleManager.Init("Data/AssetBundles", null));

        mInitPercentage = 30;
        FColorNames.AddColorsXml("Data/ColorNames");
        FColorNames.Set("Magenta", "FF00FF");

        UnityEngine.Object.DontDestroyOnLoad(FUtil.ClonePrefab("Prefabs/Input/RewiredInputManager", new Vector3()));

        GameObject go = new GameObject("InputManager");
        UnityEngine.Object.DontDestroyOnLoad(go);
        go.AddComponent<FInputManager>();

        GameObject go2 = new GameObject("Futile");
        UnityEngine.Object.DontDestroyOnLoad(go2);
        go2.AddComponent<Futile>();

        GameObject go3 = new GameObject("UnityPurchaser");
        UnityEngine.Object.DontDestroyOnLoad(go3);
        UnityPurchaser = go3.AddComponent<FUnityPurchaser>();

        FInputManager.AddOnInputModeChanged(FCursor.OnInputModeChanged);
        FInputManager.AddOnJoinStateChanged(OnJoinStateChanged);

        FRewiredPlayer rwPlayerA = FInputManager.GetFRewiredPlayerFromRewiredPlayer(FInputManager.RewiredPlayerForHumanPlayerA);
        if (rwPlayerA != null)
        {
            if (rwPlayerA.RewiredPlayer.controllers.joystickCount > 0)
            {
                FInputManager.LogJoystickEvent("PlayerA joystick (" + rwPlayerA.RewiredPlayer.controllers.Joysticks[0].name + ") started connected.");
                rwPlayerA.Join();
            }
        }

        FRewiredPlayer rwPlayerB = FInputManager.GetFRewiredPlayerFromRewiredPlayer(FInputManager.RewiredPlayerForHumanPlayerB);
        if (rwPlayerB != null)
        {
            if (rwPlayerB.RewiredPlayer.controllers.joystickCount > 0)
            {
                FInputManager.LogJoystickEvent("PlayerB joystick (" + rwPlayerB.RewiredPlayer.controllers.Joysticks[0].name + ") started connected.");
            }
        }

        var fp = new FutileParams(true, true, false, false, ScreenOrientation.LandscapeRight);
        fp.AddResolutionLevel(1080.0f, 1f, 1f, "HD");
        fp.Origin = new Vector2(0.5f, 0.5f);

        Futile.Instance.Init(fp);

        GameObject go4 = FUtil.ClonePrefab("Prefabs/System/3DUILight", new Vector3());
        if (go4 != null)
        {
            UnityEngine.Object.DontDestroyOnLoad(go4);
        }

        if (CheckStartupYield())
        {
            yield return null;
        }

        FAtlasManager.AtlasUnloadingEnabled = false;
        FPerformanceManager.DetectMemorySituation();
        if (FPerformanceManager.LowMemoryMode)
        {
            FAtlasManager.AtlasUnloadingEnabled = true;
            FAtlasManager.CompressedAtlasesEnabled = true;
        }
        if (!FConfigCore.AtlasUnloading)
        {
            FAtlasManager.AtlasUnloadingEnabled = false;
        }
        if (!FConfigCore.CompressedAtlases)
        {
            FAtlasManager.CompressedAtlasesEnabled = false;
        }
        FAtlasManager.CompressedAtlasesEnabled = true;

        if (FConfigCore.AssetBundleUnloading && FPerformanceManager.LowMemoryMode)
        {
            PeriodicAssetBundleUnload();
            yield return new WaitForEndOfFrame();
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }

        bool dynamicFonts = FConfigCore.DynamicFonts;
        FFont.SpriteFontsDisabled = FConfigCore.DynamicFonts && !FConfigCore.HybridDynamicFonts;
        Futile.IsInAGame = false;

        yield return new WaitForEndOfFrame();

        Resources.UnloadUnusedAssets();
        Futile.AtlasManager.LoadAtlas("Atlases/UIAtlas");

        yield return new WaitForEndOfFrame();

        Resources.UnloadUnusedAssets();
        Futile.AtlasManager.LoadAtlas("Atlases/Pregame1Atlas");

        yield return new WaitForEndOfFrame();

        mInitPercentage = 40;

        Futile.AtlasManager.LoadAtlas("Atlases/Backgrounds2Atlas", FAtlas.eUnloadStrategy.Unload, FilterMode.Bilinear);

        yield return new WaitForEndOfFrame();

        Resources.UnloadUnusedAssets();
        Futile.AtlasManager.LoadAtlas("Atlases/Ingame1Atlas", FAtlas.eUnloadStrategy.NoUnload, FilterMode.Bilinear);

        yield return new WaitForEndOfFrame();

        Resources.UnloadUnusedAssets();
        Resources.UnloadUnusedAssets();

        Futile.AtlasManager.LoadAtlas("Atlases/TerrainMask", FAtlas.eUnloadStrategy.Unload, FilterMode.Bilinear);

        if (CheckStartupYield())
        {
            yield return null;
        }

        mInitPercentage = 50;

        Futile.AtlasManager.LoadFonts();

        if (dynamicFonts)
        {
            FFont.LoadAllDynamicFonts();
        }

        if (CheckStartupYield())
        {
            yield return null;
        }

        Futile.SpriteAnimManager.LoadAnimFile("Atlases/SpriteAnims");

        Futile.AddStage(new FStage("UI"), true);
        Futile.AddStage(new FStage("Debug"), true);

        if (CheckStartupYield())
        {
            yield return null;
        }

        // Add impacts effects to the prefab
        FImpactEffectManager.AddImpactEffects("Data/ImpactEffects");

        FUIEffectManager.AddUIEffects("Data/UIEffects");

        mInitPercentage = 60;

        FDeathParamsManager.AddDeathParams("DeathParams");

        FUnitActionParamsManager.AddUnitActionParams("Data/UnitActionParams");

        FApp.AddDataFileManager(typeof(FDeathParamsManager));

        ValvaVia.FMeta.LoadData();

        FSim.LoadData();

        yield return FGameUtil.StartCoroutine(FApp.WorldManager.LoadWorlds(5));

        GlobalTriggers = new FTriggerManager();
        GlobalTriggers.LoadXml("Data/GlobalTriggers", FUtil.LoadXmlAsset, true);

        FAchievementManager.Init();

        PrefabPool = FLazyPrefabPool.CreateFromXmlFile("Data/PrefabPool");

        if (CheckStartupYield())
        {
            yield return null;
        }

        if (CheckStartupYield())
        {
            yield return null;
        }

        if (FConfigCore.AssetBundleUnloading && FConfigCore.AbAtlasStartOnly)
        {
            FAssetBundleManager.UnloadAssetBundles("atlases");
            FAssetBundleManager.UnloadAssetBundles("atlasescompressed");
        }

		mInitPercentage = 70;

        if (CheckStartupYield())
        {
            yield return null;
        }

        FAnim2DDefManager.Init(false);

		if (CheckStartupYield())
		{
			yield return null;
		}

		FProjectileManager.AddProjectiles("Projectiles.xml");
        FSpellManager.AddNamedSpells("Spells.xml");
        FBuffManager.LoadXml("Data/Buffs");

        FVisSequenceDefManager.AddSequenceDefs("Data/SequenceDefs");

        FVisSequenceDefManager.LoadSequenceDefs();

        if (CheckStartupYield())
        {
            yield return null;
        }

        if (CheckStartupYield())
        {
            yield return null;
        }

        mInitPercentage = 80;

        UnityObjectTracker = new FUnityObjectTracker();
		ResourceManager = FResourceManager.CreateFromXmlFile("Data/Resources");

		if (CheckStartupYield())
        {
            yield return null;
        }

		NameGenerator = FNameGenerator.CreateFromXmlFile("Data/RandomNames");

		if (CheckStartupYield())
        {
            yield return null;
        }

		Keymapper = FKeymapper.CreateFromXmlFile("Data/Keymapper");

		if (CheckStartupYield())
        {
            yield return null;
        }

		SoundManager = new FSoundManager();
		SoundManager.AddSoundSets("Data/SoundSets");

		if (CheckStartupYield())
        {
            yield return null;
        }

		if (CheckStartupYield())
        {
            yield return null;
        }

        VisLootTableManager = new FVisLootTableManager();
        VisLootTableManager.AddLootTables("Data/Loot");

        GibLootTableManager = new FGibLootTableManager();
        GibLootTableManager.AddLootTables("Data/GibLoot");

        if (CheckStartupYield())
        {
            yield return null;
        }

        if (CheckStartupYield())
        {
            yield return null;
        }

        ConversationManager = FConversationManager.CreateFromFile("Data/Conversation");
		ConversationManager.LoadFromDirectory("Data/Triggers");
		ConversationManager.LoadConversationsFromFile("Data/Conversations");
		ConversationManager.LoadSaveData();
		ConversationManager.LoadSpeakers("Data/ConversationSpeakers");

		mInitPercentage = 90;

		CinematicManager = FCinematicManager.CreateFromFolder("Data/Cinematic");
		CinematicManager.LoadCinematicScenesPlayed();

		PlayerData.Load();

        if (PlayerData != null) {
            if (!string.IsNullOrEmpty(PlayerData.LastKnownServer) && PlayerData.LastConnectedServers.Count > 0 && PlayerData.LastConnectedServers[0] != PlayerData.LastKnownServer)
            {
                PlayerData.AddKnownServer(PlayerData.LastKnownServer);
            }

            PlayerData.Save();
		}

        UpdateDefaultQuality(false);
        QualitySettings.GetQualityLevel();

        if (FApp.HUD == null)
        {
            GameObject hudGo = GameObject.Find("HUD");
            if (hudGo == null)
            {
                hudGo = FApp.PrefabPool.GetObject("HUD");
            }
            if (hudGo != null)
            {
                hudGo.name = "HUD";
                UnityEngine.Object.DontDestroyOnLoad(hudGo);
                FApp.HUD = hudGo.GetComponent<FHUD>();

                yield return null;
            }
        }

        FInputManager.Instance.RegisterInputHandler(Futile.Instance);

        if (CheckStartupYield())
        {
            yield return null;
        }

        if (CheckStartupYield())
        {
            yield return null;
        }

        FDebrisTracker.Init(50);

        if (CheckStartupYield())
        {
            yield return null;
        }

        Futile.OnSmallScreen = OnMobileSmallScreen();

        SyncCursorLimits();

        FFateSaveGameManager.PurgeFiles();

        FUserManager.Init();

		FApp.mInitComplete = true;
	}

	private static Assembly TypeResolver(object sender, ResolveEventArgs args)
	{
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			if (assembly.GetType(args.Name) != null)
			{
				return assembly;
			}
		}
		return null;
	}

    public static void PeriodicAssetBundleUnload()
    {
        if (FConfigCore.AbUnits)
        {
            FAssetBundleManager.UnloadAssetBundles("prefabs/units");
        }
        if (FConfigCore.AbFX)
        {
            FAssetBundleManager.UnloadAssetBundles("prefabs/fx");
        }
        if (FConfigCore.AbSound)
        {
            FAssetBundleManager.UnloadAssetBundles("sounds/");
        }
    }

	private static void LogInstallation()
	{
		FPlayerData playerData = PlayerData;
		if (playerData == null)
		{
			return;
		}

		if (playerData.HasLoggedInstall)
		{
			return;
		}

		playerData.HasLoggedInstall = true;
		playerData.Save();
	}

	public static void ParseConfigs()
    {
        TextAsset configData = FAssetBundleManager.Get<TextAsset>("GameConfig");

        if (configData != null)
        {
            FConfigSystem.ProcessString(configData.text);
        }

        if (!Application.isEditor)
        {
            string path = Path.Combine(Application.streamingAssetsPath, "ServerConfig.txt");
            string data = null;
            if (Application.platform == RuntimePlatform.Android)
            {
                WWW reader = new WWW(path);
                while (!reader.isDone) { }
                if (reader.error == null)
                {
                    data = reader.text;
                }
            }
            else
            {
                if (File.Exists(path))
                {
                    data = File.ReadAllText(path);
                }
            }
            if (data != null)
            {
                FConfigSystem.ProcessString(data);
            }
        }

        ParseLocalUserConfig();

        foreach (var par in CommandLineParameters)
        {
            FConfigSystem.SetFromString(par.Key, par.Value, false, true, true);
        }
    }

    public static void ParseLocalUserConfig()
    {
        if (File.Exists(UserConfigFilename))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(UserConfigFilename))
                    {
                        string text = reader.ReadToEnd();

                        FConfigSystem.ProcessString(text);
                    }
                }
                catch (IOException)
                {
                }
            }
    }

    public static void ExecuteStartupCommands()
    {
        TextAsset startupCommands = FAssetBundleManager.Get<TextAsset>("GameCommands");

        if (startupCommands != null)
        {
            FConsoleCore.Execute(startupCommands.text, false);
        }

        if (UserCommandsFilename != null && File.Exists(UserCommandsFilename))
        {
            FConsoleCore.Execute(new StreamReader(UserCommandsFilename).ReadToEnd(), false);
        }
    }

    public static void BootstrapComplete()
    {
        ExecuteStartupCommands();
    }
    
    public static void ConfigSaved()
    {
        if (!mInitComplete)
        {
            return;
        }

        ParseConfigs();
    }

    public static IEnumerator CreateWorld(string mapName)
	{
        HUD.RemovePage(HUD.PageMainMenu);

        yield return FGameUtil.StartCoroutine(FWorld.Init(mapName, null));
    }

    public static IEnumerator CreateWorld(FGameStartData gameStartData)
    {
        FStage stage = new FStage("World");
        stage.SetShouldSortByZ(true);
        Futile.AddStage(stage, false);

        yield break;
    }

    public static void DestroyWorld(bool loadDefaultLevel)
    {
    }

    public static void DestroyVisWorld(bool loadDefaultLevel = true)
    {
        if (World == null)
        {
            return;
        }

        Time.timeScale = 1;
        Futile.EnableCameraClearing(true);
        World.Destroy();
        World = null;

        if (FPerformanceManager.LowMemoryMode)
        {
            SoundManager.UnloadSoundData();
        }

        if (loadDefaultLevel)
        {
            FAssetBundleManager.LoadScene("Default", UnityEngine.SceneManagement.LoadSceneMode.Single);
        }
        else
        {
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }

    public static void WillResignActive()
    {
        TimeUserMultitaskedOut = DateTime.UtcNow;
        if (PlayerData != null)
        {
            PlayerData.RealSave(null, true);
        }
    }

    public static void DidBecomeActive()
    {
        if (!mInitComplete && !mPreInitCommandComplete)
        {
            FCoreUtil.Log("FApp.DidBecomeActive - Init is not complete, so returning");
            return;
        }

        TimeUserMultitaskedOut = DateTime.MaxValue;
        mFirstDidBecomeActiveCall = false;

        SyncCursorLimits();
    }

    public static void TrackScreenView(string screenName)
    {
    }

    public static bool IsInternetReachable()
    {
        return true;
    }

    public static void TrackEvent(string eventName)
    {
    }

    public static void AddNodeConstructorInfo()
    {
    }

    public static bool LoadLooseImageXml(XmlElement root)
    {
        bool result = true;
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                XmlElement element = node as XmlElement;
                if (node.Name == "Image")
                {
                    string imageName = element.GetAttrib("Name", "");
                    if (FCoreUtil.Valid(imageName))
                    {
                        Futile.AtlasManager.LoadImage(imageName, FilterMode.Bilinear);
                    }
                }
            }
        }
        return result;
    }

    public static void SendAssertExceptionReport(string message, string callstack, bool isException)
    {
        string name, comments;
        if (!GetAssertExceptionComments(isException, out name, out comments))
        {
            return;
        }

        string subject = string.Format("Fate {0} Report -- Map: {1} version: {2} / {3} ({4})",
            isException ? "Crash" : "Assert", "<none>", FVersionInfo.GetVersionString(), FVersionInfo.Branch, DateTime.Now.ToString());

        List<string> files = new List<string>();
        AddDefaultBugReportFiles(files);

        string prefix = isException ? "/CrashReport-" : "/AssertReport-";
        string zipPath = FUtil.PersistentDataPath + prefix + DateTime.Now.ToString("yyyy-dd-M.HH-mm-sss.fff") + ".zip";

        using (ZipStorer zip = ZipStorer.Create(zipPath, ""))
        {
            foreach (string file in files)
            {
                if (File.Exists(file))
                {
                    string fileName = Path.GetFileName(file);
                    FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    zip.AddStream(ZipStorer.Compression.Store, fileName, fileStream, DateTime.Now, "");
                }
            }
        }

        bool sendEmail = true;
        bool openForum = false;
        if (FConfig.BugButtonOpensForum)
        {
            sendEmail = !FConfig.BugButtonOpensForum;
            openForum = FConfig.BugButtonOpensForum;
        }

        if (sendEmail)
        {
            string body = "From: " + name + " (" + (PlayerData != null ? PlayerData.EmailAddress : "<unknown>") + ")";
            body = body + "\n\nComments:\n\n" + comments + "\n\n";
            body += "-------------------------------------------------------\n\n";
            body = body + "Platform: " + Application.platform + "\n";
            body = body + "Bug Report GUID: " + FCoreUtil.GenerateRandomGuid() + "\n";
            body = body + message + "\n\n";
            body += callstack;
            body += "\n-------------------------------------------------------\n\n";

            string[] attachments = File.Exists(zipPath) ? new string[] { zipPath } : files.ToArray();

            if (FEmail.CanShowComposer())
            {
                FEmail.ShowComposerWithImageAndFiles(FConfig.BugReportEmail, FConfig.BugReportBCC, subject, body, null, 0.9f, attachments, null, null, !isException);
            }
            else
            {
                FEmail.APISendWithImageAndFiles(FConfig.BugReportEmail, FConfig.BugReportBCC, subject, body, null, 0.9f, attachments, null, null, !isException);
            }
        }

        if (openForum)
        {
            Application.OpenURL("http://example.com/");
        }
    }

    public static bool GetAssertExceptionComments(bool isException, out string name, out string comments)
    {
        string title;
        if (isException)
        {
            title = "Crash -- Additional Info";
        }
        else
        {
            title = "Assert -- Additional Info";
        }
        return GetComments(title, false, out name, out comments);
    }

    public static bool GetComments(string title, bool canCancel, out string name, out string comments)
    {
        string defaultName = "";
        if (PlayerData != null)
        {
            defaultName = PlayerData.BugReportName;
        }

        if (!FAssert.ShowCommentsDialog(title, defaultName, canCancel, out name, out comments))
        {
            return false;
        }

        if (PlayerData != null)
        {
            PlayerData.BugReportName = name;
            PlayerData.Save();
        }
        return true;
    }

    public static void AddDefaultBugReportFiles(List<string> filenameList)
    {
        FLog.AddFilenameList(filenameList);

        if (UserConfigFilename != null)
        {
            filenameList.Add(UserConfigFilename);
        }

        string timestamp = DateTime.Now.ToString("yyyy-M-dd.HH-mm-ss.fff");

        if (PlayerData != null)
        {
            string exportPath = Path.Combine(FUtil.PersistentDataPath, "PlayerData_export" + timestamp + ".xml");
            PlayerData.RealSave(exportPath, false);
            filenameList.Add(exportPath);
        }

        string lastSaveCopy = null;
        if (FFateSaveGameManager.CurrentGameExists(false))
        {
            string copyPath = Path.Combine(FUtil.PersistentDataPath, "LastSave_copy-" + timestamp + ".save");
            File.Copy(new FSaveFile(FFateSaveGameManager.GetCurrentFullPath(false), true, true, true, true, false, null, null).GetActualFilename(), copyPath);
            lastSaveCopy = copyPath;
        }

        string lastNewGamePlusSaveCopy = null;
        if (FFateSaveGameManager.CurrentGameExists(true))
        {
            string copyPath = Path.Combine(FUtil.PersistentDataPath, "LastSave_copy-" + timestamp + FFateSaveGameManager.GetNGPlusSuffix(true) + ".save");
            File.Copy(new FSaveFile(FFateSaveGameManager.GetCurrentFullPath(true), true, true, true, true, false, null, null).GetActualFilename(), copyPath);
            lastNewGamePlusSaveCopy = copyPath;
        }

        if (World != null)
        {
            bool isNewGamePlus = PlayerMeta?.IsNewGamePlus ?? false;
            string debugSavePath = Path.Combine(FUtil.PersistentDataPath, "DebugSave-" + timestamp + FFateSaveGameManager.GetNGPlusSuffix(isNewGamePlus) + ".save");

            FFateSaveGame saveGame;
            if (FFateSaveGameManager.CurrentGameExists(true) || FFateSaveGameManager.CurrentGameExists(false))
            {
                saveGame = FFateSaveGameManager.CurrentGame.DeepCopy();
            }
            else
            {
                saveGame = new FFateSaveGame();
            }

            FSaveFile saveFile = new FSaveFile(debugSavePath, true, true, false, true, false, null, null);
            FFateSaveGameManager.SaveGame(saveGame, saveFile, false);
            while (saveFile.SaveInProgess) { }

            filenameList.Add(saveFile.GetActualFilename());

            if (isNewGamePlus && lastNewGamePlusSaveCopy != null)
            {
                filenameList.Add(lastNewGamePlusSaveCopy);
            }
            else if (!isNewGamePlus && lastSaveCopy != null)
            {
                filenameList.Add(lastSaveCopy);
            }
        }
        else
        {
            if (lastSaveCopy != null)
            {
                filenameList.Add(lastSaveCopy);
            }
            if (lastNewGamePlusSaveCopy != null)
            {
                filenameList.Add(lastNewGamePlusSaveCopy);
            }
        }
    }

	public static void CheckForCrashReport()
	{
	}

    public static void UpdateDefaultQuality(bool forceDefaults = false)
    {
        if (PlayerData == null)
        {
            return;
        }

        if (!forceDefaults && PlayerData.ShadowQuality != FPlayerData.InvalidShadowQuality)
        {
            return;
        }

        int shadowQuality;
        bool enableAA, enableHDTextures;
        FPerformanceManager.GetDefaultQualityLevels(out shadowQuality, out enableAA, out enableHDTextures);
        PlayerData.SetEnableAA(enableAA, false);
        PlayerData.SetEnableHDTextures(enableHDTextures, false);
        PlayerData.SetShadowQuality(shadowQuality, false);

        UpdateQualitySettings();
    }

    public static void UpdateQualitySettings()
    {
        int shadowQuality = PlayerData.ShadowQuality;
        if (shadowQuality < 0)
        {
            shadowQuality = 0;
        }
        if (shadowQuality > QualitySettings.names.Length - 1)
        {
            shadowQuality = QualitySettings.names.Length - 1;
        }

        int mipQuality = Mathf.Max(FPerformanceManager.GetMaxMipQuality(), PlayerData.EnableHDTextures ? 0 : 1);
        int qualityLevel = FPerformanceManager.GetUnityRawQualityLevel(shadowQuality, mipQuality);

        if (shadowQuality == 0)
        {
            Shader.globalMaximumLOD = 300;
        }
        else
        {
            Shader.globalMaximumLOD = 1000;
        }

        if (FConfigCore.LowResSupport)
        {
            if (shadowQuality == 0)
            {
                FPerformanceManager.TryReduceResolutionForPerformance();
            }
            else
            {
                FPerformanceManager.RestoreResolution();
            }
        }

        QualitySettings.SetQualityLevel(qualityLevel);

        int antiAliasing = 0;
        if (IsMSAAAllowed() && PlayerData.EnableAA)
        {
            antiAliasing = 8;
        }
        QualitySettings.antiAliasing = antiAliasing;

        UpdateForPostProcessAA(Camera.main);

        Application.targetFrameRate = 60;
        QualitySettings.vSyncCount = 1;
    }

    public static void UpdateForPostProcessAA(Camera camera)
    {
        if (camera == null)
        {
            return;
        }

        PostProcessLayer layer = camera.GetComponent<PostProcessLayer>();
        if (layer == null)
        {
            return;
        }

        if (PlayerData.EnableAA)
        {
            layer.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
            return;
        }
        layer.antialiasingMode = PostProcessLayer.Antialiasing.None;
    }

    public static bool IsMSAAAllowed()
    {
        return false;
    }

    public static bool IsAntialiasingAllowed()
    {
        if (IsMSAAAllowed())
        {
            return true;
        }
        return false;
    }

    public static void UpdateVideoMode()
    {
        if (!PlayerData.DoesDesiredVideoModeDiffer())
        {
            return;
        }

        int oldWidth = Screen.width;
        int oldHeight = Screen.height;
        int oldRefreshRate = Screen.currentResolution.refreshRate;
        bool oldFullScreen = Screen.fullScreen;

        Screen.SetResolution(PlayerData.ResolutionWidth, PlayerData.ResolutionHeight, PlayerData.FullScreen, PlayerData.RefreshRate);

        FGameUtil.DoExecuteNextFrame(() =>
        {
            SyncCursorLimits();
        });

        FPageOkDialog dialog = new FPageOkDialog("OkDialog");
        UnityEngine.Coroutine updateCoroutine = FGameUtil.StartCoroutine(UpdateResolutionDialog(dialog));

        dialog.SetupBackground();
        dialog.SetupText(FLoc.GetString("Resolution.Title", false), FLoc.Format("Resolution.BodyText", cResolutionCountdownTime));
        dialog.SetupDoubleButton(FLoc.GetString("Resolution.Keep", false), () =>
        {
            FGameUtil.StopCoroutine(updateCoroutine);
        }, FLoc.GetString("Resolution.Revert", false), () =>
        {
            FGameUtil.StopCoroutine(updateCoroutine);
            Screen.SetResolution(oldWidth, oldHeight, oldFullScreen, oldRefreshRate);
            PlayerData.SetResolution(oldWidth, oldHeight, oldRefreshRate, oldFullScreen, false);
            PlayerData.Save();
        }, null, null);
        dialog.SetupDefaultKeyActions();
        dialog.Finish();
        dialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
        dialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button1;

        HUD.PushPage(dialog, true, false);
    }

    protected static IEnumerator UpdateResolutionDialog(FPageOkDialog dialog)
    {
        for (int countdown = cResolutionCountdownTime; countdown >= 0; countdown--)
        {
            dialog.SetBodyText(FLoc.Format("Resolution.BodyText", countdown));
            yield return new WaitForSeconds(1f);
        }
        dialog.DoButton1Action();
    }

    public static void DoResetOptions(bool options, bool progress, bool ngp)
    {
        string emailAddress = PlayerData.EmailAddress;

        SoundManager.PlaySoundSet("UIButton");

        if (options)
        {
            PlayerData.ClearOptions(false);
        }

        if (progress)
        {
            PlayerData.ClearProgress(false);
            HUD.PageMainMenu.CheckPlayButtonState();
            FFateSaveGameManager.ResetCurrentGame(ngp);
        }

        if (!string.IsNullOrEmpty(emailAddress))
        {
            PlayerData.EmailAddress = emailAddress;
        }

        PlayerData.Save();

        if (HUD.PageOptions != null)
        {
            HUD.PageOptions.SyncSettings();
        }
        if (HUD.PagePregameOptions != null)
        {
            HUD.PagePregameOptions.SyncSettings();
        }
        if (HUD.PageMainMenu != null)
        {
            HUD.PageMainMenu.LayoutPage();
        }
    }

    public static void DoRestartChapter(int chapter)
    {
        if (PlayerData?.LastChapterStarted > 0)
        {
            SoundManager.PlaySoundSet("UIButton");
            FFateSaveGameManager.SetCurrentFilename(FFateSaveGameManager.DefaultFilename);
            FFateSaveGameManager.LoadChapter(chapter, false);
            FFateSaveGameManager.StartCurrentGame(true, false, false);
            return;
        }

        SoundManager.PlaySoundSet("UIFail");
    }

    public static void SyncCursorLimits()
    {
        if (PlayerData != null && PlayerData.ConstrainCursor)
        {
            FUtil.RECT clientRect = default(FUtil.RECT);
            FUtil.BXP_GetClientRect(ref clientRect.Left, ref clientRect.Right, ref clientRect.Bottom, ref clientRect.Top);
            FUtil.ClipCursor(ref clientRect);
            return;
        }

        FUtil.ClipCursor(ref OriginalCursorLimits);
    }

    public static void FreeResources()
    {
        FAssetPreloader.ClearMultiRefs();
        Futile.QueueGCCollect(true, 10f);
        Resources.UnloadUnusedAssets();
        FFont.ClearDFLabelTracking();
    }

    private static float mQuitGameDebounce = 0.0f;
    public static IEnumerator QuitGameCoroutine(Action afterDestroyAction)
    {
        FAssetPreloader.ClearMultiRefs();

        // Clean up old render layers that can be left (huge leak when it occurs).
        Futile.Instance.DestroyOldRenderLayers();

        yield return null;

        DestroyVisWorld(true);

        if (CurrentMinigame != null)
        {
            yield return UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(CurrentMinigame.MinigameName);
            CurrentMinigame = null;
        }

        yield return null;

        if (afterDestroyAction != null)
        {
            afterDestroyAction();
        }

        // Unity only frees asset bundle resources at specific points in the frame.
        // ALWAYS wait after unloading any of the resources in the frame that they were removed.
        if (FConfigCore.AssetBundleUnloading && FPerformanceManager.LowMemoryMode)
        {
            PeriodicAssetBundleUnload();
            yield return new WaitForEndOfFrame();
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            yield return new WaitForEndOfFrame();
            System.GC.Collect();
        }

        // Clean up the render layer again as it will have been recreated on page loads - reduces the number of frames it will exist.
        Futile.Instance.DestroyOldRenderLayers();
        System.GC.Collect();

        FFont.ClearDFLabelTracking();
    }

    public static void QuitGame()
    {
        if (World == null && CurrentMinigame == null)
        {
            return;
        }

        if (mQuitGameDebounce > Time.time)
        {
            return;
        }

        mQuitGameDebounce = Time.time + 3.0f;

        mIsQuittingGame = true;

        HUD.ShowLoadScreen("", "", true, () =>
        {
            FGameUtil.StartCoroutine(QuitGameCoroutine(() =>
            {
                HUD.RemoveAllUIPages();

                HUD.PushPage(HUD.PageMainMenu, true, true);

                HUD.ClearCharacterRecallsForAllPlayers();

                mIsQuittingGame = false;

                if (QuitGameCompleteEvent != null)
                {
                    QuitGameCompleteEvent();
                }
			}));
		});
    }

    // Yield at most every half second of real time during startup.
    protected static bool CheckStartupYield()
    {
        float now = Time.realtimeSinceStartup;
        if (now - mLastStartupYieldTime < 0.5f)
        {
            return false;
        }
        mLastStartupYieldTime = now;
        return true;
    }

    public static void AddWorldAttachment(FGameObjectWrapper attachGOW)
    {
        if (World != null)
        {
            World.AddAttachment(attachGOW);
        }
    }

    public static void RemoveWorldAttachment(FGameObjectWrapper gow, bool dispose)
    {
        if (World != null)
        {
            World.RemoveAttachment(gow, dispose);
        }
    }

    public static void RestartCurrentGame(FPlayerStartParams startParams = null)
    {
        if (!FFateSaveGameManager.HaveCurrentGame)
        {
            return;
        }

        StartLocalGame(null, startParams);
    }

    public static void StartLocalGame(string mapName, FPlayerStartParams startParams = null)
    {
        if (World != null)
        {
            World.Destroy();
        }

        HUD.ShowLoadScreen("", "", false, FWorld.Init(mapName, startParams));
    }

    protected static void UpdateLogHandler(ref string text, bool forUnityConsole)
    {
        if (forUnityConsole)
        {
            return;
        }

        text = "(" + DateTime.UtcNow.ToString("yyyy-dd-MM HH:mm:ss.fffZ") + ") " + text;
    }

    public static bool OnMobile()
    {
        return false;
    }

    protected static bool OverrideIsSmallScreen()
    {
        return false;
    }

    protected static bool CalculateOnMobileSmallScreen()
    {
        return false;
    }

    public static bool OnMobileSmallScreen()
    {
        return Futile.OnSmallScreen = CalculateOnMobileSmallScreen();
    }

    public static bool OnMobileLargeScreen()
    {
        return !(Futile.OnSmallScreen = CalculateOnMobileSmallScreen());
    }

    public static float GetMaxAspectRatio()
    {
		float maxAspectRatio = cSixteenByNine;
		float screenAspect = (float)Screen.width/(float)Screen.height;
		if(FConfigCore.WideScreenSupport && screenAspect > cSixteenByNine) {
			maxAspectRatio = screenAspect;
		}
		return maxAspectRatio;
    }

    public static bool OnVeryWideScreen()
    {
		float screenAspect = (float)Screen.width/(float)Screen.height;
		float tolerance = 0.1f;
		if(FConfigCore.WideScreenSupport && screenAspect > cSixteenByNine + tolerance) {
			return true;
		}
		return false;
	}

    public static bool OnIPhoneX()
    {
#if UNITY_IOS
        return DeviceModel.isIPhoneX();
#else
        return false;
#endif
    }

    public static float cIPhoneXCornerOffset = 80f;
    public static float GetIPhoneXCornerOffset()
    {
        if (OnIPhoneX())
        {
            return cIPhoneXCornerOffset;
        }

        return 0.0f;
    }

    public static bool GetIPhoneXNotchOnLeft()
    {
        if (!OnIPhoneX())
        {
            return false;
        }

        if (Futile.Screen == null)
        {
            return false;
        }

        if (Futile.Screen.CurrentOrientation == ScreenOrientation.LandscapeLeft ||
            Futile.Screen.CurrentOrientation == ScreenOrientation.LandscapeLeft)
        {
            return true;
        }

        ScreenOrientation orientation = Futile.Screen.GetScreenOrientationFromDevice(true);
        if (orientation == ScreenOrientation.Portrait ||
            orientation == ScreenOrientation.PortraitUpsideDown)
        {
            return true;
        }

        return false;
    }

    public static Vector2 cIPhoneXNotchSize = new Vector2(86, 602);

    public static System.IO.Stream GetDataAssetLoadStream(string filename, bool quiet = false)
    {
        System.IO.Stream stream = GetDataAssetStream(filename);
        if (stream == null)
        {
            return null;
        }

        return stream;
    }

    public static System.IO.Stream GetDataAssetLoadStream(string filename, out byte[] hash)
    {
        hash = null;

        System.IO.Stream stream = GetDataAssetStream(filename);
        if (stream == null)
        {
            return null;
        }

        hash = FCoreUtil.SHA1Hash(stream);
        if (stream.CanSeek)
        {
            stream.Position = 0;
        }
        else // Reread if the stream isn't seekable.
        {
            stream.Close();
            stream = GetDataAssetStream(filename);
            if (stream == null)
            {
                return null;
            }
        }

        return stream;
    }

    public static System.IO.Stream GetDataAssetStream(string filename)
    {
        filename = System.IO.Path.ChangeExtension(filename, null);
        TextAsset data = FAssetBundleManager.Get<TextAsset>("Data/" + filename);
        if (data == null)
        {
            return null;
        }

        return new System.IO.MemoryStream(data.bytes);
    }

    public static string LoadDataTextAsset(string filename)
    {
        byte[] hash;
        return LoadDataTextAsset(filename, out hash);
    }

    public static string LoadDataTextAsset(string filename, out byte[] hash)
    {
        using (System.IO.Stream stream = GetDataAssetLoadStream(filename, out hash))
        {
            if (stream == null)
            {
                return null;
            }

            using (System.IO.TextReader reader = new System.IO.StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }

    public static System.Xml.XmlDocument LoadDataXmlAssetDoc(string filename, bool preserveWhitespace = false)
    {
        byte[] hash;
        return LoadDataXmlAssetDoc(filename, out hash, preserveWhitespace);
    }

    public static FXmlDocument LoadDataXmlAssetDoc(string filename, out byte[] hash, bool preserveWhitespace = false)
    {
        using(System.IO.Stream stream = GetDataAssetLoadStream(filename, out hash))
        {
            if (stream == null)
            {
                return null;
            }

            System.IO.TextReader reader = new System.IO.StreamReader(stream);
            System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(reader, new System.Xml.XmlReaderSettings(), filename);

            var doc = new FXmlDocument();
            try
            {
                doc.Load(xmlReader);
            }
            catch (Exception)
            {
                return null;
            }

            return doc;
        }
    }

    public static System.Xml.XmlElement LoadDataXmlAsset(string filename, bool preserveWhitespace = false)
    {
        byte[] hash;
        return LoadDataXmlAsset(filename, out hash, preserveWhitespace);
    }

    public static System.Xml.XmlElement LoadDataXmlAsset(string filename, out byte[] hash, bool preserveWhitespace = false)
    {
        System.Xml.XmlDocument doc = LoadDataXmlAssetDoc(filename, out hash);
        if (doc == null)
        {
            return null;
        }

        System.Xml.XmlElement root = doc.DocumentElement;
        if (root == null)
        {
            return null;
        }

        return root;
    }

    public static bool DoesDataAssetExist(string name)
    {
        System.IO.Stream stream = GetDataAssetStream(name);
        if (stream == null)
        {
            return false;
        }
        stream.Close();
        return true;
    }

    // Register a set of instances of a particular data file class and the logic to do it.
    public static void AddDataFileManager(Type managerType)
	{
		var e = new FDataFileManagerEntry(managerType);

		mDataFileManagers.Add(e);
	}

	public static void AddDataFileManager(object obj)
	{
		var e = new FDataFileManagerEntry(obj);

		mDataFileManagers.Add(e);
	}

	// Save the data to disk — use the registered table.
	public static void SaveDataFiles(FSavegameWriter writer)
	{
		writer.BeginChunk("DataFiles");

		foreach (var entry in mDataFileManagers)
		{
			var set = entry.GetDataFilesFunc();

			set.SaveHeader(writer);
		}

		foreach (var entry in mDataFileManagers)
		{
			var set = entry.GetDataFilesFunc();

			set.SaveContents(writer);
		}

		writer.EndChunk("DataFiles");
	}

	// Load the data from disk, storing it into the registered set.
    //
    // If every header matches, the rest of the chunk is skipped; otherwise
    // each manager is cleared and its contents are reloaded.
    public static void LoadDataFiles(FSavegameReader reader)
	{
		reader.BeginChunk("DataFiles", true);

		bool reloadState = true;
		foreach (var entry in mDataFileManagers)
		{
			var set = entry.GetDataFilesFunc();

			if (!set.LoadHeader(reader))
			{
				reloadState = false;
			}
		}

		if (reloadState)
		{
			reader.SkipRestOfChunk("DataFiles", true);
			return;
		}

		foreach (var entry in mDataFileManagers)
		{
			entry.ClearFunc();

			var set = entry.GetDataFilesFunc();

			set.LoadContents(reader);
		}

		reader.EndChunk("DataFiles", true);
    }

    public static bool IsDataCanonical()
	{
		foreach (var entry in mDataFileManagers)
		{
			var set = entry.GetDataFilesFunc();

			if (!set.IsCanonical())
			{
				return false;
			}
		}

		return true;
    }

    public static void RevertToCanonicalData(bool force = false)
	{
		if (IsDataCanonical() && !force)
		{
			return;
		}

		foreach (var entry in mDataFileManagers)
		{
			var set = entry.GetDataFilesFunc();

			entry.ClearFunc();

			set.RevertToCanonical();
		}

    }

    // Clear all of the currently registered data files objects
    public static void ClearDataFileManagers()
    {
        foreach (var entry in mDataFileManagers)
        {
            entry.ClearFunc();
        }
    }

    public static FPlayerQuestManager GetQuestManager()
    {
        return PlayerMeta == null ? null : PlayerMeta.PlayerQuestManager;
    }

    public static void CompleteMinigame()
    {
        if (CurrentMinigame == null || String.IsNullOrEmpty(CurrentMinigame.MinigameDestination))
        {
            return;
        }

        string[] metaSplit = CurrentMinigame.MinigameDestination.Split('.');

        if (metaSplit.Length > 2)
        {
            return;
        }

        FPlayerStartParams spawnData = null;
        if (metaSplit.Length == 2)
        {
            spawnData = new FPlayerStartParams()
            {
                EntryPoint = metaSplit[1],
                Origin = LevelStartOrigin.Minigame
            };
        }

        StartLocalGame(metaSplit[0], spawnData);
    }

	public static float GetAdjustedDeltaTime()
	{
		if (World == null)
		{
			return Time.deltaTime;
		}

		if (World.Paused)
		{
			return 0;
		}

        return (Time.deltaTime) * World.GameSpeed;
	}

    protected static void PlatformSpecificInit()
    {
        bool restartIfNeeded = true;
        Platform = new FPlatformSteam(cSteamAppId, restartIfNeeded);
        try
        {
            Platform.Init();
            FAchievementManager.PlatformManager = new FPlatformAchievementManagerSteam();
        }
        catch (Exception e)
        {
            Platform = null;
            FLog.FinalError(string.Format("Failed to initialize Steam {0}", e), false, null);
        }
    }

    protected static void OnShowSystemDialog(bool show)
    {
        FGameUtil.ExecuteOnMainThread(() =>
        {
            if (show && World != null)
            {
                World.RequestPauseGame(true);
            }
        });
    }
}
