/*
 * Holds game-wide settings as statics on top of FConfigCore. Most members are plain fields read
 * elsewhere for server, reporting, save and debug options. A few properties also push a new value
 * to live systems: Music to the sound manager, the console size and alpha to the HUD, and
 * AllConsoleOutput to FConsole. These pushes happen only when the target exists, so values set
 * early are just stored until a later read.
 */
using UnityEngine;
using System;

public class FConfig : FConfigCore
{
#region Static
	// make sure you add any Platform specific overrides to Foundation/Setup/FPlatformConfig.cs
	public static bool PNGScreenshots = false;
	//metaserver addr:port 
	public static string MetaServerString = "";
	public static string MetaServerName = "embedded";
	public static string MetaServerLogs = "";

	public static string PasswordResetURL = "https://www.gamestudio.example";

	public static string AnalyticsServerMode = "Sandbox";

	public static int WebSocketPingIntervalSeconds = 20;
	
	//This is the u-name of the server for detection in-game
	public static string GameServerAddress;
	public static string GameServerClientGuid;
	private static bool mMusic = true;

	public static bool ForceResFromSettings = false;
	public static bool BugButtonOpensForum = true;
	public static bool HackRelayoutStackedPages = false;


	public static int mAntialias = -1;
	public static int mBitDepth = -1;

	public static bool UseSteam = false;

	protected static float mConsoleAlpha = 1;
	protected static float mConsoleHeight = 0.4f;
	protected static bool mAllConsoleOutput = false;

	public static bool FinalCrashDialog = false;

	public static bool TestTileSort = false;
	public static bool DebugCameraClear;

	public static int FacilitatorPort = -1;
	public static string FacilitatorIP = null;

	public static int MasterServerPort = -1;
	public static string MasterServerIP = null;
	public static bool AlwaysUseNAT = true;
	
	public static string BugReportEmail = "playtest@gamestudio.example";    //Who to send EmailBugReports to
	public static string BugReportBCC = "bugtracker@gamestudio.example";           //Who to BCC EmailBugReports to
	public static string SupportEmail = "support@gamestudio.example";           //Who to send support-related emails to

	public static string HackyMetaAddress = "http://meta.example:8080/";

	public static int GameServerPort = 4895;
	public static bool UseOutline = false;

	//When testing is easier with fake email addresses...
	public static bool UseFakeEmailForNewUsers = false;

	public static FSavegameCompressionMode SavegameCompressionMode = FSavegameCompressionMode.Nothing;
	public static float AutoSaveGameMinTime = 120f;
#endregion

#region Setting Data

	/// <summary>
	/// Turning music off fades it out over one unit of time when a sound manager exists; turning it
	/// on only stores the flag and starts nothing here.
	/// </summary>
	public static bool Music
	{
		get
		{
			return mMusic;
		}
		set
		{
			if (FApp.SoundManager != null)
			{
				if (!value)
					FApp.SoundManager.FadeOutMusic(1);
			}
			mMusic = value;

		}
	}

	public static bool DisableMusicIntensityLevels { get; set; }
	public static float AutoObjectDiffInterval { get; set; }

	public static string SoloPlayerHoverColor = "#FFFF33"; //default yellow
	public static string CoopPlayerHoverColor = "#33FF33"; //default green
	public static string BothPlayerHoverColor = "#3333FF"; //default blue
      /// <summary>
      /// Static initializers run in order, so this copies the value SoloPlayerHoverColor has at
      /// that point, "#FFFF33". Changing SoloPlayerHoverColor later does not change it.
      /// </summary>
      public static string DefaultHoverColor = SoloPlayerHoverColor;

      public static bool LogFileOn { get; set; }
	public static bool ColorBlindFPSGraph { get; set; }

	public static string ForceLocale { get; set; }	// e.g. en-US
	public static string ForceLanguage { get; set; }	// e.g. en

	public static bool PixelPerfect { get; set; }

	public static string DemoName { get; set; }

	/// <summary>
	/// The setter stores only changed values, and nothing else reacts to the change here.
	/// </summary>
	public static int Antialias
	{
		get{ return mAntialias; }
		set
		{
			if(mAntialias != value)
			{
				mAntialias = value;
			}
		}
	}

	public static int BitDepth
	{
		get{ return mBitDepth; }
		set
		{
			if(mBitDepth != value)
			{
				mBitDepth = value;
			}
		}
	}

	/// <summary>
	/// Stored even without a HUD; the HUD gets the value only if it exists at the moment of
	/// setting.
	/// </summary>
	public static float ConsoleAlpha
	{
		get
		{
			return mConsoleAlpha;
		}
		set
		{
			mConsoleAlpha = value;
			if (FApp.HUD != null)
			{
				FApp.HUD.SetConsoleAlpha(value);
			}
		}
	}

	public static float ConsoleHeight
	{
		get
		{
			return mConsoleHeight;
		}
		set
		{
			mConsoleHeight = value;
			if (FApp.HUD != null)
			{
				FApp.HUD.SetConsoleHeight(value);
			}
		}
	}

	/// <summary>
	/// Each set makes FConsole drop and, when the flag is true, re-add its FLog output forwarder,
	/// so console output follows the flag at once.
	/// </summary>
	public static bool AllConsoleOutput
	{
		get { return mAllConsoleOutput; }
		set
		{
			mAllConsoleOutput = value;
			FConsole.AllConsoleOutputChanged();
		}
	}

	/// <summary>
	/// Write-only: a null or empty value is ignored, otherwise the same address replaces both the
	/// report recipient and the copy recipient.
	/// </summary>
	public static string OverrideBugEmail
	{
		set
		{
			if(!String.IsNullOrEmpty(value))
			{
				BugReportEmail = value;
				BugReportBCC = value;
			}
		}
	}
#endregion

}
