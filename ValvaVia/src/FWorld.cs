/*
 * Sets up one play session of a world. LoadMap builds a room for each prototype room and picks the
 * start room. LoadMapSaveData then restores timers and room states from the current campaign save.
 * CreatePlayers makes the four fixed players, sets their default alliances and derives which
 * players a person may control. CreateControlUnits spawns and places the solo and buddy units from
 * save data or from defaults. LoadMap has to run before LoadMapSaveData, which finds rooms by
 * name, and CreatePlayers before CreateControlUnits, which needs the solo and coop player IDs it
 * assigns. Helpers pick playable characters from the unlocked list, and SetControlUnit swaps a
 * player's unit while keeping its status.
 */
using UnityEngine;
using TorneVik;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Runtime.InteropServices;
using Rewired;
using ValvaVia;

[SaveVersion(10)]
public partial class FWorld : MonoBehaviour, ISaveRef, FRootInputHandlerInterface, FInputHandlerInterface
{
	public const float cRoomTransitionTime = 0.75f;
	private const int cRootInputHandlerPriority = 10;
	private const float cMapOrthoSize = 6f;
	public const float cResourceFlyoffHeight = 64f;

	/// <summary>
	/// CreatePlayers adds players in this ID order, so the index of a player in mPlayers equals its
	/// ID, and the alliance setup there relies on that.
	/// </summary>
	public const int cPlayerIDWorld = 0;
	public const int cPlayerIDHumanA = 1;
	public const int cPlayerIDBot = 2;
	public const int cPlayerIDHumanB = 3;

	/// <summary>
	/// Shared by every FWorld; each new instance takes the current value and then advances it, so
	/// the first world gets InstanceID 0.
	/// </summary>
	protected static int mNextWorldInstanceID = 0;

	public int InstanceID { get; protected set; } = mNextWorldInstanceID++;

	protected List<FGameObjectWrapper> mAttachedGOWs = new List<FGameObjectWrapper>();
	protected Dictionary<FPoint2, GameObject> mSummonPendingEffectGOs = new Dictionary<FPoint2, GameObject>();

	protected FStage mRenderStage;
	protected Vector2 mRenderStageCenter;
	protected GameObject mTargetIndicatorGO;
	protected bool mTargetIndicatorIsMovement = false;
	protected LayerMask mUnitCollisionMask;
	protected bool mERDebugShown;
	protected bool mTilePassabilityShown;
	protected bool mGameStarted;
	protected FPlayerStartParams mStartParams;

	public const float cIndicatorFadeInTime = 0.2f;
	public const float cIndicatorFadeOutTime = 0.2f;

	public const float cCameraYOffset = 0.25f;
	protected FCameraHelper mSoloCamera;

	/// <summary>
	/// Stays -1 until CreatePlayers sets it (1 for solo, 3 for coop); CreateControlUnits returns
	/// false while either ID is negative.
	/// </summary>
	protected int mSoloPlayerID = -1;
	protected int mCoopPlayerID = -1;

	protected List<FPlayer> mControlPlayers = new List<FPlayer>();
	/// <summary>
	/// Holds the control players plus every other player that a control player counts as an ally;
	/// SyncControlPlayers rebuilds it.
	/// </summary>
	protected List<FPlayer> mPotentialControlPlayers = new List<FPlayer>();

	protected List<FUnit> mControlUnits = new List<FUnit>();
	protected List<FUnit> mMainUnits = new List<FUnit>();
	protected List<int> mMainUnitsAsInts = new List<int>();
	protected float mGameSpeed = 1;

	protected float mFlashSummonColumnTimer = -1;
	protected string mGroundExplosionFX = "TapGroundExplosion";

	/// <summary>
	/// An absolute time: the app's running time when the world is constructed plus the minimum
	/// autosave delay.
	/// </summary>
	protected float mAutoSaveTimer = FApp.RunningTimeTotal + FConfig.AutoSaveGameMinTime;

	protected bool mUpdateCamerasBeforeUnits = false;
	protected List<FCameraHelper> mCoopCameras = new List<FCameraHelper>();
	
	protected int mNextActionID;

	protected int mNextRoomID;
	protected List<FRoom> mRooms = new List<FRoom>();
	protected FRoom mStartRoom;
	protected string mStartZoneName = "";
	
	protected FWorldTouchableInterface mTouchInterface;

	protected GameState mState;
	protected int mTriggeredNonInteractiveCount;
	protected bool mWasNonInteractiveLastFrame;
	
	protected int mVisFrame;
	protected float mPlaybackSpeed;
	
	protected List<FPlayer> mPlayers = new List<FPlayer>();
	
	protected int mNextCommandID;

	protected int mNextUnitID;
	protected Dictionary<int, FUnit> mUnits = new Dictionary<int, FUnit>();
	protected Dictionary<string, int> mUnitUniqueNameToIDMap = new Dictionary<string, int>();
	protected List<int> mUnitsToRemove = new List<int>();
	protected List<int> mRemovedUnits = new List<int>();
	protected List<FUnit> mNewUnits = new List<FUnit>();
	protected Queue<GameObject> mAttachmentsToRemove = new Queue<GameObject>();

