/*
 * Holds one player's settings, identity and progress in memory and stores them all as a single XML
 * document through an FSaveFile. Startup runs PreLoad first. PreLoad builds the save file from the
 * default name, reads the raw document and pulls out only the install date, player GUID and
 * install-logged flag. Load comes next: it resets everything through Init, applies the parsed
 * document with LoadXml, and pushes volume, resolution and quality settings to the engine. Changes
 * call Save, which only raises NeedSave; RealSave builds the XML and writes it, and it writes
 * nothing until Load has run.
 */
using UnityEngine;
using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;

public class FPlayerData
{
	/// <summary>
	/// Written to the file by name through ToString and read back with FEnum.TryParse, so renaming
	/// a member makes stored choices fall back to the None that Init sets.
	/// </summary>
	public enum MobileUIParadigms
	{
		None,
		SmallScreen,
		LargeScreen
	}

	/// <summary>
	/// Format version read from the file, or CurrentVersion after Init; LoadXml compares it with 6
	/// to decide whether a stored PushScrollAreaSize is used.
	/// </summary>
	protected int mVersion;

	/// <summary>
	/// Replaced every time Filename is set; PreLoad and RealSave both use it, so Filename must be
	/// set first, which PreInit does.
	/// </summary>
	protected FSaveFile mSaveFile;

	protected string mFilename;

	protected bool mNewGamePlusAvailable;

	private MobileUIParadigms _MobileUIParadigm;

	/// <summary>
	/// While true, RealSave returns before building anything and leaves NeedSave and QueuedSave as
	/// they were.
	/// </summary>
	public bool BlockSaves;

	public const string cDefaultFilename = "PlayerData_Online.xml";

	/// <summary>
	/// Written as the Version attribute of every save and used by LoadXml as the fallback when a
	/// file has no such attribute.
	/// </summary>
	public static int CurrentVersion = 24;

	public static float DefaultSelectionRadius = 0.5f;

	public static float DefaultCardSpeed = .5f;

	public static float DefaultMasterVolume = 1f;

	public static float DefaultEffectVolume = .9f;

	public static float DefaultMusicVolume = .5f;

	public static float DefaultPopupTimeout = 0.4f;

	public static float DefaultPopupDistanceLimit = 40f;

	public static float DefaultPushScrollAreaSize = 2f;

	public static bool DefaultPushScroll = true;

	public static bool DefaultPushScrollDuringDragSelect = false;

	public static float DefaultKeyScrollSpeed = .5f;

	public static float DefaultKeyScrollAcceleration = .5f;

	public static float DefaultMouseScrollSpeed = .5f;

	public static float DefaultMouseScrollAcceleration = .5f;

	public static bool DefaultForceDrag = true;

	public static bool DefaultAllowZoom = false;

	public static bool DefaultShowControlUnitHitpointBar = true;

	public static bool DefaultShowTurnTimer = false;

	public static bool DefaultShowRowColumnHighlight = true;

	public static bool DefaultEnableVO = true;

	public static bool DefaultCardDetails = true;

	public static int DefaultShadowQuality = 4;

	/// <summary>
	/// Start value of mShadowQuality before a file is read; it is kept apart from
	/// DefaultShadowQuality, which LoadXml uses when the file has no ShadowQuality element.
	/// </summary>
	public static int InvalidShadowQuality = 1000;

	public static int DefaultResolutionWidth = 1920;

	public static int DefaultResolutionHeight = 1080;

	public static int DefaultRefreshRate = 60;

	/// <summary>
	/// Maximum length of mConsoleCommands kept by AddConsoleCommand, which drops the oldest entry
	/// past it.
	/// </summary>
	public static int cConsoleCommandLimit = 25;

	public static int DefaultNextRatingPrompt = 4;

	/// <summary>
	/// Maximum length of mLastConnectedServers kept by AddKnownServer.
	/// </summary>
	public static int cLastServerLimit = 5;

	public static int cBugReportNameMaxLength = 32;

	//public events
	protected FWeakEvent OnNewGamePlusAvailableChanged = new FWeakEvent();

	//currency
	public enum Currency
	{
		None,
		Money,
		Credits
	}

	/// <summary>
	/// Product or chapter id mapped to a purchased flag. Init and InitGameplayData leave it alone,
	/// so option and progress resets keep purchases. LoadXml replaces the whole dictionary and
	/// ClearUnlockedChapters empties it.
	/// </summary>
	protected Dictionary<string, bool> InAppPurchases = new Dictionary<string, bool>();

	protected int mShadowQuality = InvalidShadowQuality;

	protected int mResolutionWidth = DefaultResolutionWidth;

	protected int mResolutionHeight = DefaultResolutionHeight;

	protected int mRefreshRate = DefaultRefreshRate;

	protected bool mFullScreen = true;

	protected bool mConstrainCursor = true;

	protected bool mEnableAA = true;

	protected bool mEnableHDTextures = true;

	protected bool mEnableBloom = true;

	protected bool mEnableSSAO = true;

	protected bool mEnableGibs = true;

	protected List<string> mConsoleCommands = new List<string>();

	protected List<string> mLastConnectedServers = new List<string>();

	/// <summary>
	/// Keyed by FPlayerSaveData.Name; InitGameplayData empties it and RealSave writes every value
	/// under one PlayerSaveDatas element.
	/// </summary>
	protected Dictionary<string, FPlayerSaveData> mPlayerSaveDatas = new Dictionary<string, FPlayerSaveData>();

	public string Filename 
	{ 
		get { return mFilename; } 
		// Each assignment builds a new FSaveFile for the name, so RealSave's in-progress check
		// afterwards looks only at the new object.
		set { mFilename = value; mSaveFile = new FSaveFile( Filename, true, true, true, true ); } 
	}
	
	public bool NewGamePlusAvailable 
	{ 
		get { return mNewGamePlusAvailable; } 
		// Fires the change event only when the value really flips: setting true twice fires once,
		// and Init firing it means the flag went from true to false.
		set 
		{ 
			bool wasChanged = mNewGamePlusAvailable;
			mNewGamePlusAvailable = value;

			if ( wasChanged != mNewGamePlusAvailable && OnNewGamePlusAvailableChanged != null )
			{
				OnNewGamePlusAvailableChanged.Fire();
			}
		}
	}

