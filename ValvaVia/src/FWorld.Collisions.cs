using System;
using System.Collections.Generic;
using UnityEngine;

public partial class FWorld : MonoBehaviour, ISaveRef, FRootInputHandlerInterface
{
	// Sizes of one tile in vis (screen) units: a tile is drawn as a 64x32 pixel diamond at 64
	// pixels per unit.
	public const float cHalfTileWidth = 0.5f;
	public const float cHalfTileHeight = 0.25f;
	public const float cTileHeight = cHalfTileHeight * 2.0f;

	// cVisToSimOffset is always the negation of cSimToVisOffset, so VisToSim undoes SimToVis.
	public static readonly Vector2 cSimToVisOffset = new Vector2(0.0f, 0.0f);
	public static readonly Vector2 cVisToSimOffset = new Vector2(-cSimToVisOffset.x, -cSimToVisOffset.y);

	// Cameras start here, in front of the scene (z = -10, as ClampCameraPos uses).
	public static readonly Vector3 cCameraStartPosition = new Vector3(0.0f, 0.0f, -10.0f);

	// Sim position far outside any map, for units created before they are placed.
	public static readonly Vector3 cOffWorldPosition = new Vector3(-1000.0f, 0.0f, -1000.0f);

	// Render queue given to ground-layer materials so they draw before the sprites.
	public const int cTerrainRenderQueue = 2000;

	public const float cGameSpeedMinimum = 0.1f;
	public const float cGameSpeedMaximum = 10.0f;

	// Orphaned attachments are destroyed only once more than this many are queued.
	public const int cOrphanedAttachmentLimit = 32;

	// Names of the game state variables that hold the difficulty level and its multipliers.
	public const string cDifficultyLevel = "DifficultyLevel";
	public const string cDifficultyLevelHealthMultiplier = "DifficultyLevelHealthMultiplier";
	public const string cDifficultyLevelDamageMultiplier = "DifficultyLevelDamageMultiplier";

	/// <summary>
	/// Camera IDs for PanCameraToUnit: the solo camera follows human player A, the coop camera
	/// human player B.
	/// </summary>
	public static class CameraTargetType
	{
		public const int Solo = cPlayerIDHumanA;
		public const int Coop = cPlayerIDHumanB;
	}

	/// <summary>
	/// Number of FWorld objects alive, kept by the constructor and the finalizer.
	/// </summary>
	public static int ActiveInstanceCount;

	protected HashSet<FUnit> mScratchpadResultsSet = new HashSet<FUnit>();

	/// <summary>
	/// True once the scene has finished its post-load setup.
	/// </summary>
	public bool IsLoaded { get { return mPostLoadSceneComplete; } }

	/// <summary>
	/// True between the dungeon map camera's cull and the end of its render.
	/// </summary>
	public bool IsRenderingDungeonMapCamera { get; protected set; }

	#region Tiles
	public static Vector3 TileCenterToVis(int tileX, int tileZ)
	{
		return SimToVis(TileCenterToSim(tileX, tileZ));
	}

	/// <summary>
	/// The quadrant is the half-tile square the position lies in: x and z are 0 for the lower half
	/// of the tile on that axis and 1 for the upper half.
	/// </summary>
	public static FPoint2 GetTileQuadrant(Vector3 simPos)
	{
		FPoint2 tile = SimToTile(simPos);
		return new FPoint2((simPos.x - tile.x) >= 0.5f ? 1 : 0, (simPos.z - tile.z) >= 0.5f ? 1 : 0);
	}

	/// <summary>
	/// Quadrant space counts half tiles, so neighbouring quadrants differ by exactly one.
	/// </summary>
	public static FPoint2 ToQuadrantSpaceForDirectionCalculations(FPoint2 tile, FPoint2 quadrant)
	{
		return new FPoint2(tile.x * 2 + quadrant.x, tile.z * 2 + quadrant.z);
	}

	public bool CheckTileTerrainPassability(FPoint2 tilePos)
	{
		FTile tile = GetTile(tilePos);
		if (tile == null)
		{
			return false;
		}
		return tile.TerrainPassable && !tile.BlockedByWall;
	}