	protected List<FUnit> mSelectedUnits = new List<FUnit>();
	protected List<FPlayer> mSelectedPlayers = new List<FPlayer>();

	public bool ShowPostgameStats = true;
	public bool ShowStatusText = true;
	public bool ShowCardPlayText = true;
	public bool ShowTable = true;
	public bool AutoTurnEnd = true;
	public bool ForceUnitStats = false;
	public bool IgnoreWarnTurnEnd = false;
	public bool ErrorOnOffMapDrag = false;
	public bool PlayerInvulnerable = false;
	public bool LootDisabled = false;

	protected List<FBeamHelper> mBeamHelpers = new List<FBeamHelper>();
	
	protected bool mIgnoreTapEnd;
	protected Vector2 mInitialTapPoint;
	protected Vector2 mLastTapPoint;
	
	protected AnimationCurve mSpecialGainCurve;
	protected float mSpecial;
	protected int mCombo = 0;
	protected float mLastComboTime = 0;
	protected float mComboEndDelay = 0;

	protected FEffectList mHackyPostSceneLoadEffects;

	protected FPageOkDialog mWaitDialog;
	
	public FPageWorld PageVisWorld { get; protected set; }

	protected OverStates mOverState;

	protected bool mFirstUpdate = true;

	private bool mEndGameScreenQueued = false;
	private float mEndGameMaxTimeout = 0f;
	private int mEndGameSettleCounter = 0;

	protected FPather mPather;
	protected List<FMapMarker> mMapMarkers;
	protected int mNextBuffInstanceID;
	protected FTile[][] mTileMap;
	private FIsoHolderObject mIsoHolder;
	protected bool mPostLoadSceneComplete;

	protected int mLocalTurnPlayerID = -1;
	protected HashSet<FBuffInstance> mBuffInstances = new HashSet<FBuffInstance>();
	protected HashSet<string> mKeywords = new HashSet<string>();
	protected Dictionary<string, FTriggerPath> mTriggerPaths = new Dictionary<string, FTriggerPath>();
	protected List<FZone> mZones = new List<FZone>();
	protected Dictionary<string, FZone> mZonesByName = new Dictionary<string, FZone>();
	protected Dictionary<string, FUnitPlacement> mUnspawnedUnitPlacements = new Dictionary<string, FUnitPlacement>();
	protected Dictionary<string, FWorldTimer> mTimers = new Dictionary<string, FWorldTimer>();
	/// <summary>
	/// Min and max start at opposite int extremes, so the min stays above the max until real tile
	/// bounds are recorded.
	/// </summary>
	protected FPoint2 mMinValidTile = new FPoint2(int.MaxValue, int.MaxValue);
	protected FPoint2 mMaxValidTile = new FPoint2(int.MinValue, int.MinValue);
	protected List<FUnit> mUnitsToRestoreAfterDungeonMapCamera = new List<FUnit>();

	public float GameSpeed
	{
		get { return mGameSpeed; }
		set { SetGameSpeed(value); }
	}

	public string WorldName { get; set; }
	public string MapFile { get; set; }
	public string Difficulty { get; set; }
	public float GameDuration { get { return mGameDuration; } }
	
	public string FirstWinLootTableName { get; protected set; }
	public string WinLootTableName { get; protected set; }
	public string LossLootTableName { get; protected set; }
	public string FirstRewardDetails = "";

	public string MusicTheme = "ThemeGeneric";
	public string CombatTheme = "CombatGeneric";
	public string AmbientLoop = "";

	public string ForcePlayerCharacter { get; set; }
	
	public string ControlPlayerCharacter
	{
		get
		{
			if (FCoreUtil.Valid(ForcePlayerCharacter))
				return ForcePlayerCharacter;

			return "";
		}
	}
	
	/// <summary>
	/// -1 until a duration is set.
	/// </summary>
	protected float mGameDuration = -1;
	public float GameTime { get; protected set; }

	public FProtoWorld ProtoWorld { get; protected set; }
	
	public FStage RenderStage { get { return mRenderStage; } }
	public Vector2 RenderStageCenter { get { return mRenderStageCenter; } }
	public LayerMask UnitCollisionMask { get { return mUnitCollisionMask; } }
	
	// For single player
	public int SoloPlayerID { get { return mSoloPlayerID; } }

	// For coop
	public int CoopPlayerID { get { return mCoopPlayerID; } }

	// Players that the actor can control
	public List<FPlayer> ControlPlayers { get { return mControlPlayers; } }

	public List<FPlayer> PotentialControlPlayers { get { return mPotentialControlPlayers; } }

	// For single player
	public FUnit SoloUnit
	{
		get
		{
			FPlayer soloPlayer = GetPlayer(mSoloPlayerID);
			if (soloPlayer == null)
				return null;
			return soloPlayer.ControlUnit;
		}
	}