	public float MasterVolume{get;set;}

	public float EffectVolume{get;set;}

	public float MusicVolume{get;set;}

	public float SelectionRadius{get;set;}

	public DateTime InstalledDateTime{get;set;}

	public Guid PlayerGuid{get;set;}

	public int TipIndex{get;set;}

	public int LastNewsItemSeen{get;set;}

	public int LastSeenNewsDocumentID{get;set;}

	public int HighestBuildNumberSeen{get;set;}

	public float PushScrollAreaSize{get;set;}

	public bool PushScroll{get;set;}

	public bool PushScrollDuringDragSelect{get;set;}
	
	public float KeyScrollSpeed{get;set;}

	public float KeyScrollAcceleration{get;set;}

	public float MouseScrollSpeed{get;set;}

	public float MouseScrollAcceleration{get;set;}

	public bool SkewedScroll{get;set;}

	public bool ForceDrag{get;set;}

	public bool AllowZoom{get;set;}

	public bool ShowControlUnitHitpointBar{get;set;}

	public bool ShowTurnTimer{get;set;}

	public bool ShowRowColumnHighlight{get;set;}

	public bool EnableVO{get;set;}

	public int NextRatingPrompt{get;set;}

	//local notification stuff
	public DateTime NextLocalNotifCheck{get;set;}
	public uint NotifLaterCount{get;set;}
	public DateTime NextQuestAnnounceFlowTime{get;set;}
	public bool AllowLocalNotif{get;set;}
	public bool HaveSeenWorldMapNotif{get;set;}

	public int ShadowQuality
	{
		get
		{
			return mShadowQuality;
		}
		// Applies the change through FApp.UpdateQualitySettings at once; Init and LoadXml write
		// mShadowQuality directly and bypass this call.
		set
		{
			mShadowQuality = value;
			FApp.UpdateQualitySettings();
		}
	}

	public MobileUIParadigms MobileUIParadigm
	{
		get
		{
			return _MobileUIParadigm;
		}
		// Keeps Futile.OnSmallScreen in step with the choice, true only for SmallScreen.
		set
		{
			Futile.OnSmallScreen = (value == MobileUIParadigms.SmallScreen);
			_MobileUIParadigm = value;
		}
	}

	/// <summary>
	/// The video fields below have getters only; they change through SetResolution, SetFullScreen,
	/// the other Set methods, UpdateResolutionFromCurrent, Init or LoadXml.
	/// </summary>
	public int ResolutionWidth
	{
		get
		{
			return mResolutionWidth;
		}
	}

	public int ResolutionHeight
	{
		get
		{
			return mResolutionHeight;
		}
	}

	public int RefreshRate
	{
		get
		{
			return mRefreshRate;
		}
	}
	
	public bool FullScreen
	{
		get
		{
			return mFullScreen;
		}
	}

	public bool ConstrainCursor
	{
		get
		{
			return mConstrainCursor;
		}
	}
	
	public bool EnableAA
	{
		get
		{
			return mEnableAA;
		}
	}
	
	public bool EnableHDTextures
	{
		get
		{
			return mEnableHDTextures;
		}
	}

	public bool EnableBloom
	{
		get
		{
			return mEnableBloom;
		}
	}
	
	public bool EnableSSAO
	{
		get
		{
			return mEnableSSAO;
		}
	}
	
	public bool EnableGibs
	{
		get
		{
			return mEnableGibs;
		}
		set
		{
			mEnableGibs = value;
		}
	}
	
	public bool ReplayingLastLevel{get;set;}

	public List<string> ConsoleCommands
	{
		get
		{
			return mConsoleCommands;
		}
	}

	public bool HasPreLoaded{get;set;}

	public bool HasLoaded{get;set;}

	/// <summary>
	/// Raised by Save and the helpers that call it; RealSave clears it only after a write to the
	/// main file, not after a backup.
	/// </summary>
	public bool NeedSave{get;set;}

	/// <summary>
	/// Set when RealSave finds the main file still being written; nothing in this class retries, so
	/// RealSave must be called again later.
	/// </summary>
	public bool QueuedSave{get;set;}

	public bool IsBuyer{get;set;}

	public string BugReportName{get;set;}

	public string EmailAddress{get;set;}

	public bool HasLoggedInstall{get;set;}
	public int LastChapterStarted{get;set;}
	public int LastChapterStartedNGP{get;set;}
	public List<string> LastConnectedServers
	{
		get
		{
			return mLastConnectedServers;
		}
	}
	public string LastKnownServer{get;set;}
	/// <summary>
	/// True once at least one FPlayerSaveData record is held.
	/// </summary>
	public bool HaveGameSaveData
	{
		get
		{
			return mPlayerSaveDatas != null && mPlayerSaveDatas.Count > 0;
		}
	}

	/// <summary>
	/// Blanks the identity fields so a loaded file or HandleInstall fills them, and recreates the
	/// save file through the Filename setter with the default name.
	/// </summary>
	public void PreInit()
	{
		InstalledDateTime = DateTime.MinValue;
		PlayerGuid = Guid.Empty;
		Filename = cDefaultFilename;

		HasLoggedInstall = false;
	}

