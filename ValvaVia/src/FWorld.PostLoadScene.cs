using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using Rewired;

public partial class FWorld : MonoBehaviour, ISaveRef, FRootInputHandlerInterface
{
	public enum GameMode
	{
		Normal,
		Minecart
	}

	public enum GameDifficultyLevel
	{
		Easy = 0,
		Standard,
		Hard
	}

	public enum NeighborObstructType
	{
		None,
		Wall,
		BOUnit
	}

	public enum UnitCollisionResult
	{
		None,
		CollisionTerrain,
		CollisionUnit
	}

	public enum ActionEvents
	{
		None,
		KillShotOn,
		KillShotOff,
		Kill
	}

	[SaveEnum]
	public enum GameState
	{
		// Normal game mode running
		RUNNING,
		// Used when game is backgrounded but gaming logic should still run once a frame
		PAUSED,
		// Normal game mode but we don't tick all entities
		ANIM_PAUSED,
		// During paws, things can run so the hud can update for the final movement of exiting pause
		LOGIC_PAUSED
	}
	
	[SaveEnum]
	public enum BuddyModes
	{
		Follow,
		Stay,
		Unknown
	}
	
	/// <summary>
	/// Post-load setup for a scene; runs to completion in one frame, since the coroutine only
	/// yields via the final yield break.
	/// </summary>
	private IEnumerator DoPostLoadSceneA(FPlayerStartParams startParams)
	{
		// - HACK - to prevent dropping player on load
		ProtoWorld.PostSceneLoad();

		LoadMap(startParams);

		// Unsubscribe first so reloading a scene never leaves OnCoopChanged subscribed twice.
		FApp.CoopChangedEvent -= OnCoopChanged;
		FApp.CoopChangedEvent += OnCoopChanged;
		
		// Rendering scene
		mRenderStage = new FStage("VisWorld");
		mRenderStage.SetShouldSortByZ(true);
		Futile.AddStage(mRenderStage, false);
		mRenderStageCenter = Vector2.zero;

		PageVisWorld = new FPageWorld("PageVisWorld");
		PageVisWorld.LayoutPage();

		// Remove load page
		FApp.HUD.RemoveAllUIPagesExceptFor(FApp.HUD.PageLoad);
		FApp.HUD.PushPageUnder(PageVisWorld, FApp.HUD.PageLoad, false);

		// Update dialogue progress
		FApp.ConversationManager.ResetDialogueProgressFromSave();
		FApp.CinematicManager.ResetCinematicProgressFromSave();
		
		
		// Create batches
		CreateTiles();
		
		// After Map model has been populated from proto, load save data (reads objective status)
		LoadMapSaveData();
		
		mPather = new FPather(this);
		mPather.SetStopRange(0);
		
		// Units
		CreatePlayers();
		FindLevelObjects();
		
		// BOTH solo and coop now need to execute on a delay
		mUpdateCamerasBeforeUnits = false;
		
		InitCameraSolo();
		InitCameraCoop();

		// set up doors properly (need to check for locked state, and the initial animation frame)
		foreach(var room in mRooms)
		{
			room.PostInit();
		}
		
		// Front after objects loaded
		CreateControlUnits();
		
		// skip camera interpolation on load
		if(!FApp.IsCoOp)
		{
			UpdateSoloCamera(0);
		}
		else
		{
			OnCoopChanged(true);
		}
		
		// Load triggers AFTER objects are loaded (in case we want to trigger on those)
		XmlElement root = null;
		if(ProtoWorld != null && !string.IsNullOrEmpty(ProtoWorld.TriggerFile))
		{
			root = FUtil.LoadXmlAsset("Data/Triggers/" + ProtoWorld.TriggerFile);
		}
		else
		{
			root = FUtil.LoadXmlAsset("Data/Triggers/" + WorldName + "Triggers");
		}
		LoadTriggers(root);
		
		// Load logic chunk signals
		LoadLogicChunkSignals();
		
		// Now call OnWorldLoaded since Solo/Coop players have been imported
		PageVisWorld.OnWorldLoaded();
		
		// Start up a song if there is one
		PlayMusic();
		
		FFateSaveGame game = FFateSaveGameManager.CurrentGame;
		if(game != null)
		{
			FFateSaveGamePlayer saveData = game.Player;
			
			if(saveData != null && !string.IsNullOrEmpty(saveData.EscortUnit))
			{
				FUnit escortUnit = GetUnitByUniqueName(saveData.EscortUnit);
				if(escortUnit != null)
				{
					escortUnit.SwitchUnitAI("Buddy");
					escortUnit.Player.SetEscortUnit(escortUnit);
					if(FApp.PageWorld != null)
					{
						FApp.PageWorld.SyncPlayerPanels();
					}
					SyncControlUnits();
				}
			}
		}

		FPlayerQuestManager.QuestStartedAction += HandleQuestStarted;
		FPlayerQuestManager.QuestCompletedAction += HandleQuestCompleted;
		FPlayerQuestManager.QuestAbandonedAction += HandleQuestAbandoned;

		ShowQuestMarkers();
		
		mPostLoadSceneComplete = true;

		// First auto-save can happen no sooner than the configured minimum time after load.
		mAutoSaveTimer = FApp.RunningTimeTotal + FConfig.AutoSaveGameMinTime;

		// If we are restarting from NG+ death we want to lock that character right away
		// We need to wait until after values are set
		var unlockOneChar = false;
		if(startParams != null)
		{
			// Kill any character that should be inaccessible
			if(startParams.RestartFromNewGamePlusDeath == true &&
				startParams.NewGamePlusUnitsDestroyed != null)
			{
				foreach(var unitID in startParams.NewGamePlusUnitsDestroyed)
				{
					FUnit unit = null;
					if(SoloUnit != null && SoloUnit.ProtoUnitName == unitID)
					{
						unit = SoloUnit;
					}
					else if(CoopUnit != null && CoopUnit.ProtoUnitName == unitID)
					{
						unit = CoopUnit;
					}
					
					if(unit != null)
					{
						// Tagged before the switch so the destroyed unit is left out of the save
						// taken below.
						unit.AddTag(FSimTagManager.ExcludeFromSaveTagID);
						
						// Destroy the characters
						FApp.PageWorld.HandleCharacterSwitch(unit, true, startParams.NewGamePlusUnitsDestroyed);
					}
					unlockOneChar = true;
				}
				
				// Lock the characters who were destroyed
				foreach(var unitID in startParams.NewGamePlusUnitsDestroyed)
				{
					FApp.PlayerMeta.LockPlayerCharacter(unitID);
				}
			}
		
			// if we restart from continue make sure we set max health
			if(startParams.FromContinue == true)
			{
				if(this.SoloUnit != null)
				{
					// Heals by the full maximum, which the heal presumably caps, leaving the unit
					// at full health.
					this.SoloUnit.TakeHeal((int)this.SoloUnit.MaximumHitpoints.Value, false);
				}

				if(this.CoopUnit != null)
				{
					this.CoopUnit.TakeHeal((int)this.CoopUnit.MaximumHitpoints.Value, false);
				}
			}
		}
		
		// Clear the pending-save flag only after saving so a requested post-load save runs exactly
		// once.
		if(FApp.DoPostLoadSave || unlockOneChar || (startParams != null && startParams.ForceNew == true))
		{
			FFateSaveGameManager.SaveCurrentGame(-1);
			FApp.DoPostLoadSave = false;
		}
		
		if(FApp.PlayerMeta != null)
		{
			FApp.PlayerMeta.PostSceneLoad();
		}

		RegisterUserEvents();

		// Post init to get orientations correct
		UpdateInternal();
		
		foreach(var unit in mUnits.Values)
		{
			unit.UpdateRoomColoring(true);
		}
		
		// Outside coop, make sure the coop unit is alive
		if(FApp.IsCoOp == false && FApp.World.CoopUnit != null)
		{
			if(FApp.World.CoopUnit.IsAliveAndWell == false)
			{
				FApp.World.CoopUnit.DoRevive();
			}
		}

		yield break;
	}
}