	// For coop
	public FUnit CoopUnit
	{
		get
		{
			FPlayer coopPlayer = GetPlayer(mCoopPlayerID);
			if (coopPlayer == null)
				return null;
			return coopPlayer.ControlUnit;
		}
	}

	
	public List<FUnit> ControlUnits { get { return mControlUnits; } }
	public List<FUnit> MainUnits { get { return mMainUnits; } }
	public List<int> MainUnitsAsInts { get { return mMainUnitsAsInts; } }

	/// <summary>
	/// Assignments are ignored; only the stored flag is read back.
	/// </summary>
	public bool TilePassabilityShown { get { return mTilePassabilityShown; } set {} }

	public bool GameMaybeOver
	{
		// Always false here.
		get { return false; }
	}
	
	public bool IsActive { get { return true; } }

	public bool GameStarted { get { return mGameStarted; } }

	public FPlayerStartParams StartParams { get { return mStartParams; } }

	public FCameraHelper SoloCamera { get { return mSoloCamera; } }
	
	public List<FCameraHelper> CoopCameras { get { return mCoopCameras; } }
	
	public bool CoopCamerasActive { get; protected set; }

	public Camera DefaultCamera
	{
		get { return GetDefaultCamera(); }
	}

	public List<FRoom> Rooms { get { return mRooms; } }

	public FWorldTouchableInterface TouchInterface { get { return mTouchInterface; } }

	public FWorld.GameState State { get { return mState; } }
	public bool Paused { get { return mState == GameState.PAUSED; } }
	public bool PausedWithUI { get; protected set; }
	
	public bool Active { get { return !GameOver; } }

	public bool GameOver { get; protected set; }
	
	public bool ReceivedGameEndResult { get; protected set; }

	public bool StartingMap { get; protected set; }

	public int VisFrame { get { return mVisFrame; } }

	public List<FPlayer> Players { get { return mPlayers; } }

	public int NumberPlayers { get { return mPlayers.Count; } }

	public Dictionary<int, FUnit> Units { get { return mUnits; } }

	/// <summary>
	/// Linear search of pending removal IDs; a null unit returns false.
	/// </summary>
	public bool IsUnitQueuedForRemoval(FUnit u)
	{
		return u != null && mUnitsToRemove.Contains(u.ID);
	}

	public List<FUnit> SelectedUnits { get { return mSelectedUnits; } }
	public List<FPlayer> SelectedPlayers { get { return mSelectedPlayers; } }

	public float ResourceFlyoffMoveDuration { get { return 0.2f; } }
	public float ResourceFlyoffHoldDuration { get { return 0.45f; } }
	
	static public event System.Action<FUnit,FProtoUnit,int> InventoryChanged;
	
	static public event System.Action<FWorld> GlobalOnVisWorldDestroy;

	public FPather Pather { get { return mPather; } }

	public List<FMapMarker> MapMarkers { get { return mMapMarkers; } }

	public FTriggerManager Triggers { get; protected set; }

	/// <summary>
	/// Post-increment, so the first ID handed out is 0 and each call returns a new value.
	/// </summary>
	public int GetNextBuffInstanceID()
	{
		return mNextBuffInstanceID++;
	}

	/// <summary>
	/// The setter discards its value; the set keeps its identity and callers change it in place.
	/// </summary>
	public HashSet<string> Keywords { get { return mKeywords; } protected set {} }

	public HashSet<System.Guid> RemovedUnitsToSave { get; protected set; }

	public FTile[][] TileMap { get { return mTileMap; } }

	public Dictionary<string, FWorldTimer> Timers { get { return mTimers; } }

	public FWorld.BuddyModes BuddyMode { get; protected set; }

	public bool InitComplete { get; protected set; }

	public bool IsHighlightingLoot { get; protected set; }

	public HashSet<FDungeonMapMarker> DungeonMapMarkers { get; protected set; } = new HashSet<FDungeonMapMarker>();
	
	protected int mNextProjectileID = 1000000;
	
	public List<string> DebugUnitStrings = new List<string>();
	
	
	/// <summary>
	/// Interlocked makes the count change atomic; together with the finalizer it counts instances
	/// not yet reclaimed by the garbage collector, not live GameObjects.
	/// </summary>
	public FWorld()
	{
		Interlocked.Increment(ref FWorld.ActiveInstanceCount);
		
		mNextCommandID = 0;
		
		mNextUnitID = 0;
		
		RemovedUnitsToSave = new HashSet<System.Guid>();
	}

	~FWorld()
	{
		Interlocked.Decrement(ref FWorld.ActiveInstanceCount);
	}
	
	void Awake()
	{
		// Units are hit-tested on both the Unit and UnitLoose layers, joined with a bitwise OR.
		mUnitCollisionMask = (LayerMask)(FPhysicsLayers.GetLayerMask(Layers.Unit) | FPhysicsLayers.GetLayerMask(Layers.UnitLoose));
	}
	
	// Use this for initialization
	void Start()
	{
		StartCoroutine(DoEndOfFrame());
	}
	