	/// <summary>
	/// Restores options to their defaults. resetGuidAndInstallDate also runs PreInit, which blanks
	/// the GUID, install date and install-logged flag. resetGameplayData clears the save records,
	/// and saveToFile only flags NeedSave. Purchases, IsBuyer and the local-notification fields are
	/// not touched.
	/// </summary>
	public void Init( bool resetGuidAndInstallDate, bool saveToFile, bool resetGameplayData )
	{
		mVersion = CurrentVersion;

		if ( resetGuidAndInstallDate )
		{
			PreInit();
		}

		NewGamePlusAvailable = false;
		MasterVolume = DefaultMasterVolume;
		EffectVolume = DefaultEffectVolume;
		MusicVolume = DefaultMusicVolume;

		BugReportName = "[Enter Name Please]";
		SelectionRadius = DefaultSelectionRadius;
		TipIndex = 0;
		LastSeenNewsDocumentID = -1;
		HighestBuildNumberSeen = -1;
		PushScrollAreaSize = DefaultPushScrollAreaSize;
		PushScroll = DefaultPushScroll;
		PushScrollDuringDragSelect = DefaultPushScrollDuringDragSelect;
		KeyScrollSpeed = DefaultKeyScrollSpeed;
		KeyScrollAcceleration = DefaultKeyScrollAcceleration;
		MouseScrollSpeed = DefaultMouseScrollSpeed;
		MouseScrollAcceleration = DefaultMouseScrollAcceleration;
		SkewedScroll = false;
		// Written to the field so the ShadowQuality setter and its quality update are skipped; the
		// invalid value stays until LoadXml or a setter replaces it.
		mShadowQuality = InvalidShadowQuality;
		// Goes through the setter, so Futile.OnSmallScreen is also reset to false here.
		MobileUIParadigm = MobileUIParadigms.None;
		mResolutionWidth = DefaultResolutionWidth;
		mResolutionHeight = DefaultResolutionHeight;
		mRefreshRate = DefaultRefreshRate;
		mFullScreen = true;
		// Differs from the field initializer, which is true, so after Init the cursor is
		// unconstrained unless the file or SetConstrainCursor says otherwise.
		mConstrainCursor = false;
		mEnableAA = true;
		mEnableHDTextures = true;
		mEnableBloom = true;
		mEnableSSAO = true;
		mEnableGibs = true;
		ForceDrag = DefaultForceDrag;
		AllowZoom = DefaultAllowZoom;
		ShowControlUnitHitpointBar = DefaultShowControlUnitHitpointBar;
		ShowTurnTimer = DefaultShowTurnTimer;
		ShowRowColumnHighlight = DefaultShowRowColumnHighlight;
		EnableVO = DefaultEnableVO;
		NextRatingPrompt = DefaultNextRatingPrompt;
		LastKnownServer = "";
		LastChapterStarted = -1;
		LastChapterStartedNGP = -1;
		mConsoleCommands.Clear();
		mLastConnectedServers.Clear();
		EmailAddress = "";

		if ( resetGameplayData )
		{
			InitGameplayData();
		}
		if ( saveToFile )
		{
			// Only marks NeedSave; nothing is written to disk here.
			Save();
		}
	}

	public void InitGameplayData()
	{
		mPlayerSaveDatas.Clear();
		LastChapterStarted = -1;
		LastChapterStartedNGP = -1;
	}

	/// <summary>
	/// Flags the Player Data as needing a save
	/// </summary>
	public void Save()
	{
		NeedSave = true;
	}

	public void RealSave( string toBackupFilename = null, bool blockUntilDone = false )
	{
		// Refuses to write until Load has filled the object, so defaults never overwrite a file
		// that has not been read yet.
		if ( HasLoaded == false )
		{
			// do not allow save since we never load
			return;
		}

		if ( BlockSaves )
		{
			return;
		}

		// Only the main file is guarded this way; a backup uses its own FSaveFile and does not
		// wait for the main one.
		if ( toBackupFilename == null &&
			mSaveFile.SaveInProgess )
		{
			QueuedSave = true;
			return;
		}

		QueuedSave = false;

		// Element names here must match those read in LoadXml and PreLoadXml; an element whose
		// name differs reads back as its fallback value.
		XmlElement root = FCoreUtil.CreateXmlDoc( "FateSave", "Version", CurrentVersion );
		root.AddChild( "NewGamePlusAvailable", NewGamePlusAvailable );
		root.AddChild( "MasterVolume", MasterVolume );
		root.AddChild( "EffectVolume", EffectVolume );
		root.AddChild( "MusicVolume", MusicVolume );
		root.AddChild( "InstalledDateTime", InstalledDateTime );
		root.AddChild( "PlayerGuid", PlayerGuid.ToString() );
		root.AddChild( "EmailAddress", EmailAddress );
		root.AddChild( "BugReportName", BugReportName );
		root.AddChild( "SelectionRadius", SelectionRadius );
		root.AddChild( "TipIndex", TipIndex );
		root.AddChild( "LastSeenNewsDocumentID", LastSeenNewsDocumentID );
		root.AddChild( "HighestBuildNumberSeen", HighestBuildNumberSeen );
		root.AddChild( "IsBuyer", IsBuyer );
		root.AddChild( "PushScroll", PushScroll );
		root.AddChild( "PushScrollDuringDragSelect", PushScrollDuringDragSelect );
		root.AddChild( "PushScrollAreaSize", PushScrollAreaSize );
		root.AddChild( "KeyScrollSpeed", KeyScrollSpeed );
		root.AddChild( "KeyScrollAcceleration", KeyScrollAcceleration );
		root.AddChild( "MouseScrollSpeed", MouseScrollSpeed );
		root.AddChild( "MouseScrollAcceleration", MouseScrollAcceleration );
		root.AddChild( "SkewedScroll", SkewedScroll );
		root.AddChild( "ShadowQuality", ShadowQuality );
		root.AddChild( "MobileUIParadigm", MobileUIParadigm.ToString() );
		root.AddChild( "ResolutionWidth", ResolutionWidth );
		root.AddChild( "ResolutionHeight", ResolutionHeight );
		root.AddChild( "RefreshRate", RefreshRate );
		root.AddChild( "FullScreen", FullScreen );
		root.AddChild( "ConstrainCursor", ConstrainCursor );
		root.AddChild( "EnableAA", EnableAA );
		root.AddChild( "EnableHDTextures", EnableHDTextures );
		root.AddChild( "EnableBloom", EnableBloom );
		root.AddChild( "EnableSSAO", EnableSSAO );
		root.AddChild( "EnableGibs", EnableGibs );
		root.AddChild( "ForceDrag", ForceDrag );
		root.AddChild( "AllowZoom", AllowZoom );
		root.AddChild( "ShowControlUnitHitpointBar", ShowControlUnitHitpointBar );
		root.AddChild( "ShowTurnTimer", ShowTurnTimer );
		root.AddChild( "ShowRowColumnHighlight", ShowRowColumnHighlight );
		root.AddChild( "EnableVO", EnableVO );
		root.AddChild( "NextRatingPrompt", NextRatingPrompt );
		root.AddChild( "HasLoggedInstall", HasLoggedInstall );

		//local notifs
		root.AddChild( "NextLocalNotifCheck", NextLocalNotifCheck );
		root.AddChild( "NotifLaterCount", NotifLaterCount );
		root.AddChild( "NextQuestAnnounceFlowTime", NextQuestAnnounceFlowTime );
		root.AddChild( "AllowLocalNotif", AllowLocalNotif );

		// store the purchase information
		root.AddChildDict( "InAppPurchases", InAppPurchases, "Key", "Value", "Entry" );

		root.AddChild( "HaveSeenWorldMapNotif", HaveSeenWorldMapNotif );
		root.AddChild( "LastKnownServer", LastKnownServer ) ;
		root.AddChild( "LastChapterStarted", LastChapterStarted ) ;
		root.AddChild( "LastChapterStartedNGP", LastChapterStartedNGP ) ;
		SaveConsoleCommands( root );
		SaveLastServers( root );

		SavePlayerSaveData( root );

		// The main file receives the element itself, while the backup below receives the document
		// converted to a string.
		if ( toBackupFilename == null )
		{
			mSaveFile.Save( root );

			if ( blockUntilDone )
			{
				// With blockUntilDone set, the calling thread spins until the save file reports
				// that it has finished.
				do {} while ( mSaveFile.SaveInProgess );
			}
		}
		else
		{
			// Backup path: writes the XML text to a separate file and always waits for it, so the
			// backup is complete when RealSave returns.
			FSaveFile saveFile = new FSaveFile( toBackupFilename, false, false, false, false, false );
			string strXmlData = root.ConvertDocToString( true );
			saveFile.Save( strXmlData );
			do {} while ( saveFile.SaveInProgess );
		}

		// A backup leaves NeedSave set, because the main file still holds the older data.
		if ( toBackupFilename == null )
		{
			NeedSave = false;
		}
	}