	/// <summary>
	/// The tile must be open terrain with no obstructing unit on it. The unit itself, the target
	/// unit and units matching ignoreUnitPredicate never block; nor, as in the unit's path search
	/// (FUnitActionMove.GetIgnoreUnits), do the main units, unless the unit is a mob or an escort
	/// outside the player's control.
	/// </summary>
	public bool CheckTilePassability(FPoint2 tilePos, FUnit unit, FUnit targetUnit, Predicate<FUnit> ignoreUnitPredicate)
	{
		if (!CheckTileTerrainPassability(tilePos))
		{
			return false;
		}

		bool ignoreMainUnits = unit != null && !unit.IsTag(FSimTagManager.MobTagID) && (unit.IsAPlayerControlUnit() || !unit.IsTag(FSimTagManager.EscortUnitTagID));
		List<FUnit> units = GetTile(tilePos).Units;
		for (int i = 0; i < units.Count; i++)
		{
			if (IsUnitBlockingFor(units[i], unit, targetUnit, ignoreUnitPredicate) && !(ignoreMainUnits && mMainUnits.Contains(units[i])))
			{
				return false;
			}
		}
		return true;
	}

	public bool CheckTileQuadrantPassability(Vector3 simPos, FUnit unit, FUnit targetUnit, Predicate<FUnit> ignoreUnitPredicate)
	{
		FPoint2 quadrant = GetTileQuadrant(simPos);
		return CheckTileQuadrantPassability(SimToTile(simPos), unit, targetUnit, ignoreUnitPredicate, quadrant.x == 1, quadrant.z == 1);
	}