	/// <summary>
	/// Returns the value from before the increment, so the first call gives 0, then 1, and so on.
	/// </summary>
	public int GetNextActionID()
	{
		mNextActionID++;
		return mNextActionID - 1;
	}

	/// <summary>
	/// LoadMap does not reset this counter, so room IDs keep counting up from earlier loads.
	/// </summary>
	public int GetNextRoomID()
	{
		mNextRoomID++;
		return mNextRoomID - 1;
	}

	List<FUnit> mTempUnitsToUpdate = new List<FUnit>();

	/// <summary>
	/// Does nothing without a ProtoWorld. The unit ID counter and timers are reset and the room
	/// list is rebuilt in prototype order. By default the start room is the first room named
	/// ProtoWorld.StartRoom. The start params can override it: a spawn zone only records the zone
	/// name, an entry point picks every room that has that entry, and an override spawn point picks
	/// the room containing it. Later matches win. For example, with rooms A, B and C, StartRoom
	/// "B", and entry "door" in C, the start room becomes B and then C.
	/// </summary>
	public void LoadMap(FPlayerStartParams startParams = null)
	{
		if (ProtoWorld == null)
			return;
		
		mNextUnitID = 0;

		mStartParams = startParams;
		mTimers.Clear();

		mRooms.Clear();
		for (int i = 0; i < ProtoWorld.ProtoRooms.Count; ++i)
		{
			FProtoRoom roomProto = ProtoWorld.ProtoRooms[i];

			FRoom room = FRoom.Allocate(roomProto.Name);
			room.Create(roomProto, this, GetNextRoomID());
			mRooms.Add(room);

			// Applies only while no start room is set, so a room chosen by the params at an
			// earlier index is not replaced by name.
			if (mStartRoom == null && roomProto.Name == ProtoWorld.StartRoom)
				mStartRoom = room;

			if (startParams != null)
			{
				// The spawn zone takes precedence over the entry point and spawn point; the room
				// is left unchanged and CreateControlUnits places units from the zone instead.
				if (!string.IsNullOrEmpty(startParams.SpawnZone))
				{
					mStartZoneName = startParams.SpawnZone;
				}
				else if (!string.IsNullOrEmpty(startParams.EntryPoint))
				{
					// Checked for every room, so if several rooms define the entry, the last one
					// wins.
					if (roomProto.EntryDatas.FirstOrDefault(e => e.Name == startParams.EntryPoint) != null)
						mStartRoom = room;
				}
				else if (startParams.OverrideSpawnPoint != FPoint2.invalid && room.ContainsFPoint(startParams.OverrideSpawnPoint))
				{
					mStartRoom = room;
				}
			}
		}

		// Falls back to the first room when nothing matched; with no rooms it stays null.
		if (mStartRoom == null && mRooms != null && mRooms.Count > 0)
			mStartRoom = mRooms[0];
	}

	/// <summary>
	/// Reads this world's save by ProtoWorld name from the current campaign; with no save, campaign
	/// or world entry, rooms keep their freshly built state.
	/// </summary>
	public void LoadMapSaveData(FPlayerStartParams startParams = null)
	{
		if (ProtoWorld == null)
			return;

		FFateSaveGame save = FFateSaveGameManager.CurrentGame;
		FFateSaveGameCampaign camp = null;
		FFateSaveGameWorld worldSave = null;
		if (save != null)
		{
			camp = save.Campaign;
			if (camp != null)
			{
				worldSave = camp.GetWorldSave(ProtoWorld.Name);
			}
		}

		if (worldSave != null)
		{
			foreach (FFateSaveGameWorldTimer timerSave in worldSave.Timers)
			{
				if (timerSave != null)
				{
					// Timers are keyed by name; Dictionary.Add throws on a name already present,
					// so this relies on LoadMap having cleared mTimers first.
					FWorldTimer t = timerSave.ToWorldTimer();
					if (t != null)
						mTimers.Add(t.Name, t);
				}
			}
		}

		for (int i = 0; i < ProtoWorld.ProtoRooms.Count; ++i)
		{
			FProtoRoom roomProto = ProtoWorld.ProtoRooms[i];
			// Rooms are matched by name against those LoadMap created; a prototype with no built
			// room is skipped.
			FRoom room = GetRoomForName(roomProto.Name);

			if (room == null)
				continue;

			if (worldSave != null && worldSave.RoomStates != null)
			{
				// Rooms with no saved state keep their prototype state.
				FFateSaveGameRoom roomSave = worldSave.RoomStates.Get(roomProto.Name, null);
				if (roomSave != null)
				{
					room.UpdateFromSave(roomSave);
				}
			}
		}
	}

	/// <summary>
	/// Calls to this method are kept only where the UNITY_EDITOR symbol is defined.
	/// </summary>
	[System.Diagnostics.Conditional ("UNITY_EDITOR")]
	protected void CheckMapIntegrity()
	{
	}

	[System.Diagnostics.Conditional ("UNITY_EDITOR")]
	protected void CheckUniqueNames(string tagName)
	{
	}