	/// <summary>
	/// First loading stage. It returns the file's Version attribute, or 0 when there is no data or
	/// the XML fails to parse, since any exception is caught and dropped. The parsed document stays
	/// in mLoadedXmlDoc for Load. With no data at all, HandleInstall creates a GUID and an install
	/// date.
	/// </summary>
	public int PreLoad()
	{
		PreInit();

		// mSaveFile was just recreated by PreInit, so this always reads the default file name.
		mSaveFile.Load();
		string strConfigData = mSaveFile.DataAsUTF8String;
		int fileVersion = 0;
		if ( strConfigData != null )
		{
			// Assigned before parsing, so a document that fails to parse is still kept, with no
			// root element; Load then skips LoadXml and does not flag a save either.
			mLoadedXmlDoc = new XmlDocument();
			try
			{
				mLoadedXmlDoc.LoadXml( strConfigData );

				XmlElement root = mLoadedXmlDoc.DocumentElement;
				if ( root != null )
				{
					fileVersion = PreLoadXml( root );
				}
			}
			catch ( Exception )
			{
			}
		}
		else
		{
			HandleInstall();
		}
		// HasLoaded stays false, so RealSave will not write until Load runs.
		HasPreLoaded = true;
		HasLoaded = false;
		return fileVersion;
	}

	/// <summary>
	/// Second loading stage, to be called after PreLoad. It resets to defaults and flags a save
	/// only when PreLoad produced no document, then overlays the file's values and applies them.
	/// </summary>
	public void Load()
	{
		bool usingLoadedXmlDoc = mLoadedXmlDoc != null;
		Init( false, !usingLoadedXmlDoc, true );

		// From here on RealSave is allowed to write.
		HasLoaded = true;

		if ( mLoadedXmlDoc != null && mLoadedXmlDoc.DocumentElement != null )
		{
			LoadXml( mLoadedXmlDoc.DocumentElement );
		}
		ForceOptions();
		// Drops the parsed document, so a later Load without a new PreLoad keeps the defaults and
		// flags a save.
		mLoadedXmlDoc = null;

		// Either pushes the stored mode to the screen, or replaces the stored values with the
		// screen's current mode and discards what the file held.
		if ( FConfig.ForceResFromSettings )
		{
			UnityEngine.Screen.SetResolution( ResolutionWidth, ResolutionHeight, FullScreen, RefreshRate );
		}
		else
		{
			UpdateResolutionFromCurrent();
		}

		// Runs after LoadXml, whose direct writes to mShadowQuality and the effect flags skip the
		// setters' own quality updates.
		FApp.UpdateQualitySettings();
	}

	protected XmlDocument mLoadedXmlDoc;
	
	/// <summary>
	/// Reads only identity data so that it is ready before the full load. A missing install date or
	/// GUID calls HandleInstall, which fills only the blank one. A non-null but malformed
	/// PlayerGuid string makes the Guid constructor throw, and PreLoad catches that.
	/// </summary>
	public int PreLoadXml( XmlElement root )
	{
		int fileVersion = root.GetAttrib( "Version", 0 );

		InstalledDateTime = root.GetChildValue( "InstalledDateTime", DateTime.MinValue );
		string guidValue = root.GetChildValue( "PlayerGuid", null );
		if ( guidValue != null )
		{
			PlayerGuid = new Guid( guidValue );
		}

		if ( InstalledDateTime == DateTime.MinValue || PlayerGuid == Guid.Empty )
		{			
			HandleInstall();
		}

		HasLoggedInstall = root.GetChildValue( "HasLoggedInstall", HasLoggedInstall );

		return fileVersion;
	}

