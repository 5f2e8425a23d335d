/*
 * Extends the world object with tile-grid building, coordinate conversion, area and cone damage,
 * open-tile searches, room lookups and savegame serialization. Tiles are built either from a
 * scene's iso holder or from the proto world's ID grids. A second pass then marks wall-blocked
 * neighbours and, for scene maps, creates sprite visuals. The tile map is indexed as [z][x] and
 * backs the floor, passability and nearest-tile queries. On load, LoadInternal restores fields in
 * the exact order SaveInternal wrote them, and PostDeserialize then restores rooms, rebuilds tiles
 * and restores units.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;


public partial class FWorld : MonoBehaviour, ISaveRef, FRootInputHandlerInterface, FInputHandlerInterface
{
    /// <summary>
    /// Plays the scene's intro timeline if one exists. The object is found by name, and if either
    /// the object or its PlayableDirector is missing the call quietly does nothing.
    /// </summary>
    public void HandleIntroTimeline()
    {
        GameObject introGo = GameObject.Find("IntroTimeline");
        if( introGo == null )
        {
            return;
        }

        PlayableDirector director = introGo.GetComponent<PlayableDirector>();
        if( director == null )
        {
            return;
        }

        director.Play();
    }

    /// <summary>
    /// Gets a context from FContext.Get and binds it to this world; the other fields are left as
    /// Get returns them.
    /// </summary>
    public FContext CreateContext()
    {
        FContext result = FContext.Get();
        result.World = this;
        return result;
    }

    /// <summary>
    /// Returns null when contextUnit is null. The player and camera ID come from the context unit,
    /// not from the source unit, so a source owned by another player still uses the context unit's
    /// camera.
    /// </summary>
    public FContext CreateContext(FUnit contextUnit, FUnit sourceUnit, FUnit targetUnit)
    {
        if( contextUnit == null )
        {
            return null;
        }
        FContext result = CreateContext();
        result.Source = sourceUnit;
        result.Target = targetUnit;
        result.Player = contextUnit.Player;
        result.CameraID = contextUnit.PlayerID;
        return result;
    }

    /// <summary>
    /// Returns null for names with no registered trigger path.
    /// </summary>
    public FTriggerPath GetTriggerPath(string name)
    {
        return mTriggerPaths.Get(name, null);
    }

    /// <summary>
    /// Returns null for names with no registered zone.
    /// </summary>
    public FZone GetZone(string name)
    {
        return mZonesByName.Get(name, null);
    }

    #region Save/Load

    /// <summary>
    /// Writes world state as one positional stream. LoadInternal must read the same fields in the
    /// same order and with matching types, so any field added, removed or reordered here has to
    /// change there too. Only the proto world's name is stored; the proto itself is looked up again
    /// on load.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        // Proto is config, not any saved data.
        writer.WriteNullableString(ProtoWorld.Name);
        // end of proto

        writer.WriteIntRefDict(mUnits);
        // Rooms and players are written as references, so units, rooms and players that point at
        // each other can be restored together by the reader.
        writer.WriteRefList(mRooms);
        writer.WriteRefList(mPlayers);
        writer.WriteDictValType(mUnitUniqueNameToIDMap, (w, k) => { w.Write(k); }, (w, v) => { w.Write(v); });
        writer.Write(mUnitsToRemove);
        writer.Write(mRemovedUnits);
        writer.Write(mSoloPlayerID);
        writer.Write(mCoopPlayerID);
        writer.WriteRefList(mControlPlayers);
        writer.WriteRefList(mControlUnits);
        writer.Write(mGameSpeed);
        writer.Write(mGameStarted);
        writer.WriteRef(mStartParams);
        writer.Write(mFlashSummonColumnTimer);
        writer.WriteNullableString(mGroundExplosionFX);
        writer.Write(mUpdateCamerasBeforeUnits);
        writer.Write(mNextActionID);
        writer.Write(mNextRoomID);
        writer.WriteRef(mStartRoom);
        writer.Write(mStartZoneName); // written as string
        writer.WriteEnum(mState);
        writer.Write(PausedWithUI);
        writer.Write(mTriggeredNonInteractiveCount);
        writer.Write(mWasNonInteractiveLastFrame);
        writer.Write(GameOver);
        writer.Write(ReceivedGameEndResult);
        writer.Write(StartingMap);
        writer.Write(mVisFrame);
        writer.Write(mPlaybackSpeed);
        writer.Write(mNextCommandID);
        writer.Write(mNextUnitID);
        writer.WriteRefList(mSelectedUnits);
        writer.WriteRefList(mSelectedPlayers);
        writer.Write(mIgnoreTapEnd);
        writer.Write(mInitialTapPoint);
        writer.Write(mLastTapPoint);
        writer.Write(mSpecial);
        writer.Write(mCombo);
        writer.Write(mLastComboTime);
        writer.Write(mComboEndDelay);
        writer.WriteRef(mHackyPostSceneLoadEffects);

        writer.Write(mFirstUpdate);
        writer.Write(ForceUnitStats);
        writer.Write(ShowPostgameStats);
        writer.Write( ShowStatusText );
        writer.Write( ShowCardPlayText );
        writer.Write( ShowTable );
        writer.Write( AutoTurnEnd );
        writer.Write( IgnoreWarnTurnEnd );
        writer.WriteNullableString( FirstRewardDetails );
        writer.Write( ErrorOnOffMapDrag );
        writer.Write( PlayerInvulnerable );
        writer.Write( LootDisabled );
        writer.WriteNullableString(MusicTheme);
        writer.WriteNullableString(CombatTheme);
        writer.WriteNullableString(AmbientLoop);
        writer.Write(mGameDuration);
        writer.WriteNullableString(FirstWinLootTableName);
        writer.WriteNullableString(WinLootTableName);
        writer.WriteNullableString(LossLootTableName);
        writer.Write(GameTime);
        writer.WriteEnum(mOverState);
        writer.Write(mNextProjectileID);

        writer.Write(mEndGameScreenQueued);
        writer.Write(mEndGameMaxTimeout);
        writer.Write(mEndGameSettleCounter);

        writer.Write(DebugUnitStrings);

        writer.WriteRefList(mTempUnitsToUpdate);
        writer.Write(mLocalTurnPlayerID);
        writer.WriteRef(mPather);
        writer.WriteRefList(mMapMarkers);
        writer.Write(mNextBuffInstanceID);

        writer.WriteRef(Triggers);
        writer.Write(mKeywords);
        writer.WriteNonRefHashSet( RemovedUnitsToSave, (w,i)=>{w.Write(i);} );
        // This is the newest field in the stream; LoadInternal reads it only for savegame versions
        // 9 and later.
        writer.WriteEnum( BuddyMode );
    }

    /// <summary>
    /// Reads the fields in exactly the order SaveInternal writes them. The version is fetched first
    /// so later fields can be read conditionally. Tiles are not in the stream; they are rebuilt in
    /// PostDeserialize.
    /// </summary>
    public void LoadInternal(FSavegameReader reader)
    {
        int version = reader.GetVersion(typeof(FWorld));

        // Proto is config, not any saved data.
        String protoWorldName = reader.ReadNullableString();
        // The proto world is resolved by name through the world manager, so the loaded world uses
        // the current config for that name.
        ProtoWorld = FApp.WorldManager.GetProtoWorld(protoWorldName);
        // end of proto

        mUnits = reader.ReadIntRefDict<FUnit>();
        // Rooms are read with FRoom.Allocate, while the other reference lists use the reader's
        // default construction.
        mRooms = reader.ReadRefList<FRoom>(FRoom.Allocate);
        mPlayers = reader.ReadRefList<FPlayer>();
        mUnitUniqueNameToIDMap = reader.ReadDictValType(r=>r.ReadString(), r=>r.ReadInt());
        // nullForEmpty false makes these lists come back empty, not null, when nothing was saved.
        mUnitsToRemove = reader.ReadIntList(nullForEmpty: false);
        mRemovedUnits = reader.ReadIntList(nullForEmpty: false);
        mSoloPlayerID = reader.ReadInt();
        mCoopPlayerID = reader.ReadInt();
        mControlPlayers = reader.ReadRefList<FPlayer>();
        mControlUnits = reader.ReadRefList<FUnit>();
        mGameSpeed = reader.ReadFloat();
        mGameStarted = reader.ReadBool();
        mStartParams = reader.ReadRef<FPlayerStartParams>();
        mFlashSummonColumnTimer = reader.ReadFloat();
        mGroundExplosionFX = reader.ReadNullableString();
        mUpdateCamerasBeforeUnits = reader.ReadBool();
        mNextActionID = reader.ReadInt();
        mNextRoomID = reader.ReadInt();
        mStartRoom = reader.ReadRef<FRoom>();
        mStartZoneName = reader.ReadString(); // written as string
        // RUNNING is the value ReadEnum is given as the fallback for the game state.
        mState = reader.ReadEnum<FWorld.GameState>(FWorld.GameState.RUNNING);
        PausedWithUI = reader.ReadBool();
        mTriggeredNonInteractiveCount = reader.ReadInt();
        mWasNonInteractiveLastFrame = reader.ReadBool();
        GameOver = reader.ReadBool();
        ReceivedGameEndResult = reader.ReadBool();
        StartingMap = reader.ReadBool();
        mVisFrame = reader.ReadInt();
        mPlaybackSpeed = reader.ReadFloat();
        mNextCommandID = reader.ReadInt();
        mNextUnitID = reader.ReadInt();
        mSelectedUnits = reader.ReadRefList<FUnit>();
        mSelectedPlayers = reader.ReadRefList<FPlayer>();
        mIgnoreTapEnd = reader.ReadBool();
        mInitialTapPoint = reader.ReadVector2();
        mLastTapPoint = reader.ReadVector2();
        mSpecial = reader.ReadFloat();
        mCombo = reader.ReadInt();
        mLastComboTime = reader.ReadFloat();
        mComboEndDelay = reader.ReadFloat();
        mHackyPostSceneLoadEffects = reader.ReadRef<FEffectList>();
        mFirstUpdate = reader.ReadBool();
        ForceUnitStats = reader.ReadBool();
        ShowPostgameStats = reader.ReadBool();
        ShowStatusText = reader.ReadBool();
        ShowCardPlayText = reader.ReadBool();
        ShowTable = reader.ReadBool();
        AutoTurnEnd = reader.ReadBool();
        IgnoreWarnTurnEnd = reader.ReadBool();
        FirstRewardDetails = reader.ReadNullableString();
        ErrorOnOffMapDrag = reader.ReadBool();
        PlayerInvulnerable = reader.ReadBool();
        LootDisabled = reader.ReadBool();
        MusicTheme = reader.ReadNullableString();
        CombatTheme = reader.ReadNullableString();
        AmbientLoop = reader.ReadNullableString();
        mGameDuration = reader.ReadFloat();
        FirstWinLootTableName = reader.ReadNullableString();
        WinLootTableName = reader.ReadNullableString();
        LossLootTableName = reader.ReadNullableString();
        GameTime = reader.ReadFloat();
        mOverState = reader.ReadEnum<OverStates>(OverStates.None);
        mNextProjectileID = reader.ReadInt();

        mEndGameScreenQueued = reader.ReadBool();
        mEndGameMaxTimeout = reader.ReadFloat();
        mEndGameSettleCounter = reader.ReadInt();

        DebugUnitStrings = reader.ReadStringList(nullForEmpty: false);

        mTempUnitsToUpdate = reader.ReadRefList<FUnit>();
        mLocalTurnPlayerID = reader.ReadInt();
        mPather = reader.ReadRef<FPather>();
        mMapMarkers = reader.ReadRefList<FMapMarker>();
        mNextBuffInstanceID = reader.ReadInt();

        Triggers = reader.ReadRef<FTriggerManager>();
        mKeywords = reader.ReadStringHashSet();
        RemovedUnitsToSave = reader.ReadNonRefHashSet<Guid>(r=>r.ReadGuid());

        // Savegames older than version 9 have no buddy mode in the stream, so reading one would
        // consume bytes that are not there. Those saves default to Follow, the same fallback used
        // for newer saves.
        if( version >= 9 )
        {
            BuddyMode = reader.ReadEnum<BuddyModes>(BuddyModes.Follow);
        }
        else
        {
            BuddyMode = BuddyModes.Follow;
        }
        
   }

    /// <summary>
    /// Rooms are restored first because CreateTiles hands each new tile to its room through
    /// GetRoomForTile and AddTile. Units are restored last, once the tile map exists again.
    /// </summary>
    protected void PostDeserialize()
    {
        foreach (FRoom room in mRooms)
        {
            room.PostDeserialize();
        }
        CreateTiles();
        foreach (FUnit unit in mUnits.Values)
        {
            unit.PostDeserialize();
        }
    }
    #endregion

    /// <summary>
    /// Collects living, non-inventory units within radius of the source that match the tags and are
    /// not blocked, and deals damage to each. Returns without doing anything if hitUnits, source or
    /// damageInfos is null, or if damageInfos is empty. Units are appended to the caller's hitUnits
    /// list, which holds every unit hit when the call returns. Distance is measured from the
    /// source, not from targetPosition.
    /// </summary>
    public void DealAOEDamage(List<FUnit> hitUnits, FUnit source, FUnit target, Vector3 targetPosition, FAttackInfo attackInfo, FTargetTags tags, float radius, List<FDamageInfo> damageInfos, bool ignoreSourceUnit)
    {
        if (hitUnits == null || source == null || damageInfos == null || damageInfos.Count == 0)
        {
            return;
        }
        // The same filter is used for the area query and for the explicit target below, so the
        // target is only added if it would qualify on its own.
        Func<FUnit, bool> filter = (u) =>
        {
            if (!u.IsAliveAndWell)
            {
                return false;
            }
            if (ignoreSourceUnit && (u == source))
            {
                return false;
            }
            if (u.IsInInventory)
            {
                return false;
            }
            if (tags != null && tags.Count > 0)
            {
                // The tag set carries a current index, so it is reset before every unit's check;
                // otherwise each IsTags call would continue from where the last unit's check
                // ended.
                tags.ResetCurrentTagIndex();
                if (!u.IsTags(source.Player, source, tags, null))
                {
                    return false;
                }
            }
            if (Vector3.Distance(u.SimPosition, source.SimPosition) > radius)
            {
                return false;
            }
            // Units shut off from the source by the tile map are excluded even when they are
            // inside the radius.
            if (FTileHelper.IsUnitBlocked(this, source.SimPosition, u))
            {
                return false;
            }
            return true;
        };
        // The true argument passes straight to GetUnitsInArea. Results go into the caller's
        // hitUnits.
        GetUnitsInArea(source.SimPosition, radius, hitUnits, filter, true);

        // Area damage doesn't use targetPosition.  It seems the targetted unit is always
        // included when area damage is created by card, probably want to revisit that.
        // Since "target" is often supplied, Ultimate ClassActionCombos relies on
        // having DealAOEDamage affect that directly.
        if( target != null &&
            target != source &&
            ignoreSourceUnit == false &&
            !hitUnits.Contains(target) &&
            filter(target) )
        {
            hitUnits.Add(target);
        }

        // damageInfos itself is never passed to DealDamage. Before each hit, CopyData runs from
        // damageInfos into this pooled temp list, and DealDamage receives the temp list. The list
        // goes back to the pool in the finally block even if a hit throws.
        List<FDamageInfo> tempList = FListPool<FDamageInfo>.Get();
        try
        {
            for ( int i = 0; i<hitUnits.Count; i++ )
            {
                FDamageInfo.CopyData(damageInfos, tempList);
                FUnit unit = hitUnits[i];
                source.DealDamage(unit, tempList, attackInfo);
            }
        }
        finally
        {
            FListPool<FDamageInfo>.Release(tempList);
        }
    }

    /// <summary>
    /// Works like DealAOEDamage, but also drops units outside a cone. The cone opens from the
    /// source toward targetPosition and is bounded by coneMinDot, the minimum cosine between the
    /// aim direction and the direction to the unit. For example, coneMinDot 0.5 keeps units within
    /// 60 degrees either side of the aim, and -1 keeps the full circle.
    /// </summary>
    public void DealConeDamage(List<FUnit> hitUnits, FUnit source, FUnit target, Vector3 targetPosition, FAttackInfo attackInfo, FTargetTags tags, float coneRadius, float coneMinDot, List<FDamageInfo> damageInfos, bool ignoreSourceUnit)
    {
        if (hitUnits == null || source == null || damageInfos == null || damageInfos.Count == 0)
        {
            return;
        }
        Func<FUnit, bool> filter = (u) =>
        {
            if (!u.IsAliveAndWell)
            {
                return false;
            }
            if (ignoreSourceUnit && (u == source))
            {
                return false;
            }
            if (u.IsInInventory)
            {
                return false;
            }
            if (tags != null && tags.Count > 0)
            {
                tags.ResetCurrentTagIndex();
                if (!u.IsTags(source.Player, source, tags, null))
                {
                    return false;
                }
            }
            if (Vector3.Distance(u.SimPosition, source.SimPosition) > coneRadius)
            {
                return false;
            }
            Vector3 targetForward = Vector3.zero;
            Vector3 dirToTarget = targetPosition - source.SimPosition;
            // When targetPosition is on top of the source, there is no direction toward it, so the
            // source's facing is used as the cone axis.
            if (!FUtil.Approximately(dirToTarget, Vector3.zero))
            {
                targetForward = dirToTarget.normalized;
            }
            else
            {
                // Currently untested since only *area* damage uses cone;
                // this matters when multi-targetting with cone attack.
                // (Area damage never uses targetPosition and always fires towards target).
                targetForward = source.Forward;
            }

            Vector3 dirToUnit = u.SimPosition - source.SimPosition;
            // A unit standing exactly on the source has no direction and skips the angle test, so
            // it is kept as long as the other checks pass.
            if (!FUtil.Approximately(dirToUnit, Vector3.zero))
            {
                Vector3 unitForward = dirToUnit.normalized;
                if (Vector3.Dot(targetForward, unitForward) < coneMinDot)
                {
                    return false;
                }
            }
            if (FTileHelper.IsUnitBlocked(this, source.SimPosition, u))
            {
                return false;
            }
            return true;
        };
        GetUnitsInArea(source.SimPosition, coneRadius, hitUnits, filter, true);

        // Area damage doesn't use targetPosition.  It seems the targetted unit is always
        // included when area damage is created by card, probably want to revisit that.
        // Since "target" is often supplied, Ultimate ClassActionCombos relies on
        // having DealAOEDamage affect that directly.
        if (target != null &&
            target != source &&
            ignoreSourceUnit == false &&
            !hitUnits.Contains(target) &&
            filter(target))
        {
            hitUnits.Add(target);
        }


        // Before each hit, CopyData runs from damageInfos into this temp list, so damageInfos
        // itself never reaches DealDamage.
        List<FDamageInfo> tempList = new List<FDamageInfo>();
        try
        {
            for ( int i = 0; i<hitUnits.Count; i++ )
            {
                FDamageInfo.CopyData(damageInfos, tempList);
                FUnit unit = hitUnits[i];
                source.DealDamage(unit, tempList, attackInfo);
            }
        }
        finally
        {
            FListPool<FDamageInfo>.Release(tempList);
        }
    }

    /// <summary>
    /// Maps sim height to a sprite sorting order, so higher y sorts lower. For example, y 1.5 gives
    /// -150 and y -2 gives 200. The result is clamped to the 16-bit signed range Unity accepts for
    /// sorting orders, so any y above 327.68 gives -32768.
    /// </summary>
    public static int SortingOrderForPos(Vector3 pos)
    {    	
        int z = -Mathf.RoundToInt(pos.y * 100f);
       	if(z < -32768)
        {
            z = -32768;
        }
        else if(z > 32767)
        {
            z = 32767;
        }
        return z;
    }

    /// <summary>
    /// Reports only whether the terrain lets a laser through; units on the tile are not checked.
    /// Off-map points return false.
    /// </summary>
    public bool IsTileLaserPassable(FPoint2 point)
    {
        FTile tile = GetTile(point);
        if (tile == null)
        {
            return false;
        }
        return tile.TerrainPassable;
    }

    /// <summary>
    /// Builds the tile map from the scene's iso holder instead of the proto grids. If no holder is
    /// found, it returns with the tile map left as it was and runs no fixup pass. The loops still
    /// run over ProtoWorld.Height and Width, so the built map is expected to have at least those
    /// dimensions.
    /// </summary>
    protected void CreateTilesScene()
    {
        mIsoHolder = FindObjectOfType<FIsoHolderObject>();
        if (mIsoHolder == null)
        {
            return;
        }
        mTileMap = mIsoHolder.BuildTileMap();
        for (int i = 0; i < ProtoWorld.Height; i++)
        {
            for (int j = 0; j < ProtoWorld.Width; j++)
            {
                // Each existing tile extends the stored min/max valid-tile bounds and is
                // registered with its room, if it has one.
                if (mTileMap[i][j] != null)
                {
                    if (j > mMaxValidTile.x)
                    {
                        mMaxValidTile.x = j;
                    }
                    else if (j < mMinValidTile.x)
                    {
                        mMinValidTile.x = j;
                    }
                    if (i > mMaxValidTile.z)
                    {
                        mMaxValidTile.z = i;
                    }
                    else if (i < mMinValidTile.z)
                    {
                        mMinValidTile.z = i;
                    }
                    FRoom room = GetRoomForTile(j, i);
                    if (room != null)
                    {
                        room.AddTile(mTileMap[i][j]);
                    }
                }
            }
        }
        // Wall blocking and visuals need every tile to exist first, so they are done in a separate
        // pass.
        SecondPassTileFixup();
    }

    /// <summary>
    /// Lowest x and z of any tile seen while building the map. IsTileWithinValidBounds uses it as a
    /// box bound.
    /// </summary>
    public FPoint2 MinValidTile
    {
        get
        {
            return mMinValidTile;
        }
    }

    public FPoint2 MaxValidTile
    {
        get
        {
            return mMaxValidTile;
        }
    }

    /// <summary>
    /// A simple box test against the stored bounds. A point inside the box can still have no tile,
    /// so callers needing a real tile must also check GetTile.
    /// </summary>
    public bool IsTileWithinValidBounds(FPoint2 tilePos)
    {
        if (tilePos.x < mMinValidTile.x)
        {
            return false;
        }
        else if (tilePos.x > mMaxValidTile.x)
        {
            return false;
        }
        else if (tilePos.z < mMinValidTile.z)
        {
            return false;
        }
        else if (tilePos.z > mMaxValidTile.z)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Scene-built worlds go to CreateTilesScene. Otherwise, rows and tiles are created only where
    /// slots are still null, so calling this on a partly filled map keeps the existing tiles and
    /// fills in the rest. A proto ID with no matching proto tile leaves that slot null, which later
    /// queries treat as off-map.
    /// </summary>
    protected void CreateTiles()
    {
        if( ProtoWorld.IsFromScene )
        {
            CreateTilesScene();
            return;
        }

        if (mTileMap == null)
        {
            mTileMap = new FTile[ProtoWorld.Height][];
        }
        for (int i = 0; i < ProtoWorld.Height; i++)
        {
            if (mTileMap[i] == null)
            {
                mTileMap[i] = new FTile[ProtoWorld.Width];
            }
            for (int j = 0; j < ProtoWorld.Width; j++)
            {
                if (mTileMap[i][j] == null)
                {
                    int tileX = j;
                    int tileZ = i;
                    // Rows are z and columns are x, so the grid reads as TileMap[z][x]; FTile
                    // takes x first.
                    int protoID = ProtoWorld.TileMap[i][j];
                    FProtoTile protoTile = FTilesetManager.GetProtoTile(protoID);
                    if (protoTile != null)
                    {
                        mTileMap[i][j] = new FTile(protoTile, tileX, tileZ);
                        mTileMap[i][j].Create(this.gameObject);
                        
                        if (j > mMaxValidTile.x)
                        {
                            mMaxValidTile.x = j;
                        }
                        else if (j < mMinValidTile.x)
                        {
                            mMinValidTile.x = j;
                        }
                        if (i > mMaxValidTile.z)
                        {
                            mMaxValidTile.z = i;
                        }
                        else if (i < mMinValidTile.z)
                        {
                            mMinValidTile.z = i;
                        }
                        FRoom room = GetRoomForTile(tileX, tileZ);
                        if (room != null)
                        {
                            room.AddTile(mTileMap[i][j]);
                        }
                        // Cosmetic layers are stacked on the base tile in list order. Entries that
                        // are negative or 0 add nothing.
                        int layerNum = 0;
                        foreach (int[][] cosmeticLayer in ProtoWorld.CosmeticTileLayers)
                        {
                            string layerSorting = "";
                            if (ProtoWorld.CosmeticTileLayerSortingMap.ContainsKey(layerNum))
                            {
                                // The sorting name is looked up by the 0-based layer index. A
                                // layer with no entry gets an empty string.
                                layerSorting = ProtoWorld.CosmeticTileLayerSortingMap[layerNum];
                            }
                            // The counter is advanced before AddCosmeticTile, so the first
                            // cosmetic layer is passed as 1 and the base tile keeps 0. The sorting
                            // lookup above still used the 0-based value.
                            layerNum += 1;
                            if (cosmeticLayer[i][j] >= 0)
                            {
                                protoID = cosmeticLayer[i][j];
                                if (protoID != 0)
                                {
                                    protoTile = FTilesetManager.GetProtoTile(protoID);
                                    if (protoTile != null)
                                    {
                                        mTileMap[i][j].AddCosmeticTile(protoTile, layerNum, layerSorting);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        SecondPassTileFixup();
        ForceTileVisualsSetup();
    }

    /// <summary>
    /// Runs once every tile exists, because it reaches into neighbouring tiles. A wall at (x, z)
    /// marks the tiles at (x-1, z), (x, z+1) and (x-1, z+1) as blocked by the wall; missing
    /// neighbours are skipped. Every tile then rechecks room adjacency, and scene-built tiles also
    /// get sprite visuals here.
    /// </summary>
    protected void SecondPassTileFixup()
    {

        for( int i = 0; i < ProtoWorld.Height; i++ )
        {
            for( int j = 0; j < ProtoWorld.Width; j++ )
            {
                FTile tile = mTileMap[i][j];
                if( tile != null )
                {
                    if (tile.Wall)
                    {
                        FTile neighbor = GetTile(j - 1, i);
                        if (neighbor != null)
                        {
                            neighbor.SetBlockedByWall(true);
                        }
                        neighbor = GetTile(j, i + 1);
                        if (neighbor != null)
                        {
                            neighbor.SetBlockedByWall(true);
                        }
                        neighbor = GetTile(j - 1, i + 1);
                        if (neighbor != null)
                        {
                            neighbor.SetBlockedByWall(true);
                        }

                    }
                    tile.CheckRoomAdjacency();

                    // For scene maps, each iso info child becomes a visual. A proto tile with
                    // slices expands into its active slice children, while any other proto tile
                    // uses its own renderer.
                    if( ProtoWorld.IsFromScene && tile.GO != null )
                    {
                        // FIsoTileSliceInfo is not a sub-class of FIsoTileInfo
                        FIsoTileInfo [] isoInfos = tile.GO.GetComponentsInChildren<FIsoTileInfo>();
                        bool addedWallTops = false;
                        // 60 is used only if no proto tile on this tile turns on wall tops. If
                        // several do, the last one found sets the offset.
                        int wallTopOffset = 60;
                        for (int k = 0; k < isoInfos.Length; k++)
                        {
                            FIsoTileInfo info = isoInfos[k];
                            FProtoTile protoTile = info.GetProtoTile();
                            if (protoTile != null)
                            {
                                if( protoTile.AddWallTops )
                                {
                                    addedWallTops = true;
                                    wallTopOffset = protoTile.WallTopOffset;
                                }
                                SpriteRenderer renderer = info.GetComponent<SpriteRenderer>();
                                if (protoTile.Slices.Count > 0)
                                {
                                    // In this case, slices.Count is expected to be zero in the editor
                                    // scene and the runtime build will add in the correct number of
                                    // slice child objects to match the renderers.
                                    info.EnsureSlicesExist(protoTile, renderer);
                                    // Slices hidden after this update are skipped below, so only
                                    // visible slices get visuals.
                                    info.UpdateSliceVisibility();

                                    FIsoTileSliceInfo[] infos = info.GetComponentsInChildren<FIsoTileSliceInfo>();
                                    for( int m=0; m<infos.Length; m++ )
                                    {
                                        FIsoTileSliceInfo sliceInfo = infos[m];
                                        if( sliceInfo.gameObject.activeSelf == false )
                                        {
                                            continue;
                                        }
                                        // Each FIsoTileSliceInfo *is* in the protoTile.Slices list,
                                        // but we rediscover it from the game object we got by
                                        // asking for FIsoTileSliceInfo type components (rather
                                        // than making lookups or loops into the list.
                                        tile.CreateVisual(sliceInfo.GetProtoTile(), sliceInfo.GetComponent<SpriteRenderer>(), m+k, "");
                                    }
                                }
                                else
                                {
                                    tile.CreateVisual(protoTile, renderer, k, "");
                                }
                            }
                        }
                        if( addedWallTops )
                        {
                            tile.SetupWallTops(wallTopOffset);
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Same as the full overload with mustBeVisible false and walls counted as not floor.
    /// </summary>
    public bool CheckForFloorTile(int xPos, int yPos)
    {
        return CheckForFloorTile(xPos, yPos, false);
    }

    /// <summary>
    /// True only when the coordinates are inside the proto world's size and the tile exists with a
    /// proto tile. Wall tiles return false unless ignoreWall is set, and when mustBeVisible is set,
    /// tiles whose lighting is Hidden return false too. The bounds check comes first, so
    /// out-of-range coordinates never index the map.
    /// </summary>
    public bool CheckForFloorTile(int xPos, int yPos, bool mustBeVisible, bool ignoreWall = false)
    {
        int maxX = ProtoWorld.Width - 1;
        int maxY = ProtoWorld.Height - 1;
        if (xPos < 0 || xPos > maxX)
        {
            return false;
        }
        if (yPos < 0 || yPos > maxY)
        {
            return false;
        }
        if (mTileMap[yPos][xPos] == null)
        {
            return false;
        }
        if (mTileMap[yPos][xPos].ProtoTile == null)
        {
            return false;
        }
        if (!ignoreWall && mTileMap[yPos][xPos].Wall)
        {
            return false;
        }
        Color lightingColor;
        if (mustBeVisible && mTileMap[yPos][xPos].LightingState(out lightingColor) == FRoom.LightingState.Hidden)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Makes every existing tile set up its visual. Only the proto-grid path calls this after the
    /// fixup pass; scene tiles get their visuals in SecondPassTileFixup.
    /// </summary>
    protected void ForceTileVisualsSetup()
    {
        for (int i = 0; i < ProtoWorld.Height; i++)
        {
            for (int j = 0; j < ProtoWorld.Width; j++)
            {
                FTile tile = mTileMap[i][j];
                if (tile != null)
                {
                    tile.ForceSetupVisual();
                }
            }
        }
    }

    // Used for targets like NPCS.
    public FTile GetClosestOpenTile(FPoint2 position, bool fullPassableCheck = false,
        FUnit ignoreUnit = null, bool onlyHorz = false, bool onlyVert = false,
        List<FPoint2> excludePoints = null)
    {
        FTile closestTile = null;
        float dist = float.MaxValue;
        for(int x = position.x - 6; x < position.x + 6; x++)
        {
            if( onlyVert && x != position.x )
            {
                continue;
            }
            for(int z = position.z - 4; z < position.z + 4; z++)
            {
                FPoint2 point = new FPoint2(x, z);
                FTile tile = GetTile(point);
                if(tile != null)
                {
                    if( excludePoints != null && excludePoints.Contains(point) )
                    {
                        continue;
                    }
                    if( onlyHorz && z != position.z )
                    {
                        continue;
                    }
                    if( fullPassableCheck ?
                        tile.GetPassable(ignoreUnit) :
                        tile.TerrainPassable )
                    {
                        float tileDist = tile.Position.DistanceTo(position);
                        if (tileDist < dist)
                        {
                            dist = tileDist;
                            closestTile = tile;
                        }
                    }
                }
            }
        }
        return closestTile;
    }

    // Used for targets like Summon Points, which want 100% open tiles as opposed to NPCS that
    // let anything be targeted for things like card play prediction.
    public FTile GetClosestFullyOpenTile(FPoint2 position, FUnit ignoreUnit = null, List<FPoint2> excludePoints = null)
    {
        FTile closestTile = null;
        float dist = float.MaxValue;
        for(int x = position.x - 6; x < position.x + 6; x++)
        {
            for(int z = position.z - 4; z < position.z + 4; z++)
            {
                FPoint2 point = new FPoint2(x, z);
                FTile tile = GetTile(point);
                if(tile != null)
                {
                    if( excludePoints != null && excludePoints.Contains(point) )
                    {
                        continue;
                    }
                    if (tile.GetPassable(ignoreUnit, includeNonObstructingUnits: true ) )
                    {
                        float tileDist = tile.Position.DistanceTo(position);
                        if (tileDist < dist)
                        {
                            dist = tileDist;
                            closestTile = tile;
                        }
                    }
                }
            }
        }
        return closestTile;
    }

    /// <summary>
    /// Collects passable tiles in a rectangle starting at position minus radius, clipped at 0. The
    /// far edge is exclusive and lies at position plus radius. For example, radius 6 at x 10 scans
    /// x 4 to 15, and at x 2 it scans x 0 to 7. With the default -1, the far edge becomes position
    /// plus the map's width or height.
    /// </summary>
    public List<FTile> GetAllOpenTilesInRadius(FPoint2 position, int radius = -1)
    {
        List<FTile> tiles = new List<FTile>();


        int minZ = Math.Max(0, position.z - radius);
        int minX = Math.Max(0, position.x - radius);
        int maxX = (radius == -1) ? ProtoWorld.Width : radius;
        int maxZ = (radius == -1) ? ProtoWorld.Height : radius;
        maxX = maxX + position.x;
        maxZ = maxZ + position.z;

        for (int z = minZ; z < maxZ; z++)
        {
            for (int x = minX; x < maxX; x++)
            {
                FPoint2 point = new FPoint2(x, z);
                FTile tile = GetTile(point);
                if (tile != null && tile.GetPassable())
                {
                    tiles.Add(tile);
                }
            }
        }
        return tiles;
    }

    // see comment above "GetClosestFullyOpenTile" function
    public FTile GetClosestOpenTile(FPoint2 position, List<FPoint2> validTilePoints, List<FPoint2> excludePoints = null)
    {
        // This isn't in any way a scalable way of doing this.
        // But we don't know what ranges various spawners will
        // have, so fuck it, 6 is big enough.

        List<FTile> tiles = GetAllOpenTilesInRadius(position, 6);
        List<FTile> passableTiles = new List<FTile>();

        for (int i = 0; i < tiles.Count; i++)
        {
            if (excludePoints != null && excludePoints.Contains(tiles[i].Position))
            {
                continue;
            }

            if (!validTilePoints.Contains(tiles[i].Position))
            {
                continue;
            }

            passableTiles.Add(tiles[i]);
        }

        FTile closestTile = null;
        float dist = float.MaxValue;

        for (int i = 0; i < passableTiles.Count; i++)
        {
            float tileDist = passableTiles[i].Position.DistanceTo(position);
            // Strict less-than keeps the first of equally distant tiles, in z-then-x scan order.
            if (tileDist < dist)
            {
                dist = tileDist;
                closestTile = passableTiles[i];
            }
        }

        return closestTile;
    }

    /// <summary>
    /// Returns the living control unit of the first control player bound to this Rewired player. If
    /// that player's unit is missing or not alive and well, the search goes on to later players,
    /// and it returns null if none qualifies.
    /// </summary>
    public FUnit GetControlUnitByRewiredPlayer(Rewired.Player rwp)
    {
        if (rwp == null)
        {
            return null;
        }
        foreach (FPlayer player in ControlPlayers)
        {
            if (player != null && player.RewiredPlayer == rwp)
            {
                FUnit unit = player.ControlUnit;
                if (unit != null && unit.IsAliveAndWell)
                {
                    return unit;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search returning the first room with an exactly matching name. Null or empty names
    /// return null at once.
    /// </summary>
    public FRoom GetRoomByName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        for (int i = 0; i < mRooms.Count; i++ )
        {
            FRoom room = mRooms[i];
            if (room.Name == name)
            {
                return room;
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search returning the first room with the ID. Negative IDs return null without
    /// searching.
    /// </summary>
    public FRoom GetRoomByID(int id)
    {
        if (id < 0)
        {
            return null;
        }
        for (int i = 0; i < mRooms.Count; i++)
        {
            FRoom room = mRooms[i];
            if (room.ID == id)
            {
                return room;
            }
        }
        return null;
    }

    // Sim is the high level, deterministic description of position.
    // Vis refers to state that is purely cosmetic.
    // Vis is an isometric projection, or "2.5 dimensional" it's proper title.
    public static Vector3 SimToVis(Vector3 sim)
    {
        // Rotates the sim x/z grid onto the screen diagonals. For example, sim (1, 0, 0) moves one
        // half-tile right and one half-tile down, and (0, 0, 1) moves one half-tile right and up.
        // Sim height is added straight to screen y, and the vis z is always 0.
        float cRotatedX = (sim.x * cHalfTileWidth) + (sim.z * cHalfTileWidth);
        float cRotatedY = (sim.z * cHalfTileHeight) - (sim.x * cHalfTileHeight) + sim.y;
        float cFullX = cRotatedX + cSimToVisOffset.x;
        float cFullY = cRotatedY + cSimToVisOffset.y;
        return new Vector3(cFullX, cFullY, 0.0f);
    }

    /// <summary>
    /// Inverts the rotation of SimToVis for ground-level points. Once the offset is applied, vis_x
    /// over the half width gives x + z and vis_y over the half height gives z - x. Half their
    /// difference and half their sum recover x and z. Sim y is returned as 0.
    /// </summary>
    public static Vector3 VisToSim(Vector3 vis)
    {
        float vis_x = vis.x + cVisToSimOffset.x;
        float vis_y = vis.y + cVisToSimOffset.y;

        float sim_x = (vis_x / cHalfTileWidth - vis_y / cHalfTileHeight) / 2.0f;
        float sim_z = (vis_y / cHalfTileHeight + vis_x / cHalfTileWidth) / 2.0f;

        return new Vector3(sim_x, 0.0f, sim_z);
    }

    /// <summary>
    /// Same inverse for points at a known height. simY is taken off vis y first, because SimToVis
    /// added it there. Without this, raised points would map to the wrong tile.
    /// </summary>
    public static Vector3 VisToSim(Vector3 vis, float simY)
    {

        float vis_x = vis.x + cVisToSimOffset.x;
        float vis_y = vis.y + cVisToSimOffset.y;

        vis_y-=simY;

        float sim_x = (vis_x / cHalfTileWidth - vis_y / cHalfTileHeight) / 2.0f;
        float sim_z = (vis_y / cHalfTileHeight + vis_x / cHalfTileWidth) / 2.0f;

        return new Vector3(sim_x, simY, sim_z);
    }

    /// <summary>
    /// A cast to int truncates toward zero, so a sim x of -0.5 gives tile 0, not -1. Only points
    /// with non-negative coordinates floor correctly.
    /// </summary>
    public static FPoint2 SimToTile(Vector3 sim)
    {
        return new FPoint2((int)sim.x, (int)sim.z);
    }

    /// <summary>
    /// Treats the vis point as ground level, so a raised sprite position maps to the tile below its
    /// projection, not the one it stands on.
    /// </summary>
    public static FPoint2 VisToTile(Vector3 vis)
    {
        return SimToTile(VisToSim(vis));
    }

    public static Vector3 TileOriginToSim(int tileX, int tileZ)
    {
        return new Vector3(tileX, 0.0f, tileZ);
    }

    /// <summary>
    /// Gives the middle of the tile. For example, tile (3, 5) gives sim (3.5, 0, 5.5).
    /// </summary>
    public static Vector3 TileCenterToSim(int tileX, int tileZ)
    {
        return new Vector3(tileX + 0.5f, 0.0f, tileZ + 0.5f);
    }

    /// <summary>
    /// Returns a random ground point inside the tile, from the generic random stream. Because
    /// RangeFloat can return 1, a 1 is wrapped to 0, so a point never lands on the next tile's
    /// edge.
    /// </summary>
    public static Vector3 TileRandomToSim(int tileX, int tileZ)
    {
        float randx = FRandom.Generic.RangeFloat(0.0f, 1.0f);
        float randz = FRandom.Generic.RangeFloat(0.0f, 1.0f);
        // FRandom.RangeFloat is inclusive at 1; keep the offsets in [0,1).
        if( randx >= 1.0f )
        {
            randx -= 1.0f;
        }
        if( randz >= 1.0f )
        {
            randz -= 1.0f;
        }
        return new Vector3(tileX + randx, 0.0f, tileZ + randz);
    }
}