	/// <summary>
	/// Players go in with IDs 0 to 3 in list order, so mPlayers[mSoloPlayerID] and
	/// mPlayers[mCoopPlayerID] below are players 1 and 3. The world and bot players get no Rewired
	/// input player.
	/// </summary>
	protected void CreatePlayers()
	{
		FPlayer worldPlayer = new FPlayer(this, 0, null);
		worldPlayer.Setup("World", FPlayer.Types.World);
		mPlayers.Add(worldPlayer);

		FPlayer humanPlayerA = new FPlayer(this, 1, FInputManager.RewiredPlayerForHumanPlayerA);
		humanPlayerA.Setup("Player1", FPlayer.Types.Human);
		mPlayers.Add(humanPlayerA);
		mSoloPlayerID = 1;

		FPlayer botPlayer = new FPlayer(this, 2, null);
		botPlayer.Setup("Player2", FPlayer.Types.Bot);
		mPlayers.Add(botPlayer);

		FPlayer humanPlayerB = new FPlayer(this, 3, FInputManager.RewiredPlayerForHumanPlayerB);
		humanPlayerB.Setup("Player3", FPlayer.Types.Bot);
		mPlayers.Add(humanPlayerB);
		mCoopPlayerID = 3;
		
		// Covers all 16 ordered pairs, self included. Each call sets only the first player's view
		// of the second, so both orders are needed. Afterwards the world player is neutral to
		// everyone and all other pairs are enemies.
		for (int i = 0; i < mPlayers.Count; ++i)
		{
			for (int j = 0; j < mPlayers.Count; ++j)
			{
				SetupSimpleAlliance(mPlayers[i], mPlayers[j]);
			}
		}

		// Overrides the default enemy relation in both directions so the solo player (1) and coop
		// player (3) are allies, while each stays an enemy of the bot (2).
		mPlayers[mSoloPlayerID].SetAlliance(mCoopPlayerID, FPlayer.Alliances.Ally);
		mPlayers[mCoopPlayerID].SetAlliance(mSoloPlayerID, FPlayer.Alliances.Ally);

		mPlayers[mSoloPlayerID].CreateAttackDummies(botPlayer);
		mPlayers[mCoopPlayerID].CreateAttackDummies(botPlayer);

		// Has to follow the alliance setup, because the potential control list is built from
		// IsAlly results.
		SyncControlPlayers();

		mUpdateCamerasBeforeUnits = true;
	}

	/// <summary>
	/// Rebuilds both lists from scratch and sets IsControlPlayer on every player. Human players
	/// become control players. The second pass adds any other player a control player reports as an
	/// ally, and the Contains check keeps each player in the list once. SyncControlUnits then runs
	/// on the new lists.
	/// </summary>
	protected void SyncControlPlayers()
	{
		mControlPlayers.Clear();
		mPotentialControlPlayers.Clear();

		for (int i = 0; i < mPlayers.Count; ++i)
		{
			if (mPlayers[i].IsHuman)
			{
				mControlPlayers.Add(mPlayers[i]);
				mPlayers[i].IsControlPlayer = true;
				mPotentialControlPlayers.Add(mPlayers[i]);
			}
			else
			{
				mPlayers[i].IsControlPlayer = false;
			}
		}

		for (int i = 0; i < mControlPlayers.Count; ++i)
		{
			for (int j = 0; j < mPlayers.Count; ++j)
			{
				if (!mPotentialControlPlayers.Contains(mPlayers[j]) && mControlPlayers[i].IsAlly(mPlayers[j]))
				{
					mPotentialControlPlayers.Add(mPlayers[j]);
				}
			}
		}

		SyncControlUnits();
	}

	/// <summary>
	/// True as soon as any control player reports the ID as an ally; with no control players it
	/// returns false.
	/// </summary>
	public bool IsAlliedWithControlPlayers(int playerID)
	{
		for (int i = 0; i < ControlPlayers.Count; ++i)
		{
			if (mControlPlayers[i].IsAlly(playerID))
				return true;
		}
		return false;
	}

	// This will work ok, as long as we don't support alliances between neutrals
	protected void SetupSimpleAlliance(FPlayer a, FPlayer b)
	{
		if (a.ID == b.ID)
		{
			a.SetAlliance(b.ID, FPlayer.Alliances.Self);
		}
		else if (a.IsWorld || b.IsWorld)
		{
			a.SetAlliance(b.ID, FPlayer.Alliances.Neutral);
		}
		else
		{
			a.SetAlliance(b.ID, FPlayer.Alliances.Enemy);
		}
	}