	/// <summary>
	/// Overlays the file onto the values Init just set. Fallbacks differ: some use the Default
	/// constants, some the current value and some literals. For example, a missing FullScreen
	/// element reads as false although Init sets true.
	/// </summary>
	public int LoadXml( XmlElement root )
	{
		mVersion = root.GetAttrib( "Version", CurrentVersion );
		NewGamePlusAvailable = root.GetChildValue( "NewGamePlusAvailable", NewGamePlusAvailable );
		MasterVolume = root.GetChildValue( "MasterVolume", DefaultMasterVolume );
		EffectVolume = root.GetChildValue( "EffectVolume", DefaultEffectVolume );
		MusicVolume = root.GetChildValue( "MusicVolume", DefaultMusicVolume );
		InstalledDateTime = root.GetChildValue( "InstalledDateTime", DateTime.MinValue );
		string guidValue = root.GetChildValue( "PlayerGuid", null );
		if ( guidValue != null )
		{
			PlayerGuid = new Guid( guidValue );
		}

		if ( InstalledDateTime == DateTime.MinValue || PlayerGuid == Guid.Empty )
		{			
			HandleInstall();
		}
		EmailAddress = root.GetChildValue( "EmailAddress", EmailAddress );
		BugReportName = root.GetChildValue( "BugReportName", BugReportName );
		SelectionRadius = root.GetChildValue( "SelectionRadius", SelectionRadius );
		TipIndex = root.GetChildValue( "TipIndex", 0 );
		LastSeenNewsDocumentID = root.GetChildValue( "LastSeenNewsDocumentID", -1 );
		HighestBuildNumberSeen = root.GetChildValue( "HighestBuildNumberSeen", -1 );
		IsBuyer = root.GetChildValue( "IsBuyer", false );

		PushScroll = root.GetChildValue( "PushScroll", true );
		PushScrollDuringDragSelect = root.GetChildValue( "PushScrollDuringDragSelect", false );
		// A version 5 file gets DefaultPushScrollAreaSize even if it contains a PushScrollAreaSize
		// element.
		if ( mVersion < 6 )
		{
			PushScrollAreaSize = DefaultPushScrollAreaSize;
		}
		else
		{
			PushScrollAreaSize = root.GetChildValue( "PushScrollAreaSize", DefaultPushScrollAreaSize );
		}
		KeyScrollSpeed = root.GetChildValue( "KeyScrollSpeed", DefaultKeyScrollSpeed );
		KeyScrollAcceleration = root.GetChildValue( "KeyScrollAcceleration", DefaultKeyScrollAcceleration );
		MouseScrollSpeed = root.GetChildValue( "MouseScrollSpeed", DefaultMouseScrollSpeed );
		MouseScrollAcceleration = root.GetChildValue( "MouseScrollAcceleration", DefaultMouseScrollAcceleration );
		SkewedScroll = root.GetChildValue( "SkewedScroll", false );

		mShadowQuality = root.GetChildValue( "ShadowQuality", DefaultShadowQuality );
		// An empty or unparsable name leaves the paradigm Init set, which is None.
		string tempString = root.GetChildValue("MobileUIParadigm", "None");
		if ( !string.IsNullOrEmpty( tempString ) )
		{
			MobileUIParadigms itemType = MobileUIParadigms.None;
			if ( FEnum.TryParse( tempString, ref itemType ) )
			{
				MobileUIParadigm = itemType;
			}
		}
		mResolutionWidth = root.GetChildValue( "ResolutionWidth", DefaultResolutionWidth );
		mResolutionHeight = root.GetChildValue( "ResolutionHeight", DefaultResolutionHeight );
		mRefreshRate = root.GetChildValue( "RefreshRate", DefaultRefreshRate );
		mFullScreen = root.GetChildValue( "FullScreen", false );
		mConstrainCursor = root.GetChildValue( "ConstrainCursor", false );
		mEnableAA = root.GetChildValue( "EnableAA", true );
		mEnableHDTextures = root.GetChildValue( "EnableHDTextures", true );
		mEnableBloom = root.GetChildValue( "EnableBloom", true );
		mEnableSSAO = root.GetChildValue( "EnableSSAO", true );
		mEnableGibs = root.GetChildValue( "EnableGibs", true );

		ForceDrag = root.GetChildValue( "ForceDrag", DefaultForceDrag );
		AllowZoom = root.GetChildValue( "AllowZoom", DefaultAllowZoom );
		ShowControlUnitHitpointBar = root.GetChildValue( "ShowControlUnitHitpointBar", DefaultShowControlUnitHitpointBar );
		ShowTurnTimer = root.GetChildValue( "ShowTurnTimer", DefaultShowTurnTimer );
		ShowRowColumnHighlight = root.GetChildValue( "ShowRowColumnHighlight", DefaultShowRowColumnHighlight );
		EnableVO = root.GetChildValue( "EnableVO", DefaultEnableVO );

		NextRatingPrompt = root.GetChildValue( "NextRatingPrompt", DefaultNextRatingPrompt );

		//local notifs
		NextLocalNotifCheck = root.GetChildValue( "NextLocalNotifCheck", NextLocalNotifCheck );
		NotifLaterCount = (uint)root.GetChildValue( "NotifLaterCount", NotifLaterCount );
		NextQuestAnnounceFlowTime = root.GetChildValue( "NextQuestAnnounceFlowTime", NextQuestAnnounceFlowTime );
		AllowLocalNotif = root.GetChildValue( "AllowLocalNotif", AllowLocalNotif );

		// persist purchase information
		InAppPurchases = root.GetChildDictBool( "InAppPurchases", "Key", "Value", false );

		HaveSeenWorldMapNotif = root.GetChildValue( "HaveSeenWorldMapNotif", HaveSeenWorldMapNotif );
		LastKnownServer = root.GetChildValue( "LastKnownServer", LastKnownServer ) ;
		LastChapterStarted = root.GetChildValue( "LastChapterStarted", LastChapterStarted ) ;
		LastChapterStartedNGP = root.GetChildValue( "LastChapterStartedNGP", LastChapterStartedNGP ) ;
		// These append to lists Init cleared; running LoadXml again without Init would duplicate
		// list entries, and Dictionary.Add would throw on a repeated save-record name.
		LoadConsoleCommands( root );
		LoadLastServers( root );

		LoadPlayerSaveData( root );

		// Voice-over always ends up on, whatever the file stored for EnableVO.
		EnableVO = true;
		
		return mVersion;
	}