	/// <summary>
	/// The quadrant's tile must be open terrain, and no obstructing unit on this tile or its
	/// neighbours may reach into the quadrant with its obstruction radius.
	/// </summary>
	public bool CheckTileQuadrantPassability(FPoint2 tilePos, FUnit unit, FUnit targetUnit, Predicate<FUnit> ignoreUnitPredicate, bool xQuad, bool zQuad)
	{
		if (!CheckTileTerrainPassability(tilePos))
		{
			return false;
		}

		Rect quadrantRect = new Rect(xQuad ? (tilePos.x + 0.5f) : tilePos.x, zQuad ? (tilePos.z + 0.5f) : tilePos.z, 0.5f, 0.5f);
		for (int z = tilePos.z - 1; z <= tilePos.z + 1; z++)
		{
			for (int x = tilePos.x - 1; x <= tilePos.x + 1; x++)
			{
				FTile tile = GetTile(x, z);
				if (tile == null)
				{
					continue;
				}

				List<FUnit> units = tile.Units;
				for (int i = 0; i < units.Count; i++)
				{
					FUnit other = units[i];
					if (IsUnitBlockingFor(other, unit, targetUnit, ignoreUnitPredicate) &&
						Dist2D.PointAABB(other.SimPosition, quadrantRect) < other.GetObstructionRadius())
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	protected bool IsUnitBlockingFor(FUnit other, FUnit unit, FUnit targetUnit, Predicate<FUnit> ignoreUnitPredicate)
	{
		if (other == null || other == unit || other == targetUnit)
		{
			return false;
		}
		if (ignoreUnitPredicate != null && ignoreUnitPredicate(other))
		{
			return false;
		}
		return other.Obstructs;
	}

	/// <summary>
	/// Gibs pass anything but walls and obstructing living units; outside the map nothing passes.
	/// </summary>
	public bool IsPassableToGib(Vector3 simPos)
	{
		FTile tile = GetTile(simPos);
		if (tile == null)
		{
			return false;
		}
		return tile.IsPassableToGib();
	}

	/// <summary>
	/// A gib lands on a tile with a visible floor; elsewhere it falls behind the floor.
	/// </summary>
	public bool IsTileFloorForGib(Vector3 simPos)
	{
		FTile tile = GetTile(simPos);
		if (tile == null || tile.ProtoTile == null)
		{
			return false;
		}
		return tile.ProtoTile.Visible;
	}
	#endregion

	#region Collisions
	/// <summary>
	/// Tests the segment between two positions, shortened by startRadius at its start and by
	/// endRadius at its end, against the tiles it crosses. Tiles are tested from the start onwards
	/// and the first hit is returned: an impassable tile (only walls when wallsOnly is set), or,
	/// with checkUnits, an obstructing unit that the segment passes through and that is not in
	/// ignoreUnits. Returns true on a hit.
	/// </summary>
	public bool CheckForCollision(Vector3 startPos, Vector3 endPos, float startRadius, float endRadius, bool checkUnits, bool wallsOnly, List<FUnit> ignoreUnits, out FTile collisionTile, out int collisionUnitID)
	{
		collisionTile = null;
		collisionUnitID = -1;

		Vector3 delta = endPos - startPos;
		delta.y = 0.0f;
		float length = delta.magnitude;
		if (length > startRadius + endRadius)
		{
			Vector3 dir = delta / length;
			startPos += dir * startRadius;
			endPos -= dir * endRadius;
		}

		List<FTile> tiles = FListPool<FTile>.Get();
		try
		{
			FTileHelper.GetLineSegmentTiles(this, startPos, endPos, tiles);
			Vector3 sortFrom = startPos;
			tiles.Sort((a, b) => Dist2D.PointPoint(sortFrom, TileCenterToSim(a.Position.x, a.Position.z)).CompareTo(Dist2D.PointPoint(sortFrom, TileCenterToSim(b.Position.x, b.Position.z))));

			for (int i = 0; i < tiles.Count; i++)
			{
				FTile tile = tiles[i];
				bool terrainBlocks = !tile.TerrainPassable || tile.BlockedByWall;
				if (wallsOnly)
				{
					terrainBlocks = (tile.Wall && !tile.TerrainPassable) || tile.BlockedByWall;
				}
				if (terrainBlocks)
				{
					collisionTile = tile;
					return true;
				}

				if (!checkUnits)
				{
					continue;
				}
				List<FUnit> units = tile.Units;
				for (int j = 0; j < units.Count; j++)
				{
					FUnit unit = units[j];
					if (unit == null || !unit.Obstructs || (ignoreUnits != null && ignoreUnits.Contains(unit)))
					{
						continue;
					}
					if (Dist2D.PointSegment(unit.SimPosition, startPos, endPos) < unit.GetObstructionRadius())
					{
						collisionTile = tile;
						collisionUnitID = unit.ID;
						return true;
					}
				}
			}
		}
		finally
		{
			FListPool<FTile>.Release(tiles);
		}
		return false;
	}

	/// <summary>
	/// Sweeps the unit from startPos to endPos without moving it. With checkTerrain, any impassable
	/// tile along the way (other than the start tile) gives CollisionTerrain. Otherwise every
	/// obstructing unit ahead of the sweep that it would touch, counting both obstruction radii
	/// plus radius, is added to collisionUnits and CollisionUnit is returned. stopAtFirstUnit ends
	/// the search at the first such unit.
	/// </summary>
	public UnitCollisionResult ProjectForCollisions(FUnitAction action, FUnit unit, Vector3 startPos, Vector3 endPos, float radius, bool checkTerrain, List<FUnit> collisionUnits, Predicate<FUnit> ignoreUnitPredicate = null, bool stopAtFirstUnit = false)
	{
		if (checkTerrain)
		{
			List<FTile> tiles = FListPool<FTile>.Get();
			try
			{
				FPoint2 startTile = SimToTile(startPos);
				FTileHelper.GetLineSegmentTiles(this, startPos, endPos, tiles);
				for (int i = 0; i < tiles.Count; i++)
				{
					if (tiles[i].Position != startTile && (!tiles[i].TerrainPassable || tiles[i].BlockedByWall))
					{
						return UnitCollisionResult.CollisionTerrain;
					}
				}
				// Leaving the map counts as hitting terrain.
				if (GetTile(endPos) == null)
				{
					return UnitCollisionResult.CollisionTerrain;
				}
			}
			finally
			{
				FListPool<FTile>.Release(tiles);
			}
		}

		UnitCollisionResult result = UnitCollisionResult.None;
		float unitRadius = (unit != null) ? unit.GetObstructionRadius() : 0.0f;
		float moveX = endPos.x - startPos.x;
		float moveZ = endPos.z - startPos.z;
		foreach (FUnit other in mUnits.Values)
		{
			if (other == null || other == unit || !other.Obstructs)
			{
				continue;
			}
			if (ignoreUnitPredicate != null && ignoreUnitPredicate(other))
			{
				continue;
			}
			// Only units ahead of the sweep count; those beside or behind the start are left alone.
			if ((other.SimPosition.x - startPos.x) * moveX + (other.SimPosition.z - startPos.z) * moveZ <= 0.0f)
			{
				continue;
			}
			if (Dist2D.PointSegment(other.SimPosition, startPos, endPos) >= other.GetObstructionRadius() + unitRadius + radius)
			{
				continue;
			}

			result = UnitCollisionResult.CollisionUnit;
			if (collisionUnits != null)
			{
				collisionUnits.Add(other);
			}
			if (stopAtFirstUnit)
			{
				break;
			}
		}
		return result;
	}
	#endregion

	#region Zones
	public void GetZonesForTile(FPoint2 tilePos, List<FZone> results)
	{
		for (int i = 0; i < mZones.Count; i++)
		{
			if (mZones[i].ContainsTile(tilePos))
			{
				results.Add(mZones[i]);
			}
		}
	}

	public void OnUnitEnterLoiterZone(FUnit unit, FZone zone, float followDistance)
	{
		if (unit == null || zone == null)
		{
			return;
		}
		unit.AddLoiterZone(zone, followDistance);
	}

	public void OnUnitExitLoiterZone(FUnit unit, FZone zone)
	{
		if (unit == null || zone == null)
		{
			return;
		}
		unit.RemoveLoiterZone(zone);
	}
	#endregion

	#region Timers
	/// <summary>
	/// A timer that already exists is replaced only when allowReset is set; otherwise the call
	/// fails and the running timer is kept.
	/// </summary>
	public bool CreateTimer(string name, float time, bool countDown, bool allowReset, bool showPanel, string panelTitle)
	{
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		if (mTimers.ContainsKey(name) && !allowReset)
		{
			return false;
		}
		mTimers[name] = new FWorldTimer(name, FApp.RunningTimeTotal, time, countDown, showPanel, panelTitle);
		return true;
	}

	public FWorldTimer GetTimer(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		return mTimers.Get(name, null);
	}

	public bool StartTimer(string name)
	{
		FWorldTimer timer = GetTimer(name);
		if (timer == null)
		{
			return false;
		}
		timer.Stopped = false;
		return true;
	}

	public bool StopTimer(string name)
	{
		FWorldTimer timer = GetTimer(name);
		if (timer == null)
		{
			return false;
		}
		timer.Stopped = true;
		return true;
	}
	#endregion

	#region Players
	public FUnit GetFirstControlUnit()
	{
		if (mControlUnits.Count == 0)
		{
			return null;
		}
		return mControlUnits[0];
	}

	/// <summary>
	/// False as soon as any control player's unit is down.
	/// </summary>
	public bool ArePlayersAliveAndWell()
	{
		for (int i = 0; i < mControlPlayers.Count; i++)
		{
			FPlayer player = mControlPlayers[i];
			if (player != null && player.ControlUnit != null && !player.ControlUnit.IsAliveAndWell)
			{
				return false;
			}
		}
		return true;
	}

	public void EndBlockOnAllControlUnits()
	{
		for (int i = 0; i < mControlUnits.Count; i++)
		{
			if (mControlUnits[i] != null)
			{
				mControlUnits[i].EndBlock();
			}
		}
	}

	/// <summary>
	/// Buddies may be told to stay anywhere but on encounter (combat) maps.
	/// </summary>
	public bool IsBuddyModeStayAllowed()
	{
		return ProtoWorld == null || !ProtoWorld.EncounterMap;
	}

	/// <summary>
	/// Every buddy's AI hears about a change of mode; setting the current mode again does nothing.
	/// </summary>
	public void SetBuddyMode(BuddyModes mode)
	{
		if (BuddyMode == mode)
		{
			return;
		}
		BuddyMode = mode;

		foreach (FUnit unit in mUnits.Values)
		{
			if (unit != null && unit.AI != null && unit.IsBuddy())
			{
				unit.AI.OnBuddyModeChange(mode);
			}
		}
	}

	/// <summary>
	/// Difficulty multipliers apply to enemy characters only.
	/// </summary>
	public static bool CanApplyDifficultyLevel(FProtoUnit protoUnit)
	{
		return protoUnit != null && protoUnit.IsTag(FSimTagManager.EnemyCharacterTagID);
	}
	#endregion

	#region Buffs and beams
	public void AddBeamHelper(FBeamHelper beamHelper)
	{
		if (beamHelper != null && !mBeamHelpers.Contains(beamHelper))
		{
			mBeamHelpers.Add(beamHelper);
		}
	}

	public void AddBuffInstance(FBuffInstance buffInstance)
	{
		mBuffInstances.Add(buffInstance);
	}

	public void RemoveBuffInstance(FBuffInstance buffInstance)
	{
		mBuffInstances.Remove(buffInstance);
	}
	#endregion

	#region Dungeon map
	public void AddDungeonMapMarker(FDungeonMapMarker marker)
	{
		DungeonMapMarkers.Add(marker);
	}

	public void RemoveDungeonMapMarker(FDungeonMapMarker marker)
	{
		DungeonMapMarkers.Remove(marker);
	}

	/// <summary>
	/// Units that do not show on the dungeon map are switched off while the map camera renders,
	/// and switched back on by EndDungeonMapCamera.
	/// </summary>
	public void BeginDungeonMapCamera()
	{
		IsRenderingDungeonMapCamera = true;
		mUnitsToRestoreAfterDungeonMapCamera.Clear();
		foreach (FUnit unit in mUnits.Values)
		{
			if (unit != null && unit.GO != null && unit.GO.activeSelf && !unit.ShouldShowOnDungeonMap())
			{
				unit.GO.SetActive(false);
				mUnitsToRestoreAfterDungeonMapCamera.Add(unit);
			}
		}
	}

	/// <summary>
	/// The flag is cleared only after the units are back on, so their animators do not restart.
	/// </summary>
	public void EndDungeonMapCamera()
	{
		for (int i = 0; i < mUnitsToRestoreAfterDungeonMapCamera.Count; i++)
		{
			FUnit unit = mUnitsToRestoreAfterDungeonMapCamera[i];
			if (unit != null && unit.GO != null)
			{
				unit.GO.SetActive(true);
			}
		}
		mUnitsToRestoreAfterDungeonMapCamera.Clear();
		IsRenderingDungeonMapCamera = false;
	}
	#endregion

	#region Quests and users
	/// <summary>
	/// Shows the in-world and dungeon map markers of the active quest.
	/// </summary>
	protected void ShowQuestMarkers()
	{
		FPlayerQuestManager questManager = FApp.GetQuestManager();
		if (questManager != null)
		{
			questManager.RefreshActiveQuestMarkers();
		}
	}

	protected void HandleQuestStarted(int questDBID)
	{
		ShowQuestMarkers();
	}

	/// <summary>
	/// A finished or dropped quest takes its markers with it.
	/// </summary>
	protected void HandleQuestCompleted(int questDBID)
	{
		HideQuestMarkers(questDBID);
		ShowQuestMarkers();
	}

	protected void HandleQuestAbandoned(int questDBID)
	{
		HideQuestMarkers(questDBID);
		ShowQuestMarkers();
	}

	protected void HideQuestMarkers(int questDBID)
	{
		if (ValvaVia.FMeta.QuestManager == null)
		{
			return;
		}
		FProtoQuest protoQuest = ValvaVia.FMeta.QuestManager.GetProtoQuestByDBID(questDBID);
		if (protoQuest != null)
		{
			protoQuest.SetDungeonMapMarkersVisible(false);
		}
	}

	protected void RegisterUserEvents()
	{
		FUserManager.OnSingleUserChanged += HandleSingleUserChange;
	}

	protected void UnregisterUserEvents()
	{
		FUserManager.OnSingleUserChanged -= HandleSingleUserChange;
	}

	/// <summary>
	/// When the signed-in user goes away, the game is left for the main menu.
	/// </summary>
	protected void HandleSingleUserChange(IPlatformUser previous, IPlatformUser current)
	{
		if (current == null)
		{
			FApp.QuitGame();
		}
	}
	#endregion
}