	/// <summary>
	/// Returns false if the player IDs are unset, either player is missing, or either unit cannot
	/// be created. Save data, when present, supplies the unit names, inventory capacity and buddy
	/// mode. The start position defaults to cCameraStartPosition. A spawn zone's random tile comes
	/// first; without a zone name, the entry point or the world start is used. The saved position
	/// applies only if a save exists, neither a zone nor an entry point was used, and the save is
	/// for this world.
	/// </summary>
	protected bool CreateControlUnits()
	{
		if (mSoloPlayerID < 0 || mCoopPlayerID < 0)
			return false;

		FPlayer soloPlayer = GetPlayer(mSoloPlayerID);
		FPlayer coopPlayer = GetPlayer(mCoopPlayerID);

		if (soloPlayer == null || coopPlayer == null)
			return false;

		string soloProtoUnitName = string.Empty;
		string coopProtoUnitName = string.Empty;

		FFateSaveGame save = FFateSaveGameManager.CurrentGame;
		FFateSaveGamePlayer playerSave = null;

		if (save != null)
		{
			FFateSaveGameCampaign camp = save.Campaign;
			playerSave = save.Player;

			if (playerSave != null)
			{
				soloProtoUnitName = playerSave.ControlUnit;
				coopProtoUnitName = playerSave.BuddyUnit;
				FApp.InventoryCapacity = playerSave.InventoryCapacity;
				BuddyMode = playerSave.BuddyMode;
			}
		}

		// Record the explicit start point, if specified, vs the default or save game
		Vector3 startPosition = new Vector3(cCameraStartPosition.x, cCameraStartPosition.y, 0);
		bool useStartPosition = false;
		FZone startZone = null;
		// -1 is a "no facing chosen" value; CreateControlUnit turns it into UpRight.
		FAnim2DEntry.AnimFacing startFacing = (FAnim2DEntry.AnimFacing)(-1);

		if (save != null)
		{
			useStartPosition = true;
		}

		if (!string.IsNullOrEmpty(mStartZoneName))
		{
			startZone = GetZone(mStartZoneName);
			if (startZone != null)
			{
				// Tile x and z map to world x and z, with y set to 0.
				FPoint2 randomTile = startZone.GetRandomTile();
				startPosition = new Vector3(randomTile.x, 0, randomTile.z);
				useStartPosition = false;
				startFacing = startZone.SpawnFacing;
			}
		}
		else if (ProtoWorld != null && mStartRoom != null)
		{
			// Used when no spawn zone name is set; a matching entry point in the start room
			// replaces it and turns off the saved position.
			FPoint2 worldStart = new FPoint2(ProtoWorld.Start.x, ProtoWorld.Start.z);
			if (mStartParams != null && !string.IsNullOrEmpty(mStartParams.EntryPoint))
			{
				FEntryData entry = mStartRoom.ProtoRoom.EntryDatas.FirstOrDefault(e => e.Name == mStartParams.EntryPoint);
				if (entry != null)
				{
					worldStart = entry.Position;
					useStartPosition = false;
				}
			}

			startPosition = new Vector3(worldStart.x, 0, worldStart.z);
		}

		bool haveSoloProtoName = false;
		// These literal names are replaced by the initial character from PlayerCharacterManager
		// when one exists, and then by a matching saved unit. The coop default is looked up with
		// cPlayerIDBot.
		string soloContinuationProtoName = "Hopper";
		bool haveCoopProtoName = false;
		string coopContinuationProtoName = "Joyce";

		FProtoPlayerCharacter soloCharacter = FMeta.PlayerCharacterManager.GetInitialPlayer(cPlayerIDHumanA);
		if (soloCharacter != null)
			soloContinuationProtoName = soloCharacter.ProtoUnitName;

		FProtoPlayerCharacter coopCharacter = FMeta.PlayerCharacterManager.GetInitialPlayer(cPlayerIDBot);
		if (coopCharacter != null)
			coopContinuationProtoName = coopCharacter.ProtoUnitName;

		// For example, a save from a different world turns this off, so the units use the zone,
		// entry or world start instead of saved coordinates.
		useStartPosition = useStartPosition && save != null && save.WorldIs(ProtoWorld.Name);

		FFateSaveGameUnit soloUnitToCreate = null;
		FFateSaveGameUnit coopUnitToCreate = null;
		if (playerSave != null && playerSave.PlayerUnits != null)
		{
			// The have* flags are never set in this loop, so if several saved units share the
			// control or buddy name, the last one wins.
			foreach (FFateSaveGameUnit unit in playerSave.PlayerUnits)
			{
				if (!haveSoloProtoName && unit.ProtoUnitName == playerSave.ControlUnit)
				{
					soloUnitToCreate = unit;
					if (useStartPosition)
					{
						startPosition = unit.SimPosition;
					}
					soloContinuationProtoName = unit.ProtoUnitName;
				}

				if (!haveCoopProtoName && unit.ProtoUnitName == playerSave.BuddyUnit)
				{
					coopUnitToCreate = unit;
					coopContinuationProtoName = unit.ProtoUnitName;
				}
			}
		}

		// Both units are created at cOffWorldPosition with saved positions disabled and are moved
		// to their real positions afterwards by SetSimPosition.
		FUnit soloUnit = CreateControlUnit(soloPlayer.Name, soloContinuationProtoName, false, cOffWorldPosition, startFacing, save, soloUnitToCreate, false);
		FUnit coopUnit = CreateControlUnit(coopPlayer.Name, coopContinuationProtoName, false, cOffWorldPosition, startFacing, save, coopUnitToCreate, false);

		if (soloUnit == null)
			return false;

		soloPlayer.SetControlUnit(soloUnit, true);
		soloUnit.SwitchUnitAI("ControlUnit");
		soloUnit.SetSimPosition(startPosition, true, false);

		Vector3 buddyStart = startPosition;
		// The buddy is first tried on a random zone tile other than the solo tile, then on the
		// nearest open tile to the solo unit, excluding that tile. A saved buddy position
		// overrides both when saved positions apply.
		FPoint2 soloTile = SimToTile(startPosition);
		bool buddySafe = false;

		List<FPoint2> existingTiles = new List<FPoint2>();
		existingTiles.Add(soloTile);

		if (startZone != null)
		{
			FPoint2? potentialStartTile = startZone.GetRandomTile(existingTiles);
			if (potentialStartTile.HasValue)
			{
				buddySafe = true;
				buddyStart = new Vector3(potentialStartTile.Value.x, 0, potentialStartTile.Value.z);
			}
		}

		if (!buddySafe)
		{
			FTile safeBuddyStart = GetClosestOpenTile(soloTile, false, null, false, false, existingTiles);
			if (safeBuddyStart != null)
				buddyStart = new Vector3(safeBuddyStart.Position.x, 0, safeBuddyStart.Position.z);
		}

		if (coopUnitToCreate != null && useStartPosition)
		{
			buddyStart = coopUnitToCreate.SimPosition;
		}

		if (coopUnit == null)
			return false;

		coopUnit.SetPlayer(coopPlayer, true);
		coopPlayer.SetControlUnit(coopUnit, true);
		// In co-op the coop unit gets the player-controlled AI; otherwise it follows as the Buddy
		// AI.
		if (FApp.IsCoOp)
			coopUnit.SwitchUnitAI("ControlUnit");
		else
			coopUnit.SwitchUnitAI("Buddy");
		coopUnit.SetSimPosition(buddyStart, true, false);

		return true;
	}