	/// <summary>
	/// Lower-cases the name before lookup, so only lower-case purchase ids can match; chapterName
	/// must not be null.
	/// </summary>
	public bool HasChapterUnlocked( string chapterName )
	{
		if ( InAppPurchases == null )
		{
			return false;
		}

		return HasPurchasedProductID( chapterName.ToLower() );
	}

	public void ClearUnlockedChapters()
	{
		InAppPurchases = new Dictionary<string, bool>();
	}

	/// <summary>
	/// Produces the header followed by one line per entry, for example Chapter &lt;ch1&gt;
	/// purchased:True, and false entries are listed too.
	/// </summary>
	public string DumpUnlockedChapters()
	{
		string results = "-----  Unlocked Chapters  -----";
		foreach ( var result in InAppPurchases )
		{
			results += string.Format( "\nChapter <{0}>  purchased:{1}", result.Key, result.Value );
		}
		return results;
	}

	// PREVIEW INTEGRATION
	public bool HasPurchasedProductID( string productID )
	{
		bool retVal = false;

		if ( InAppPurchases != null && !string.IsNullOrEmpty( productID ) )
		{
			retVal = InAppPurchases.Get( productID, false );
		}

		return retVal;
	}

	/// <summary>
	/// Marks the id purchased and flags a save; a null dictionary or an empty id does nothing.
	/// </summary>
	public void SavePurchasedProductID( string productID )
	{
		if ( InAppPurchases != null && !string.IsNullOrEmpty( productID ) )
		{
			InAppPurchases[ productID ] = true;
			Save();
		}
	}

	// utility methods for temporary storage of data that needs to be tracked
	public void SaveGenericKey( string name, string value )
	{
		// These keys live in PreviewLabs.PlayerPrefs rather than the XML save, and ClearOptions
		// deletes all of them.
		PreviewLabs.PlayerPrefs.SetString( name, value );
	}

	public string LoadGenericKey( string name, string defaultValue )
	{
		return PreviewLabs.PlayerPrefs.GetString( name, defaultValue );
	}

	/// <summary>
	/// Pushes only the three volumes, and only when a sound manager exists; video and quality
	/// options are applied elsewhere.
	/// </summary>
	public void ForceOptions()
	{
		if ( FApp.SoundManager != null )
		{
			FApp.SoundManager.MasterVolume = MasterVolume;
			FApp.SoundManager.EffectVolume = EffectVolume;
			FApp.SoundManager.MusicVolume = MusicVolume;
		}
	}

	public void UnlockNewGamePlus()
	{
		NewGamePlusAvailable = true;
		Save();
	}

	public void ClearNewGamePlus()
	{
		NewGamePlusAvailable = false;
		Save();
	}

	/// <summary>
	/// Resets options while keeping the GUID and install date. Init with true blanks both through
	/// PreInit, so they are copied out first and restored afterwards. HasLoggedInstall is not
	/// restored and ends false, and PreInit also rebuilds the save file object.
	/// </summary>
	public void ClearOptions( bool save )
	{
		// NOTE: PreviewLabs ExternalPlayerPrefs integration.  We want to clear the prefs that we're storing
		// for persistant data prior to init partially because PreviewLab's ExternalPlayerPrefs solution does retain
		// old data for previously deleted PlayerPrefs which will linger while new clean ones are saved to the external store.
		PreviewLabs.PlayerPrefs.DeleteAll();

		//preserve protected data
		DateTime installed = InstalledDateTime;
		Guid guid = PlayerGuid;

		Init( true, false, false );

		FApp.UpdateDefaultQuality( false );

		ForceOptions();

		//restore protected data
		InstalledDateTime = installed;
		PlayerGuid = guid;

		if ( save )
		{
			Save();
		}
	}

	/// <summary>
	/// Clears the progress.
	/// </summary>
	public void ClearProgress( bool save )
	{
		// NOTE: We're still using the save game to keep track of events like "Did we see the first cutscene" once.
		//		 Because FGP was already using the save game mechanic prior to implementing in the store solutions
		//		 we kept that mechanism and are just wiping that local progress data for First Time meta keys here.
		InitGameplayData();

		// NOTE: We also want to reset the PlayerMeta because it keeps track of cards user unlocked during
		//		 their play through the game as well as military actions and victory progress stats.
		if ( FApp.PlayerMeta != null )
		{
			// Progress kept by the meta object is reset alongside the save records when that
			// object exists.
			FApp.PlayerMeta.Reset();
		}

		if ( save )
		{
			Save();
		}
	}

	/// <summary>
	/// Purchases survive because neither Init nor InitGameplayData touches InAppPurchases; the
	/// single Save at the end flags the combined reset.
	/// </summary>
	public void ClearAllExceptPurchases()
	{
		ClearOptions( false );
		ClearProgress( false );
		Save();
	}

	/// <summary>
	/// Lists the keys whose value is true as a JSON array of strings, for example a true, b false
	/// and c true give ["a","c"], and an empty or all-false dictionary gives [].
	/// </summary>
	protected string BuildJSONUnlockSnippet( Dictionary<string, bool> unlockDict )
	{
		StringBuilder bWrangler = new StringBuilder();

		bWrangler.Append( "[" );
		bool leadingItem = false;
		foreach ( var result in unlockDict )
		{
			if ( result.Value == true )
			{
				bWrangler.Append( "\"" );
				bWrangler.Append( result.Key );
				bWrangler.Append( "\"," );
				leadingItem = true;
			}
		}

		//Remove the trailing ',' if we have valid data
		if ( leadingItem )
		{
			// Shortening Length by one removes the trailing comma; it is skipped when no item was
			// written, so [] stays intact.
			--bWrangler.Length;
		}

		bWrangler.Append( "]" );

		return bWrangler.ToString();
	}

