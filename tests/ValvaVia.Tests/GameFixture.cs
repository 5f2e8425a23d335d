using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Boots the game behind the licence check. It sets up what FApp.Init sets up after
/// PlatformSpecificInit, by calling the game's own init steps in FApp.Init's order (reflection where
/// a step is not public), and sets FAchievementManager.PlatformManager as PlatformSpecificInit does
/// on the line after Platform.Init(). FApp.Platform is left unset: in forced mode FPlatformSteam.Init
/// quits and the game ends there. The boot scene's FBootstrap, made as the start makes it, shows its
/// loading screen meanwhile, and brings up the main menu once the HUD is up.
/// </summary>
public class GameFixture : IDisposable
{
	public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "valvavia-tests-" + Guid.NewGuid().ToString("N"));

	static readonly Type sApp = typeof(FApp);

	/// <summary>The loading screen's percentage and tip texts in each frame of the boot.</summary>
	public static readonly List<string[]> LoadingScreenFrames = new List<string[]>();

	/// <summary>
	/// The tests' own Resources folder (the level scene they play) is one more Resources folder of
	/// the engine stand-in, set before the game reads any resource.
	/// </summary>
	[ModuleInitializer]
	internal static void AddTestResources()
	{
		string mine = Path.Combine(SourceFolder(), "Resources");
		string others = Environment.GetEnvironmentVariable("VALVAVIA_RESOURCES");
		Environment.SetEnvironmentVariable("VALVAVIA_RESOURCES", string.IsNullOrEmpty(others) ? mine : others + ":" + mine);
	}

	static string SourceFolder([CallerFilePath] string path = "")
	{
		return Path.GetDirectoryName(path);
	}

	public GameFixture()
	{
		Directory.CreateDirectory(DataPath);
		Environment.SetEnvironmentVariable("VALVAVIA_PERSISTENT_DATA_PATH", DataPath);
		EngineLoop.Reset();

		// The boot scene's named objects, as the start makes them.
		Program.CreateSceneObjects();

		// FBootstrap's own call of FApp.Init (from its Start, a frame on) returns at once, as the app
		// is under way already.
		FBootstrap bootstrap = Program.CreateBootstrap();
		Runner runner = new GameObject("TestBoot").AddComponent<Runner>();
		runner.StartCoroutine(InitBehindLicenceCheck());
		Assert.True(EngineLoop.RunUntil(() =>
		{
			LoadingScreenFrames.Add(new[] { bootstrap.PercentInitializedText.text, bootstrap.GameTipText.text });
			return FApp.InitComplete;
		}, 2000), "FApp init did not complete");
		Assert.True(EngineLoop.RunUntil(() => bootstrap == null, 600), "the bootstrap did not bring up the main menu");
		EngineLoop.Step(30);
	}

	public void Dispose()
	{
		// Save files are written on their own threads: let the last ones finish.
		System.Threading.Thread.Sleep(1000);
		try { Directory.Delete(DataPath, true); } catch (IOException) { }
	}

	public class Runner : MonoBehaviour
	{
	}

	static object Call(string name, params object[] args)
	{
		MethodInfo m = sApp.GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		return m.Invoke(null, args);
	}

	static void Set(string name, object value)
	{
		sApp.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
	}

	static void SetProperty(string name, object value)
	{
		sApp.GetProperty(name, BindingFlags.Static | BindingFlags.Public).SetValue(null, value);
	}

	// FApp.Init from the line after PlatformSpecificInit(); the lines before it run first.
	static IEnumerator InitBehindLicenceCheck()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		FConfigSystem.AddClass(typeof(FConfig));
		FApp.CommandLineParameters = FCommandLineParser.Parse(new string[0], false);
		FApp.ParseConfigs();
		FAchievementManager.PlatformManager = new FPlatformAchievementManagerSteam();

		FUserManager.PreInit();
		Task hTask = FUserManager.ObtainInitialUserAsync();
		FApp.UnityEventSystemObject = FUtil.ClonePrefab("EventSystem", new Vector3());
		FLog.AddUpdateLogHandler((FLog.UpdateLog)Delegate.CreateDelegate(typeof(FLog.UpdateLog), sApp.GetMethod("UpdateLogHandler", BindingFlags.Static | BindingFlags.NonPublic)), false);
		FUnityServices.Init();
		FPluginRelay.Init();
		FDownloadRequestManager.Init();
		FCursor.Init("Data/Cursors");
		FAssertHandler.Init();
		FAssert.SendReportEvent -= FApp.SendAssertExceptionReport;
		FAssert.SendReportEvent += FApp.SendAssertExceptionReport;
		FDelayedDestroyQueue.Init();
		FSim.Init();
		FVersionInfo.Init();
		FApp.AddNodeConstructorInfo();
		FBucketer.Init("Data/Buckets");
		Set("mInstance", Activator.CreateInstance(sApp, true));
		FConsole.Init();
		FConsoleCore.Output("Data folder: " + FUtil.PersistentDataPath);
		FUtil.SetupForceAspect(1.1904763f, 2f);
		yield return FAsyncCoroutineExtensions.AsCoroutine(hTask);

		FUserOptions.Init();
		FApp.PlayerData = new FPlayerData();
		FApp.PlayerData.PreLoad();
		FApp.PlayerMeta = new FPlayerMeta();
		Set("mInitPercentage", 10f);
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
		FUtil.GetClipCursor(ref FApp.OriginalCursorLimits);
		Screen.SetResolution(Screen.width, Screen.height, Screen.fullScreen);
		FPerformanceManager.InitialResolutionHeight = Screen.height;
		FPerformanceManager.InitialResolutionWidth = Screen.width;

		FLoc.AddStringTable("StringTable");
		foreach (TextAsset tableAsset in Resources.LoadAll<TextAsset>("Languages/en"))
		{
			if (tableAsset.name != "LocImageNames" && tableAsset.name != "StringTable")
			{
				FLoc.AddStringTable(tableAsset.name);
			}
		}
		FLoc.SetLocaleAndLanguage(FConfig.ForceLocale, FLoc.SystemLanguage);
		FLoc.SpecialXMLNodeFunc += FTextMarkupContext.ParseSpecialXMLTag;
		FApp.WorldManager = FWorldManager.CreateFromFile("Data/Worlds");
		FTipManager.Init();
		ValvaVia.FMeta.PreLoadData();
		Call("LogInstallation");
		Set("mInitPercentage", 20f);
		yield return FGameUtil.StartCoroutine(FAssetBundleManager.Init("Data/AssetBundles", null));
		Set("mInitPercentage", 30f);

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
		SetProperty("UnityPurchaser", go3.AddComponent<FUnityPurchaser>());
		FInputManager.AddOnInputModeChanged(FCursor.OnInputModeChanged);
		FInputManager.AddOnJoinStateChanged(FApp.OnJoinStateChanged);
		FutileParams fp = new FutileParams(true, true, false, false, ScreenOrientation.LandscapeRight);
		fp.AddResolutionLevel(1080.0f, 1f, 1f, "HD");
		fp.Origin = new Vector2(0.5f, 0.5f);
		Futile.Instance.Init(fp);
		FUtil.ClonePrefab("Prefabs/System/3DUILight", new Vector3());
		yield return null;

		FAtlasManager.AtlasUnloadingEnabled = false;
		FPerformanceManager.DetectMemorySituation();
		FAtlasManager.CompressedAtlasesEnabled = true;
		FFont.SpriteFontsDisabled = FConfigCore.DynamicFonts && !FConfigCore.HybridDynamicFonts;
		Futile.IsInAGame = false;
		yield return new WaitForEndOfFrame();
		Futile.AtlasManager.LoadAtlas("Atlases/UIAtlas");
		Futile.AtlasManager.LoadAtlas("Atlases/Pregame1Atlas");
		Set("mInitPercentage", 40f);
		Futile.AtlasManager.LoadAtlas("Atlases/Backgrounds2Atlas", FAtlas.eUnloadStrategy.Unload, FilterMode.Bilinear);
		Futile.AtlasManager.LoadAtlas("Atlases/Ingame1Atlas", FAtlas.eUnloadStrategy.NoUnload, FilterMode.Bilinear);
		Futile.AtlasManager.LoadAtlas("Atlases/TerrainMask", FAtlas.eUnloadStrategy.Unload, FilterMode.Bilinear);
		Set("mInitPercentage", 50f);
		Futile.AtlasManager.LoadFonts();
		if (FConfigCore.DynamicFonts)
		{
			FFont.LoadAllDynamicFonts();
		}
		Futile.SpriteAnimManager.LoadAnimFile("Atlases/SpriteAnims");
		Futile.AddStage(new FStage("UI"), true);
		Futile.AddStage(new FStage("Debug"), true);

		FImpactEffectManager.AddImpactEffects("Data/ImpactEffects");
		FUIEffectManager.AddUIEffects("Data/UIEffects");
		Set("mInitPercentage", 60f);
		FDeathParamsManager.AddDeathParams("DeathParams");
		FUnitActionParamsManager.AddUnitActionParams("Data/UnitActionParams");
		FApp.AddDataFileManager(typeof(FDeathParamsManager));
		ValvaVia.FMeta.LoadData();
		FSim.LoadData();
		yield return FGameUtil.StartCoroutine(FApp.WorldManager.LoadWorlds(5));

		FApp.GlobalTriggers = new FTriggerManager();
		FApp.GlobalTriggers.LoadXml("Data/GlobalTriggers", FUtil.LoadXmlAsset, true);
		FAchievementManager.Init();
		FApp.PrefabPool = FLazyPrefabPool.CreateFromXmlFile("Data/PrefabPool");
		Set("mInitPercentage", 70f);
		FAnim2DDefManager.Init(false);
		FProjectileManager.AddProjectiles("Projectiles.xml");
		FSpellManager.AddNamedSpells("Spells.xml");
		FBuffManager.LoadXml("Data/Buffs");
		FVisSequenceDefManager.AddSequenceDefs("Data/SequenceDefs");
		FVisSequenceDefManager.LoadSequenceDefs();
		Set("mInitPercentage", 80f);
		FApp.UnityObjectTracker = new FUnityObjectTracker();
		FApp.ResourceManager = FResourceManager.CreateFromXmlFile("Data/Resources");
		FApp.NameGenerator = FNameGenerator.CreateFromXmlFile("Data/RandomNames");
		FApp.Keymapper = FKeymapper.CreateFromXmlFile("Data/Keymapper");
		FApp.SoundManager = new FSoundManager();
		FApp.SoundManager.AddSoundSets("Data/SoundSets");
		SetProperty("VisLootTableManager", new FVisLootTableManager());
		FApp.VisLootTableManager.AddLootTables("Data/Loot");
		SetProperty("GibLootTableManager", new FGibLootTableManager());
		FApp.GibLootTableManager.AddLootTables("Data/GibLoot");
		FApp.ConversationManager = FConversationManager.CreateFromFile("Data/Conversation");
		FApp.ConversationManager.LoadFromDirectory("Data/Triggers");
		FApp.ConversationManager.LoadConversationsFromFile("Data/Conversations");
		FApp.ConversationManager.LoadSaveData();
		FApp.ConversationManager.LoadSpeakers("Data/ConversationSpeakers");
		Set("mInitPercentage", 90f);
		FApp.CinematicManager = FCinematicManager.CreateFromFolder("Data/Cinematic");
		FApp.CinematicManager.LoadCinematicScenesPlayed();
		FApp.PlayerData.Load();
		FApp.PlayerData.Save();
		FApp.UpdateDefaultQuality(false);

		GameObject hudGo = FApp.PrefabPool.GetObject("HUD");
		hudGo.name = "HUD";
		UnityEngine.Object.DontDestroyOnLoad(hudGo);
		FApp.HUD = hudGo.GetComponent<FHUD>();
		yield return null;

		FInputManager.Instance.RegisterInputHandler(Futile.Instance);
		FDebrisTracker.Init(50);
		Futile.OnSmallScreen = FApp.OnMobileSmallScreen();
		FApp.SyncCursorLimits();
		FFateSaveGameManager.PurgeFiles();
		FUserManager.Init();
		Set("mInitComplete", true);
	}
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture>
{
}