	/// <summary>
	/// Without a saved unit, it builds a fresh unit from the named prototype and returns null if
	/// the name is unknown. With a saved unit, it needs a save game that has a campaign, or the
	/// result is null. It uses the saved or the given position depending on allowSavedPosition.
	/// forceProtoUnit passes protoUnitName so the saved unit is rebuilt as that prototype.
	/// </summary>
	protected FUnit CreateControlUnit(string playerName, string protoUnitName, bool forceProtoUnit, Vector3 position, FAnim2DEntry.AnimFacing facing, FFateSaveGame saveGame, FFateSaveGameUnit savedUnit, bool allowSavedPosition)
	{
		FUnit unit = null;

		if (facing == (FAnim2DEntry.AnimFacing)(-1))
			facing = FAnim2DEntry.AnimFacing.UpRight;

		if (savedUnit == null)
		{
			FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(protoUnitName);
			if (protoUnit == null)
				return null;

			unit = CreateUnit(protoUnit, playerName, position, facing, true);
		}
		else
		{
			if (saveGame != null && savedUnit != null)
			{
				if (saveGame.Campaign == null)
					return null;

				Vector3 startPosition;
				if (allowSavedPosition)
					startPosition = savedUnit.SimPosition;
				else
					startPosition = position;
				if (forceProtoUnit)
					unit = CreateUnit(savedUnit, playerName, startPosition, facing, true, protoUnitName);
				else
					unit = CreateUnit(savedUnit, playerName, startPosition, facing, true);
			}
		}

		return unit;
	}

	// Character selecting between playable character classes
	public string GetAutoUnlockedCharacter(string startCharacter, int abilityTag, List<string> excludeList)
	{
		if (FApp.PlayerMeta.UnlockedPlayerCharacters == null)
			return null;

		List<string> fullList = new List<string>();
		foreach (string proto in FApp.PlayerMeta.UnlockedPlayerCharacters)
		{
			if (excludeList == null || !excludeList.Contains(proto))
			{
				fullList.Add(proto);
			}
		}

		for (int i = 0; i < fullList.Count; ++i)
		{
			if (fullList[i] == startCharacter)
				continue;

			FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(fullList[i]);
			if (protoUnit == null)
				continue;

			if (protoUnit.IsTag(abilityTag))
				return fullList[i];
		}
		return null;
	}

	/// <summary>
	/// startIndex is the filtered-list position at the moment startCharacter is seen. Moving
	/// forward or back wraps around the ends: with [A,B,C], B forward gives C, C forward gives A,
	/// and A back gives C. An excluded start still gets a slot: with B excluded, startIndex is 1 in
	/// [A,C], and both directions give A. Returns null if the start is not unlocked or the filtered
	/// list is empty.
	/// </summary>
	public string GetNextUnlockedCharacter(string startCharacter, bool forward, List<string> excludeList)
	{
		if (FApp.PlayerMeta.UnlockedPlayerCharacters == null)
			return null;

		List<string> fullList = new List<string>();
		int startIndex = -1;
		foreach (string proto in FApp.PlayerMeta.UnlockedPlayerCharacters)
		{
			if (proto == startCharacter)
				startIndex = fullList.Count;

			if (excludeList == null || !excludeList.Contains(proto))
			{
				fullList.Add(proto);
			}
		}

		if (startIndex < 0 || fullList.Count <= 0)
			return null;

		int nextIndex = startIndex;

		if (forward)
		{
			nextIndex++;
			if (nextIndex >= fullList.Count)
				nextIndex = 0; //wrap around
		}
		else
		{
			nextIndex--;
			if (nextIndex < 0)
				nextIndex = fullList.Count - 1; //wrap around
		}

		return fullList[nextIndex];
	}