	/// <summary>
	/// Fills only the identity fields still blank, so a file with a GUID but no date keeps its
	/// GUID, then starts WaitToReportInstall.
	/// </summary>
	protected void HandleInstall()
	{
		if ( PlayerGuid == Guid.Empty )
		{
			PlayerGuid = FCoreUtil.GenerateRandomGuid();
		}

		if ( InstalledDateTime == DateTime.MinValue )
		{
			InstalledDateTime = DateTime.UtcNow;
		}

		FGameUtil.StartCoroutine( WaitToReportInstall() );
	}

	/// <summary>
	/// Waits up to 10 frames for a known core build number; because the build-number test is
	/// checked first, the counter is not used up once the number is known. It then waits as many
	/// frames as FApp.InitComplete takes to become true.
	/// </summary>
	public IEnumerator WaitToReportInstall()
	{
		int failsafeCount = 10;
		while ( FVersionInfo.CoreBuildNumber < 0 && failsafeCount-- > 0 )
		{
			yield return null;
		}

		while ( FApp.InitComplete == false )
		{
			yield return null;
		}
	}

	/// <summary>
	/// Maps the first four bytes of the GUID, or of a SHA1 hash of the GUID followed by the
	/// randomizer, to a uint and divides by UInt32.MaxValue, giving 0 to 1. On a little-endian
	/// machine the bytes 00 00 00 80 give 2147483648 / 4294967295, about 0.5.
	/// </summary>
	public float GetRandomSubsetScore( byte[] randomizer = null )
	{
		byte[] bytes = PlayerGuid.ToByteArray();

		if ( randomizer != null )
		{
			bytes = FCoreUtil.SHA1Hash( FCoreUtil.Concat( bytes, randomizer ) );
		}

		return (float)BitConverter.ToUInt32( bytes, 0 ) / (float)UInt32.MaxValue;
	}

	/// <summary>
	/// percent is on a 0 to 100 scale: 25 gives a threshold of 0.25. The same GUID and randomizer
	/// always give the same answer, and a different randomizer picks a different subset.
	/// </summary>
	public bool IsInRandomSubset( float percent, byte[] randomizer = null )
	{
		return GetRandomSubsetScore( randomizer ) < ( 0.01f * percent );
	}

	/// <summary>
	/// Calls to this method are removed by the compiler unless DEBUG_PLAYER_SAVE_DATA is defined.
	/// </summary>
	[Conditional("DEBUG_PLAYER_SAVE_DATA")]
	public void PDLog ( string str )
	{
	}

	/// <summary>
	/// Only a repeat of the most recent command is skipped, so the list can still hold the same
	/// command twice. Adding a 26th entry removes index 0, the oldest.
	/// </summary>
	public void AddConsoleCommand( string command )
	{
		if ( mConsoleCommands.Count > 0 && mConsoleCommands[ mConsoleCommands.Count - 1 ] == command )
		{
			// don't save dupes.
			return;
		}
		mConsoleCommands.Add( command );
		if ( mConsoleCommands.Count > cConsoleCommandLimit )
		{
			mConsoleCommands.RemoveAt( 0 );
		}
	}

	protected void SaveConsoleCommands( XmlElement root )
	{
		XmlElement node = root.AddChild( "ConsoleCommands" );
		for ( int i = 0; i < mConsoleCommands.Count; ++i )
		{
			node.AddChild( "Command", "Name", mConsoleCommands[ i ] );
		}
	}

	/// <summary>
	/// Reads the Name attribute of every child element, whatever its tag, and skips elements
	/// without one; the length limit used by AddConsoleCommand is not applied here.
	/// </summary>
	protected void LoadConsoleCommands( XmlElement root )
	{
		XmlElement node = root.GetChild( "ConsoleCommands" );
		if ( node == null )
		{
			return;
		}

		foreach ( System.Xml.XmlNode chldNode in node.ChildNodes )
		{
			if ( chldNode.NodeType == System.Xml.XmlNodeType.Element )
			{
				string command = ( chldNode as XmlElement ).GetAttrib( "Name" );
				if ( command != null )
				{
					mConsoleCommands.Add( command );
				}
			}
		}
	}

	protected void SavePlayerSaveData( XmlElement root )
	{
		XmlElement psdCollection = root.AddChild( "PlayerSaveDatas" );

		foreach ( FPlayerSaveData data in mPlayerSaveDatas.Values )
		{
			data.SaveXml( psdCollection );
		}
	}

	/// <summary>
	/// Returns false at the first record that fails to load, keeping the records added before it;
	/// children not named PlayerSaveData are ignored, and a missing collection counts as success.
	/// </summary>
	protected bool LoadPlayerSaveData( XmlElement root )
	{
		XmlElement psdCollection = root.GetChild( "PlayerSaveDatas" );
		if ( psdCollection == null )
		{
			return true;
		}

		foreach ( System.Xml.XmlNode chldNode in psdCollection.ChildNodes )
		{
			if ( chldNode.NodeType == System.Xml.XmlNodeType.Element )
			{
				XmlElement chldElement = chldNode as XmlElement;

				if ( chldElement.Name == "PlayerSaveData" )
				{
					FPlayerSaveData data = new FPlayerSaveData();

					if ( !data.LoadXml( chldElement ) )
					{
						return false;
					}

					mPlayerSaveDatas.Add( data.Name, data );
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Ignores null records and records without a name, and replaces any record already held under
	/// the same name.
	/// </summary>
	public void AddPlayerSaveData( FPlayerSaveData data )
	{
		if ( data == null || string.IsNullOrEmpty( data.Name ) )
		{
			return;
		}

		if ( mPlayerSaveDatas.ContainsKey( data.Name ) )
		{
			// replace it with the new version
			mPlayerSaveDatas[ data.Name ] = data;
		}
		else
		{
			mPlayerSaveDatas.Add( data.Name, data );
		}
	}

	public void RemovePlayerSaveData( string name )
	{
		if ( mPlayerSaveDatas.ContainsKey( name ) )
		{
			mPlayerSaveDatas.Remove( name );
		}
	}

	/// <summary>
	/// Returns null for an unknown name; the dictionary throws if name itself is null.
	/// </summary>
	public FPlayerSaveData GetPlayerSaveData( string name )
	{
		if ( !mPlayerSaveDatas.ContainsKey( name ) )
		{
			return null;
		}

		return mPlayerSaveDatas[ name ];
	}

	/// <summary>
	/// Trims from the end until there is room, then puts the new server first, so the list is
	/// newest first. With 5 entries held, the last one is dropped and the new one becomes index 0.
	/// </summary>
	public void AddKnownServer( string server )
	{
		while ( mLastConnectedServers.Count >= cLastServerLimit &&
				mLastConnectedServers.Count > 0 )
		{
			mLastConnectedServers.RemoveAt( mLastConnectedServers.Count - 1 );
		}

		mLastConnectedServers.Insert( 0, server );
	}

	protected void SaveLastServers( XmlElement root )
	{
		XmlElement node = root.AddChild( "LastConnectedServers" );
		for ( int i = 0; i < mLastConnectedServers.Count; ++i )
		{
			node.AddChild( "Server", "Name", mLastConnectedServers[ i ] );
		}
	}	protected void LoadLastServers( XmlElement root )
	{
		// Same pattern as LoadConsoleCommands: every child element's Name attribute is appended in
		// file order, with no limit applied.
		XmlElement node = root.GetChild( "LastConnectedServers" );
		if ( node == null )
		{
			return;
		}

		foreach ( System.Xml.XmlNode chldNode in node.ChildNodes )
		{
			if ( chldNode.NodeType == System.Xml.XmlNodeType.Element )
			{
				string command = ( chldNode as XmlElement ).GetAttrib( "Name" );
				if ( command != null )
				{
					mLastConnectedServers.Add( command );
				}
			}
		}
	}

	/// <summary>
	/// With apply false, the value is only stored until something later calls FApp.UpdateVideoMode;
	/// none of these setters flags a save.
	/// </summary>
	public void SetFullScreen( bool fs, bool apply )
	{
		mFullScreen = fs;
		if ( apply )
		{
			FApp.UpdateVideoMode();
		}
	}

	public void SetConstrainCursor( bool v, bool apply )
	{
		mConstrainCursor = v;
		if ( apply )
		{
			FApp.UpdateVideoMode();
		}
	}

	/// <summary>
	/// Stores all four values together; apply pushes them through FApp.UpdateVideoMode, otherwise
	/// they wait for a later apply or a Load with ForceResFromSettings.
	/// </summary>
	public void SetResolution( int width, int height, int refreshRate, bool fullScreen, bool apply = false )
	{
		mResolutionWidth = width;
		mResolutionHeight = height;
		mRefreshRate = refreshRate;
		mFullScreen = fullScreen;

		if ( apply == true )
		{
			FApp.UpdateVideoMode();
		}
	}

	/// <summary>
	/// Copies the screen's present mode into the stored settings; Load uses it when settings are
	/// not forced.
	/// </summary>
	public void UpdateResolutionFromCurrent()
	{
		mResolutionWidth = UnityEngine.Screen.width;
		mResolutionHeight = UnityEngine.Screen.height;
		mRefreshRate = UnityEngine.Screen.currentResolution.refreshRate;
		mFullScreen = UnityEngine.Screen.fullScreen;
	}

	/// <summary>
	/// Width, height and full-screen must match exactly, while the refresh rate may be off by 1, so
	/// 59 against 60 counts as equal and 58 against 60 does not.
	/// </summary>
	public bool DoesDesiredVideoModeDiffer()
	{
		if ( UnityEngine.Screen.fullScreen != FullScreen )
		{
			return true;
		}
		
		if ( UnityEngine.Screen.width != ResolutionWidth )
		{
			return true;
		}
		
		if ( UnityEngine.Screen.height != ResolutionHeight )
		{
			return true;
		}

		if ( Mathf.Abs( UnityEngine.Screen.currentResolution.refreshRate - RefreshRate ) > 1 )
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Quality toggles follow the same pattern as the video setters, with
	/// FApp.UpdateQualitySettings run only when apply is true.
	/// </summary>
	public void SetEnableAA( bool aa, bool apply )
	{
		mEnableAA = aa;
		if ( apply )
		{
			FApp.UpdateQualitySettings();
		}
	}

	public void SetEnableHDTextures( bool hdTextures, bool apply )
	{
		mEnableHDTextures = hdTextures;
		if ( apply )
		{
			FApp.UpdateQualitySettings();
		}
	}

	public void SetEnableBloom( bool bloom, bool apply )
	{
		mEnableBloom = bloom;
		if ( apply )
		{
			FApp.UpdateQualitySettings();
		}
	}

	public void SetShadowQuality( int quality, bool apply )
	{
		mShadowQuality = quality;
		if ( apply )
		{
			FApp.UpdateQualitySettings();
		}
	}

	public void SetEnableSSAO( bool ssao, bool apply )
	{
		mEnableSSAO = ssao;
		if ( apply )
		{
			FApp.UpdateQualitySettings();
		}
	}

	public string GetUniqueIdentifier()
	{
		return GetPlayerGuid().ToString();
	}

	/// <summary>
	/// Creates a GUID on first request if none is set yet, so the identifier is never empty; the
	/// new GUID reaches disk only with a later RealSave.
	/// </summary>
	public Guid GetPlayerGuid()
	{
		if ( PlayerGuid == Guid.Empty )
		{
			PlayerGuid = FCoreUtil.GenerateRandomGuid();
		}
		
		return PlayerGuid;
	}

	/// <summary>
	/// Handlers run from the NewGamePlusAvailable setter, and only when the value actually changes.
	/// </summary>
	public void AddOnNewGamePlusAvailableChanged( Action v )
	{
		OnNewGamePlusAvailableChanged.AddHandler( v );
	}
	
	public void RemoveOnNewGamePlusAvailableChanged( Action v )
	{
		OnNewGamePlusAvailableChanged.RemoveHandler( v );
	}

}