	/// <summary>
	/// The index refers to the full prototype character list, not the unlocked list; it must be in
	/// range 0 to Count-1. The name is returned only if it is unlocked, not excluded and not the
	/// current character; otherwise the result is null.
	/// </summary>
	public string GetCharacterByIndex(string startCharacter, int characterIndex, List<string> excludeList)
	{
		if (FApp.PlayerMeta == null)
			return null;

		if (FApp.PlayerMeta.UnlockedPlayerCharacters == null)
			return null;

		if (FMeta.PlayerCharacterManager == null)
			return null;

		if (FMeta.PlayerCharacterManager.ProtoPlayerCharacters == null)
			return null;

		if (FMeta.PlayerCharacterManager.ProtoPlayerCharacters.Count - 1 < characterIndex || characterIndex < 0)
			return null;

		string playerCharacterName = FMeta.PlayerCharacterManager.ProtoPlayerCharacters[characterIndex].Name;
		if (string.IsNullOrEmpty(playerCharacterName))
			return null;

		if (!FApp.PlayerMeta.UnlockedPlayerCharacters.Contains(playerCharacterName))
			return null;

		if (excludeList != null && excludeList.Contains(playerCharacterName))
			return null;

		if (startCharacter == playerCharacterName)
			return null;

		return playerCharacterName;
	}

	/// <summary>
	/// Needs an existing player that already has a control unit, and an unlocked unitName;
	/// otherwise nothing happens. The new unit is built from its prototype at the old unit's
	/// position and facing, with no save data.
	/// </summary>
	public void SetControlUnit(int playerID, string unitName, bool maintainStatus = true)
	{
		FPlayer player = GetPlayer(playerID);

		if (player == null)
			return;

		FUnit prevUnit = player.ControlUnit;
		if (prevUnit == null)
			return;

		if (FApp.PlayerMeta.UnlockedPlayerCharacters == null || !FApp.PlayerMeta.UnlockedPlayerCharacters.Contains(unitName))
			return;

		FUnit u = CreateControlUnit(player.Name, unitName, false, prevUnit.SimPosition, prevUnit.Facing, null, null, false);
		
		if (u == null)
			return;

		// These values are read from the old unit before the swap and the removal queue so they
		// can be carried over to the new unit.
		float oldHPPct = prevUnit.HitpointPercentage;
		FUnit rootedByUnit = FApp.World.GetUnit(prevUnit.RootedByUnitID);
		int oldUnitId = prevUnit.ID;
		float oldROFTimer = prevUnit.ROFTimer;
		int oldEnergy = prevUnit.Energy;
		
		player.SetControlUnit(u, false);
		
		if (player.Type == FPlayer.Types.Human)
			u.SwitchUnitAI("ControlUnit");
		else if (player.Type == FPlayer.Types.Bot)
			u.SwitchUnitAI("Buddy");
		
		QueueUnitForRemoval(prevUnit);
		
		if (maintainStatus)
		{
			// Keeps the health percentage rather than the raw value: 30 of 60 HP is 0.5, so on a
			// unit with 80 max HP it becomes 40.
			float newHP = u.MaximumHitpoints.Value * oldHPPct;
			u.SetHitpoints(newHP);
			
			if (rootedByUnit != null)
			{
				// The unit that rooted the old unit relinks the root by the old ID to the new
				// unit.
				rootedByUnit.SyncRootedUnit(oldUnitId, u);
			}
			
			prevUnit.TransferAllDOTs(u);
			
			u.ROFTimer = oldROFTimer;
			u.Energy = oldEnergy;
		}

		// The switch sound and particle effect play only once the world is loaded.
		if (FApp.World.IsLoaded)
		{
			u.PlaySoundSet("UICharacterSwitch", 1.0f);

			FImpactEffect switchParticleImpactEffect = FImpactEffectManager.GetImpactEffect("CharacterSwitch");

			if (switchParticleImpactEffect != null)
				switchParticleImpactEffect.SpawnOnTarget(u, u);
		}

		// Units targeting the old unit are pointed at the new one.
		FixupUnitsTargetedOnUnit(prevUnit, u);

		if (FApp.PlayerMeta != null)
			FApp.PlayerMeta.ResyncInventoryBuffs();
		
		if (FApp.PageWorld != null)
		{
			FApp.PageWorld.SyncPlayerPanels();
			FApp.PageWorld.UpdateHealthBars(-1, false);
		}
		player.PlayerController.ClearHintUnit();
	}
}
