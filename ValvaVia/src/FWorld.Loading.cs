/*
 * Starts a world and wires up its level, and also holds runtime helpers for swapping co-op control
 * units, scripted camera pans and map zoom. Init is a static coroutine that picks a world name
 * (from its argument, the current save, the demo config or the default), loads that world's scene,
 * adds the world component and waits for post-load setup. FindLevelObjects gathers the paths,
 * zones, placements and signals placed in the scene, and collects the units it spawns in
 * mNewUnits. DoPostCreates and ApplyNewUnitStatesFromSave then walk that list and clear it, so
 * they must run in that order. Signal placement, proto signals and quest-driven triggers connect
 * logic chunks and build the trigger manager before saved trigger state is applied.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;
using ValvaVia;

public partial class FWorld : MonoBehaviour, ISaveRef, FRootInputHandlerInterface
{
    /// <summary>
    /// Exchanges the units driven by the solo and co-op players. Both IDs must be non-negative and
    /// resolve to players that each have a control unit; if any link is missing, the method returns
    /// before anything changes.
    /// </summary>
    public void SwapControlUnits()
    {
        if (mSoloPlayerID < 0 || mCoopPlayerID < 0)
            return;

        FPlayer soloPlayer = GetPlayer(mSoloPlayerID);
        FPlayer coopPlayer = GetPlayer(mCoopPlayerID);

        if (soloPlayer == null || coopPlayer == null)
            return;

        FUnit soloControlUnit = soloPlayer.ControlUnit;
        FUnit coopControlUnit = coopPlayer.ControlUnit;

        if (soloControlUnit == null || coopControlUnit == null)
            return;

        // Hitpoint fraction and energy are read before any reassignment, because each unit later
        // receives the other unit's values.
        float soloHitpointPercentage = soloControlUnit.HitpointPercentage;
        float coopHitpointPercentage = coopControlUnit.HitpointPercentage;

        int soloEnergy = soloControlUnit.Energy;
        int coopEnergy = coopControlUnit.Energy;

        // Swap players
        soloControlUnit.SetPlayer(coopPlayer, true);
        // Each unit is handed to the other player before the players' control-unit references are
        // switched, so ownership and control both point the same way once the next pair of calls
        // is done.
        coopControlUnit.SetPlayer(soloPlayer, true);

        // Swap control units
        soloPlayer.SetControlUnit(coopControlUnit, false);
        coopPlayer.SetControlUnit(soloControlUnit, false);

        // Switch AIs, put to idle
        soloControlUnit.SwitchUnitAI("Buddy");
        // The unit the solo player used to drive becomes a buddy, and the one the co-op player
        // drove becomes the solo player's control unit.
        coopControlUnit.SwitchUnitAI("ControlUnit");

        // Both units are stopped and set idle, so neither keeps running an action it had before
        // the swap.
        soloControlUnit.DoStop();
        soloControlUnit.DoIdle();
        coopControlUnit.DoStop();
        coopControlUnit.DoIdle();

        // Keep hitpoint/energy percentage
        coopControlUnit.SetHitpoints(soloHitpointPercentage * coopControlUnit.MaximumHitpoints.Value);
        soloControlUnit.SetHitpoints(coopHitpointPercentage * soloControlUnit.MaximumHitpoints.Value);

        coopControlUnit.SetEnergy(soloEnergy);
        soloControlUnit.SetEnergy(coopEnergy);

        // Never leave a control unit dead after the swap
        if (soloControlUnit.Hitpoints <= 0)
            soloControlUnit.SetHitpoints(1);
        // A unit that was at zero hitpoints before the swap ends up with a fraction of 0; this
        // clamp raises it to 1 so that neither player takes over a dead unit.
        if (coopControlUnit.Hitpoints <= 0)
            coopControlUnit.SetHitpoints(1);

        // The panels and health bars are refreshed only when the world page exists, so the swap
        // also works without that UI.
        if (FApp.PageWorld != null)
        {
            FApp.PageWorld.SyncPlayerPanels();
            FApp.PageWorld.UpdateHealthBars();
        }

        // Clear hint units
        if (soloPlayer.PlayerController != null)
            soloPlayer.PlayerController.ClearHintUnit();

        if (coopPlayer.PlayerController != null)
            coopPlayer.PlayerController.ClearHintUnit();
    }

    /// <summary>
    /// Moves the targeting of mobs and projectiles from oldUnit to newUnit, but only when both
    /// units share a sim position. Each living unit aimed at oldUnit first tries Retarget on its
    /// first control action. If that fails, only mobs are handled further: a move order is reissued
    /// toward newUnit with the same range and parameters, and a work order is reissued on newUnit.
    /// Either reissue happens only when DoStop(false) reports success.
    /// </summary>
    protected void FixupUnitsTargetedOnUnit(FUnit oldUnit, FUnit newUnit)
    {
        if (oldUnit == null || newUnit == null)
            return;

        if (oldUnit.SimPosition != newUnit.SimPosition)
            return;

        foreach (FUnit unit in mUnits.Values)
        {
            if (unit == null || !unit.IsAliveAndWell)
                continue;

            if (!unit.IsTag(FSimTagManager.MobTagID) && !unit.IsTag(FSimTagManager.ProjectileTagID))
                continue;

            if (unit.CurrentTargetUnit != oldUnit)
                continue;

            FUnitAction action = unit.GetFirstControlAction();

            if (action.Retarget(newUnit))
                continue;

            if (!unit.IsTag(FSimTagManager.MobTagID))
                continue;

            FUnitActionMove moveAction = action as FUnitActionMove;
            FUnitActionWork workAction = action as FUnitActionWork;

            if (moveAction != null)
            {
                // Range and parameters are read before stopping the unit, so the new move order
                // can reuse them.
                float targetRange   = moveAction.Range;
                FMoveParameters mvp = moveAction.Parameters;

                if (unit.DoStop(false))
                    unit.DoMove(-1, newUnit, newUnit.SimPosition, targetRange, mvp);
            }
            else if (workAction != null)
            {
                if (unit.DoStop(false))
                    unit.DoWork(-1, newUnit);
            }
        }
    }

    // Cutscene camera
    private void SetCameraPanStateForPlayer(int playerID, bool isPan)
    {
        // Only player IDs 1 and 3 have pan flags; any other ID leaves both flags unchanged.
        if (playerID == 1)
        {
            FApp.PageWorld.HumanPlayerACameraPan = isPan;
        }
        else if (playerID == 3)
        {
            FApp.PageWorld.HumanPlayerBCameraPan = isPan;
        }
    }

    /// <summary>
    /// Queues a camera pan as an action sequence on the unit itself. The sequence runs an optional
    /// initial delay, focuses the camera on the unit over lerpDuration, waits lerpDuration, then
    /// optionally runs the pre delay, the callback and the post delay. It finishes by clearing the
    /// focus and the pan flag. Each delay is added only when it is above zero. For example, initial
    /// 0.5, lerp 1, pre 0.2 and post 0.3 fire the callback at 1.7 and clean up at 2.0.
    /// </summary>
    public void PanCameraToUnit(FUnit unit, int camPlayerID, float initialDelay, float preCallbackDelay, float postCallbackDelay, float lerpDuration, System.Action onCompleteCallback)
    {
        if (unit == null)
        {
            return;
        }

        if (GetPlayer(camPlayerID) == null)
        {
            return;
        }

        FEntityActionSequence action = new FEntityActionSequence();
        // The pan flag is set while the sequence is being built, so it is already on during the
        // initial delay. A null unit or an unknown player returns earlier and never touches it.
        SetCameraPanStateForPlayer(camPlayerID, true);

        if (initialDelay > 0.0f)
        {
            action.AddAction(new FEntityActionDelay(initialDelay));
        }

        action.AddAction(new FEntityActionCallMethod(delegate
        {
            SetCameraFocusUnit(unit, camPlayerID, lerpDuration);
        }));

        action.AddAction(new FEntityActionDelay(lerpDuration));

        // The pre and post delays are used only when a callback is given; without one, cleanup
        // follows the lerp wait directly.
        if (onCompleteCallback != null)
        {
            if (preCallbackDelay > 0.0f)
            {
                action.AddAction(new FEntityActionDelay(preCallbackDelay));
            }

            action.AddAction(new FEntityActionCallMethod(delegate { onCompleteCallback(); }, true));

            if (postCallbackDelay > 0.0f)
            {
                action.AddAction(new FEntityActionDelay(postCallbackDelay));
            }
        }
        action.AddAction(new FEntityActionCallMethod(delegate
        {
            ClearCameraFocus(camPlayerID);
            SetCameraPanStateForPlayer(camPlayerID, false);
        }, true));
        action.UseScaledTime = true;

        // The sequence runs from the unit's own action list, so the pan and its cleanup progress
        // only through that unit.
        unit.AddAction(action);
    }

    /// <summary>
    /// Same sequence as PanCameraToUnit, except that it focuses a sim position. refUnit only hosts
    /// the actions, and onPanStart, when given, runs just before the focus call, after the initial
    /// delay.
    /// </summary>
    public void PanCameraToSimPos(Vector3 simPos, FUnit refUnit, int camPlayerID, float initialDelay, float preCallbackDelay, float postCallbackDelay, float lerpDuration, System.Action onCompleteCallback, System.Action onPanStart)
    {
        if (refUnit == null)
        {
            return;
        }

        if (GetPlayer(camPlayerID) == null)
        {
            return;
        }

        FEntityActionSequence action = new FEntityActionSequence();
        SetCameraPanStateForPlayer(camPlayerID, true);

        if (initialDelay > 0.0f)
        {
            action.AddAction(new FEntityActionDelay(initialDelay));
        }

        action.AddAction(new FEntityActionCallMethod(delegate 
        {
            if (onPanStart != null)
            {
                onPanStart();
            }
            SetCameraFocusSimPos(simPos, camPlayerID, lerpDuration);
        }));

        action.AddAction(new FEntityActionDelay(lerpDuration));

        if (onCompleteCallback != null)
        {
            if (preCallbackDelay > 0.0f)
            {
                action.AddAction(new FEntityActionDelay(preCallbackDelay));
            }

            action.AddAction(new FEntityActionCallMethod(delegate { onCompleteCallback(); }, true));

            if (postCallbackDelay > 0.0f)
            {
                action.AddAction(new FEntityActionDelay(postCallbackDelay));
            }
        }
        action.AddAction(new FEntityActionCallMethod(delegate { ClearCameraFocus(camPlayerID); SetCameraPanStateForPlayer(camPlayerID, false); }, true));
        action.UseScaledTime = true;

        refUnit.AddAction(action);
    }

    // Maps
    public void ShowMap(int playerID, bool show)
    {
        // The chain resolves player, then control unit, then that unit's camera helper; a missing
        // link at any step makes the call do nothing.
        FPlayer player = GetPlayer(playerID);
        if (player == null) return;

        FUnit controlUnit = player.ControlUnit;
        if (controlUnit == null) return;

        FCameraHelper camera = GetCameraHelperForControlUnit(controlUnit);
        if (camera == null) return;

        if (show)
        {
            camera.Camera.orthographicSize = 6;
            camera.InMapMode = true;
        }
        else
        {
            // The default size is restored only when the camera was in map mode, so hiding a map
            // that isn't shown leaves any zoom set elsewhere untouched.
            if (camera.InMapMode)
            {
                camera.Camera.orthographicSize = camera.DefaultOrthoSize;
            }
            camera.InMapMode = false;
        }
    }

    protected void HideMap(int playerID)
    {
        ShowMap(playerID, false);
    }

    /// <summary>
    /// Yields an end-of-frame wait on every frame with no exit, so it runs until its coroutine is
    /// stopped or its host object is destroyed.
    /// </summary>
    IEnumerator DoEndOfFrame()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Coroutine that loads a world. It waits 0.1 seconds and one more frame, then returns without
    /// doing anything if there is no world manager. Every failure further on also ends the
    /// coroutine with yield break, so callers get no error.
    /// </summary>
    public static IEnumerator Init(string worldName, FPlayerStartParams startParams = null)
    {
        yield return new WaitForSeconds(0.1f);
        yield return null;

        if (FApp.WorldManager == null)
            yield break;
        
        // io_newGameDebug is set only on the load-from-save path; when it is non-null, the
        // world-creation block below is skipped after the scene loads.
        FFateSaveGameDebug io_newGameDebug = null;
        bool loadFromSave = false;
        if (startParams != null)
        {
            // With null startParams, loadFromSave and newGamePlus both stay false, so an empty
            // world name always starts a new game.
            loadFromSave = !startParams.ForceNew;
        }
        bool newGamePlus = false;
        if (startParams != null)
        {
            newGamePlus = startParams.NewGamePlus;
        }

        // Pick a world
        if (string.IsNullOrEmpty(worldName))
        {
            //Check for New Game+
            if(!loadFromSave || newGamePlus || !FFateSaveGameManager.HaveCurrentGame)
            {
                // A new game is created when not loading from a save, when starting new game plus,
                // or when no current game exists; player meta is reset in every case.
                FFateSaveGameManager.CreateGame();
                if (FApp.PlayerMeta != null)
                    FApp.PlayerMeta.Reset();
            }
            else // Load From Save
            {
                // The saved campaign's world name is used only when it is non-empty; otherwise
                // worldName stays empty and falls through to the demo or default world below.
                FFateSaveGameCampaign saveCampaign = FFateSaveGameManager.CurrentGame.Campaign;
                if (saveCampaign != null && !string.IsNullOrEmpty(saveCampaign.CurrentProtoWorldName))
                    worldName = saveCampaign.CurrentProtoWorldName;

                io_newGameDebug = FFateSaveGameManager.CurrentGame.Debug;

                if (FApp.PlayerMeta != null)
                    FApp.PlayerMeta.Reset();
            }
        }

        // If nothing specific, try the demo, and eventually fall back to the default world.
        if (string.IsNullOrEmpty(worldName))
        {
            // A configured demo name takes precedence over the world manager's default.
            if (!string.IsNullOrEmpty(FConfig.DemoName))
                worldName = FConfig.DemoName;
            else
                worldName = FApp.WorldManager.DefaultWorldName;
        }

        FProtoWorld worldToUse = null;
        // Case-insensitive match that takes the first hit, so "forest" finds a key "Forest". A
        // name with no match ends the coroutine before any scene changes.
        foreach (KeyValuePair<string, FProtoWorld> kvp in FApp.WorldManager.ProtoWorlds)
        {
            if (string.Compare(kvp.Key, worldName, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                worldToUse = kvp.Value;
                break;
            }
        }
        
        if (worldToUse == null)
            yield break;

        // Any running minigame scene is unloaded before the next world is handled.
        if (FApp.CurrentMinigame != null)
        {
            yield return SceneManager.UnloadSceneAsync(FApp.CurrentMinigame.MinigameName);
            FApp.CurrentMinigame = null;
        }

        // Minigame worlds never create a world component. Only "Minecart" loads a scene additively
        // and makes it active; any other minigame name loads nothing but is still recorded as the
        // current minigame.
        if (!string.IsNullOrEmpty(worldToUse.MinigameName))
        {
            string worldSceneName = worldToUse.MinigameName;
            switch (worldSceneName)
            {
                case "Minecart":
                    yield return SceneManager.LoadSceneAsync(worldToUse.MinigameName, LoadSceneMode.Additive);
                    SceneManager.SetActiveScene(SceneManager.GetSceneByName(worldToUse.MinigameName));
                    break;
            }
            FApp.CurrentMinigame = worldToUse;
            yield break;
        }
        else
        {
            // Every proto world in the same map pack is initialised, worldToUse included, because
            // it matches its own pack.
            foreach (var adjacentWorld in FApp.WorldManager.ProtoWorlds.Values.Where(world => world.MapPack == worldToUse.MapPack))
            {
                adjacentWorld.Init();
            }
        }
        
        if (!worldToUse.Initialized)
            yield break;

        string sceneName = worldToUse.SceneName;
        if (string.IsNullOrEmpty(sceneName))
        {
            // A world without a scene name loads the scene named "Default".
            sceneName = "Default";
        }
        // Load the scene
        yield return LoadScene(sceneName, null);

        // Creation debug shouldn't create a world
        if (io_newGameDebug == null)
        {
            // Create a new world
            GameObject go = new GameObject("World");
            // The component class is found by name as "FWorld" plus the special map type. For
            // example, type "X" resolves to FWorldX, and an empty type resolves to FWorld itself.
            // If no class matches, the coroutine stops after the scene has loaded, leaving no
            // world.
            string specialType = "";
            if (FCoreUtil.Valid(worldToUse.SpecialMapType))
            {
                specialType = worldToUse.SpecialMapType;
            }
            System.Type worldClass = System.Type.GetType("FWorld" + specialType);
            if (worldClass == null)
                yield break;
            FWorld w = (FWorld)go.AddComponent(worldClass);
            // FApp.World is assigned before any setup, so code reached from DoPostLoadSceneA can
            // already find it.
            FApp.World = w;

            // and init it
            w.ProtoWorld = worldToUse;
            FTilesetManager.SetTilesetInfo(worldToUse.TilesetInfo);
            if (newGamePlus)
            {
                // New game plus flags the player meta and unlocks all characters, using a context
                // taken from the newly created world.
                FApp.PlayerMeta.SetNewGamePlus(true);
                FApp.PlayerMeta.UnlockAllPlayerCharacters(w.CreateContext());
            }
            w.mFirstUpdate = true;
            w.WorldName = worldToUse.Name;
            w.MapFile = worldToUse.MapFile;
            FInputManager.Instance.RegisterInputHandler(w);

            // The world's own post-load coroutine is awaited, and InitComplete is set only after
            // it finishes.
            yield return w.StartCoroutine(w.DoPostLoadSceneA(startParams));
            w.InitComplete = true;

            // Flash the offscreen markers of all units
            foreach (FUnit unit in w.mUnits.Values)
            {
                // Each unit present after post-load gets its offscreen markers flashed once.
                unit.FlashOffscreenMarkers();
            }
        }
    }

    /// <summary>
    /// Creates a bare world object with the base FWorld component, without the proto world, tileset
    /// or input setup that Init performs.
    /// </summary>
    public static FWorld Allocate()
    {
        GameObject go = new GameObject("World");
        return go.AddComponent<FWorld>();
    }

    /// <summary>
    /// In low-memory mode, resources are freed first. The main scene is loaded in Single mode,
    /// which replaces the loaded scenes; each additive scene then loads in list order, and each
    /// load is awaited. Init passes null, so only the main scene loads there.
    /// </summary>
    public static IEnumerator LoadScene(string sceneName, List<string> additiveScenes)
    {
        if (FPerformanceManager.LowMemoryMode)
            FApp.FreeResources();

        yield return FAssetBundleManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
        
        // Load additional scenes additively
        if (additiveScenes != null)
        {
            foreach (var additiveScene in additiveScenes)
            {
                yield return FAssetBundleManager.LoadSceneAsync(additiveScene, LoadSceneMode.Additive);
            }
            
        }

        yield return null;
        yield return null;
    }



    protected void FindLevelObjects()
    {
        FTriggerPath[] tps = Object.FindObjectsOfType<FTriggerPath>();
        foreach (FTriggerPath path in tps)
        {
            // Trigger paths are indexed by name. The first path found with a name wins, and
            // unnamed paths are not indexed.
            if (!string.IsNullOrEmpty(path.Name) && !mTriggerPaths.ContainsKey(path.Name))
                mTriggerPaths.Add(path.Name, path);
        }

        FZoneInfo[] zis = Object.FindObjectsOfType<FZoneInfo>();
        foreach (FZoneInfo zi in zis)
        {
            // Each zone info gets a zone that links back to it. All zones go into mZones, but only
            // named ones, first come, are indexed by name.
            FZone z = new FZone(zi);
            zi.Zone = z;
            mZones.Add(z);

            if (!string.IsNullOrEmpty(z.Name) && !mZonesByName.ContainsKey(z.Name))
                mZonesByName.Add(z.Name, z);
        }
        
        // Create spawn units
        FUnitPlacement[] ups = Object.FindObjectsOfType<FUnitPlacement>();
        foreach (FUnitPlacement up in ups)
        {
            // Placements that don't spawn automatically are stored under each of their unique
            // tags, first placement per tag, for later use by SpawnUniquePlacement.
            if (!up.SpawnAutomatically)
            {
                foreach (string uniqueTag in up.GetUniqueTagNames())
                {
                    if (!mUnspawnedUnitPlacements.ContainsKey(uniqueTag))
                        mUnspawnedUnitPlacements.Add(uniqueTag, up);
                }

                continue;
            }

            // Automatic placements spawn only when ShouldSpawn agrees. Their units join mNewUnits,
            // so the post-create and save passes reach them.
            if (up.ShouldSpawn())
            {
                FUnit unit = up.Spawn(this);
                mNewUnits.Add(unit);
            }
        }

        // The null-conditional chain yields null when there is no current game, no campaign, no
        // worlds collection or no entry for this world name; in that case no saved spawns are
        // restored.
        List<FFateSaveGameWorldUnit> spawnedUnits = FFateSaveGameManager.CurrentGame?.Campaign?.Worlds?.Get(WorldName, null)?.SpawnedUnits;

        List<string> loadedUnitNames = new List<string>();

        // Create spawned from xml units
        if (spawnedUnits != null)
        {
            foreach (FFateSaveGameWorldUnit unit in spawnedUnits)
            {
                // Saved spawns are skipped with a warning when their proto unit or player is
                // unknown, and skipped silently when the proto is excluded from saves. Otherwise
                // each is recreated with its saved position, facing and unique name.
                FProtoUnit proto = FProtoUnitManager.GetProtoUnit(unit.ProtoUnitName);
                if (proto == null)
                {
                    FCoreUtil.Warning("Spawned unit from save has unknown protounit " + unit.ProtoUnitName + ": " + unit.ToString());
                    continue;
                }

                if (proto.IsTag(FSimTagManager.ExcludeFromSaveTagID))
                    continue;
                
                FPlayer player = GetPlayer(unit.PlayerID);
                if (player == null)
                {
                    FCoreUtil.Warning(string.Format("Spawned unit from save has unknown player ID {0}: {1}", unit.PlayerID, unit.ToString()));
                    continue;
                }

                FUnit spawnFromSave = CreateUnit(proto, player.Name, unit.SimPosition, unit.Facing, true, unit.UniqueName);

                mNewUnits.Add(spawnFromSave);
                loadedUnitNames.Add(unit.UniqueName);
            }
        }

        // Collect all signal booleans
        FSignalBoolean[] sbs = Object.FindObjectsOfType<FSignalBoolean>();
        foreach (FSignalBoolean sb in sbs)
        {
            // Each signal boolean spawns a unit; its scene object is destroyed only at the end of
            // this method, after signals and save state are done.
            FUnit unit = sb.Spawn(this);
            mNewUnits.Add(unit);
        }

        // Spawn New Signals
        FSignalPlacement[] sps = Object.FindObjectsOfType<FSignalPlacement>();
        foreach (FSignalPlacement sp in sps)
        {
            // Signal placements are handled after all spawning, because SpawnSignalPlacement
            // resolves both ends by unique unit name.
            SpawnSignalPlacement(sp);
        }

        // After setting up everything do post creates before ai to allow components etc to be retrieved.
        DoPostCreates();     
        // Must follow DoPostCreates, because this call applies saved state to mNewUnits and then
        // clears it.
        ApplyNewUnitStatesFromSave();

        // Get rid of old signal booleans
        foreach (FSignalBoolean sb in sbs)
        {
            Object.Destroy(sb.gameObject);
        }
    }

    /// <summary>
    /// Calls PostCreate on each non-null unit in mNewUnits in index order. It does not clear the
    /// list; ApplyNewUnitStatesFromSave does that.
    /// </summary>
    public void DoPostCreates()
    {
        // Call after all initial units have been spawned and signals have been created but BEFORE anything else.
        for (int i = 0; i < mNewUnits.Count; ++i)
        {
            FUnit unit = mNewUnits[i];
            if (unit != null)
                unit.PostCreate();
        }
    }

    /// <summary>
    /// Restores saved state to newly created units in two passes, matching save entries by unit
    /// Guid. Units that are null or have no AI are skipped. The first pass, which also skips protos
    /// excluded from saves, applies AI state, hitpoints, facing, triggers and, if the proto allows
    /// it, position. The second pass calls PostApplySavedState only after every unit has its base
    /// state. mNewUnits is cleared at the end.
    /// </summary>
    public void ApplyNewUnitStatesFromSave()
    {
        FFateSaveGameWorld saveWorld = FFateSaveGameManager.GetWorldSaveFromCurrent(ProtoWorld.Name);
        // Comparing with true turns a null result (no game or no campaign) into false.
        bool partialReset = FFateSaveGameManager.CurrentGame?.Campaign?.ShouldPartiallyReset(ProtoWorld.Name) == true;

        for (int i = 0; i < mNewUnits.Count; ++i)
        {
            FUnit unit = mNewUnits[i];
            if (unit == null)
                continue;

            FProtoUnit proto = unit.ProtoUnit;

            if (proto.IsTag(FSimTagManager.ExcludeFromSaveTagID))
                continue;

            FUnitAI ai = unit.AI;
            if(ai == null)
                continue;

            FUnitPlacement unitPlacement = unit.Placement;

            FFateSaveGameWorldUnit savedWorldUnit;
            if (saveWorld != null && saveWorld.TryGetWorldUnit(unit.Guid, out savedWorldUnit))
            {
                // Without a partial reset, every saved unit is restored. With one, units tagged
                // ResetOnWorldMapLoad keep their freshly spawned state.
                if (!partialReset || !unit.IsTag(FSimTagManager.ResetOnWorldMapLoad))
                {
                    ai.ApplySavedState(savedWorldUnit);
                    unit.SetHitpoints(savedWorldUnit.Hitpoints);
                    unit.Facing = savedWorldUnit.Facing;
                    if (unit.Triggers != null)
                        unit.Triggers.UpdateFromSave(savedWorldUnit.Triggers);

                    // A unit might not want to be moved by a save system (like the player), determined by its ProtoUnitName.
                    if (proto.RestoreSavedPosition)
                    {
                        unit.SetSimPosition(savedWorldUnit.SimPosition, false, false);
                    }
                }
            }
        }

        // The second pass checks the same save-entry and reset rules as the first, so only units
        // restored above get the post-apply step.
        for (int i = 0; i < mNewUnits.Count; ++i)
        {
            FUnit unit = mNewUnits[i];
            if (unit == null)
                continue;

            FProtoUnit proto = unit.ProtoUnit;

            FUnitAI ai = unit.AI;
            if (ai == null)
                continue;

            FUnitPlacement unitPlacement = unit.Placement;
            FFateSaveGameWorldUnit savedWorldUnit;
            if (ai != null && saveWorld != null && saveWorld.TryGetWorldUnit(unit.Guid, out savedWorldUnit))
            {
                if (!partialReset || !unit.IsTag(FSimTagManager.ResetOnWorldMapLoad))
                {
                    ai.PostApplySavedState(savedWorldUnit);
                }
            }
        }

        // We're done 
        mNewUnits.Clear();
    }

    /// <summary>
    /// Turns a placed signal into runtime logic links. The source unit name comes from From, and
    /// the named public output pin gives the chunk and pin. Each trigger signal placement adds an
    /// outgoing trigger signal to that chunk. Then a signal is sent to a unit's public input pin or
    /// to one of six room pins, and the unit target wins when both exist. Only a run that reaches
    /// the end destroys the placement object; early returns keep it.
    /// </summary>
    protected void SpawnSignalPlacement(FSignalPlacement s)
    {
        if (s == null)
            return;

        /************************ Trigger Signal **************************/
        // From address
        string fromUnitName = string.Empty;

        FUnitPlacement fromUnit = s.From as FUnitPlacement;
        // fromUnitName starts empty, so a unit placement name is taken first, and a signal boolean
        // name is used only when the placement gave none.
        if (fromUnit != null && string.IsNullOrEmpty(fromUnitName) && !string.IsNullOrEmpty(fromUnit.UnitName))
            fromUnitName = fromUnit.UnitName;

        FSignalBoolean fromBool = s.From as FSignalBoolean;
        if (fromBool != null && string.IsNullOrEmpty(fromUnitName) && !string.IsNullOrEmpty(fromBool.UnitName))
            fromUnitName = fromBool.UnitName;

        FUnit fromUnitObj = GetUnitByUniqueName(fromUnitName);
        if (fromUnitObj == null)
            return;

        if (string.IsNullOrEmpty(s.FromPinName))
            return;

        if (fromUnitObj.ProtoUnit == null)
            return;

        FProtoPinAlias fromPinAlias = fromUnitObj.ProtoUnit.PublicOutputPins.Find(x => x.Name == s.FromPinName);
        if (fromPinAlias == null)
            return;

        string fromChunkName = fromPinAlias.ChunkName;
        FPin fromPin = fromPinAlias.Pin;

        // Tokenize FROM address
        FSignalAddress fromSignalAddress = FSignalAddress.CreateFromString(fromUnitName + "." + fromChunkName + "." + fromPin.ToString(), fromUnitObj, false);

        FLogicChunk lc = fromSignalAddress.GetLogicChunk();
        if (lc == null)
            return;

        // Records whether any trigger signal was added, so a placement with trigger signals but no
        // target still gets destroyed.
        bool addOutgoing = false;

        if (s.TriggerSignalPlacements != null)
        {
            foreach (FTriggerSignalPlacement tsp in s.TriggerSignalPlacements)
            {
                FTriggerSignal triggerSignal = new FTriggerSignal(fromPin, tsp.TriggerName, tsp.SignalType);
                lc.AddOutgoingTriggerSignal(triggerSignal);
                addOutgoing = true;
            }
        }

        /************************* Activation Signal *****************************/
        FProtoRoomInfo tori = s.To as FProtoRoomInfo;
        string toRoomName = string.Empty;
        if (tori != null && !string.IsNullOrEmpty(tori.RoomName))
            toRoomName = tori.RoomName;
        FRoom toRoom = GetRoomByName(toRoomName);

        FUnitPlacement toUnitOrigin = s.To as FUnitPlacement;
        string toUnitName = string.Empty;
        if (toUnitOrigin != null && !string.IsNullOrEmpty(toUnitOrigin.UnitName))
            toUnitName = toUnitOrigin.UnitName;

        FSignalBoolean toSignalOrigin = s.To as FSignalBoolean;
        // When To is a signal boolean with a name, its name replaces any name taken from a unit
        // placement.
        if (toSignalOrigin != null && !string.IsNullOrEmpty(toSignalOrigin.UnitName))
            toUnitName = toSignalOrigin.UnitName;
            
        FUnit toUnit = GetUnitByUniqueName(toUnitName);

        // With no target unit, no target room and no trigger signals, the placement is left in
        // place and nothing is wired.
        if (toUnit == null && toRoom == null && !addOutgoing)
            return;

        if (toUnit != null)
        {
            // To: Units Handling
            if (string.IsNullOrEmpty(s.ToPinName))
                return;

            if (toUnit.ProtoUnit == null)
                return;

            FProtoPinAlias toPinAlias = toUnit.ProtoUnit.PublicInputPins.Find(x => x.Name == s.ToPinName);
            if (toPinAlias == null)
                return;

            if (fromUnitObj.AI == null)
                return;

            string toChunkName = toPinAlias.ChunkName;
            FPin toPin = toPinAlias.Pin;

            // Tokenize TO adress
            FSignalAddress toSignalAddress = FSignalAddress.CreateFromString(toUnitName + "." + toChunkName + "." + toPin.ToString(), toUnit, true);
            
            FSignal signal = FSignal.Create(fromSignalAddress, toSignalAddress, 
                s.CameraReveal, s.SecretDiscovered, s.FlagIndex);

            if (signal.IsValid())
                fromSignalAddress.GetLogicChunk().AddOutgoingSignal(signal);
        }
        else if (toRoom != null)
        {
            // TO: Room Handling
            if (s.ToPinName != "PowerOn" &&
                s.ToPinName != "PowerOff" &&
                s.ToPinName != "AlarmOn" &&
                s.ToPinName != "AlarmOff" && 
                s.ToPinName != "FlickerOn" &&
                s.ToPinName != "FlickerOff")
                return;

            // Room addresses take the form "Rooms.<room>.<pin>" and are resolved with the source
            // unit as reference.
            FSignalAddress toSignalAddress = FSignalAddress.CreateFromString("Rooms." + toRoomName + "." + s.ToPinName, fromUnitObj, true);
            
            FSignal signal = FSignal.Create(fromSignalAddress, toSignalAddress, 
                s.CameraReveal, s.SecretDiscovered, s.FlagIndex);
            
            if (signal.IsValid())
                fromSignalAddress.GetLogicChunk().AddOutgoingSignal(signal);
        }

        // Remove it
        Object.Destroy(s.gameObject);
    }

    /// <summary>
    /// For every unit in mUnits, builds the signals listed on its proto from address strings,
    /// resolving both ends against that unit. A signal is added to the source chunk only when
    /// valid, with no camera reveal or secret and flag index 0.
    /// </summary>
    protected void LoadLogicChunkSignals()
    {
        foreach (KeyValuePair<int, FUnit> kvp in mUnits)
        {
            FUnit unit = kvp.Value;
            FProtoUnit proto = unit.ProtoUnit;

            if (proto == null)
                continue;

            List<FProtoSignalAddress> psas = proto.ProtoSignals;

            if (psas == null)
                continue;

            for (int i = 0, e = psas.Count; i < e; ++i)
            {
                FSignalAddress from = FSignalAddress.CreateFromString(psas[i].FromAddressString, unit, false);
                FSignalAddress to = FSignalAddress.CreateFromString(psas[i].ToAddressString, unit, true);

                FSignal signal = FSignal.Create(from, to, false, false, 0);
                if (signal.IsValid())
                    from.GetLogicChunk().AddOutgoingSignal(signal);
            }
        }
    }

    /// <summary>
    /// Reads the Name attribute of three loot-table elements directly under root; later duplicates
    /// overwrite earlier ones, and other nodes are ignored.
    /// </summary>
    protected void ReadLoot(XmlElement root)
    {
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
                continue;

            XmlElement elem = node as XmlElement;
            if (elem.Name == "FirstWinLootTable")
                FirstWinLootTableName = elem.GetAttrib("Name");
            else if (elem.Name == "WinLootTable")
                WinLootTableName = elem.GetAttrib("Name");
            else if (elem.Name == "LossLootTable")
                LossLootTableName = elem.GetAttrib("Name");
        }
    }

    protected void LoadTriggers(XmlElement worldTriggers, bool globalTriggers = true)
    {
        // A fresh manager replaces any previous one. Global triggers are imported only when
        // requested, and world XML triggers are loaded after them.
        Triggers = new FTriggerManager();

        if (globalTriggers)
            Triggers.ImportTriggers(FApp.GlobalTriggers);

        Triggers.LoadXml(worldTriggers);

        // Store a partial list of triggers in quest and also add the triggers for the current chapter.
        GenerateTriggersFromQuests();

        // Need to initialize before applying save information.
        Triggers.Initialize(CreateContext());

        FFateSaveGameCampaign campaignState = FFateSaveGameManager.CurrentGame?.Campaign;
        if (campaignState != null && Triggers != null)
        {
            // Saved global trigger state is applied first, followed by this world's own saved
            // triggers.
            Triggers.UpdateFromSave(campaignState.GlobalTriggers);
            FFateSaveGameWorld currentWorldSave = campaignState.GetWorldSave(this.ProtoWorld.Name);
            if(campaignState != null)
                Triggers.UpdateFromSave(currentWorldSave.WorldTriggers);
        }
    }

    // Iterates over all protoquests and if their chapter number matches the current save chapter, adds their starttrigger and nonoptional objectives complete triggers to the world.
    public void GenerateTriggersFromQuests()
    {
        List<FTrigger> triggersToActivateOnStart = new List<FTrigger>();

        foreach (KeyValuePair<string, FProtoQuest> kvp in FMeta.QuestManager.ProtoQuests)
        {
            FProtoQuest quest = kvp.Value;
            if (quest == null)
                continue;

            bool questAlreadyComplete = false;
            if(FApp.PlayerMeta?.PlayerQuestManager?.CompletedQuests != null)
                questAlreadyComplete = FApp.PlayerMeta.PlayerQuestManager.CompletedQuests.Contains(quest.DBID);
            if(questAlreadyComplete)
                continue;

            // Filter quests ahead of our save state, but include unlocked
            bool canSkipBecauseIsFutureChapter = quest.Chapter >= 0 && quest.Chapter > (FApp.PlayerMeta.CurrentChapter + 1);
            if (canSkipBecauseIsFutureChapter)
                continue;

            bool hasUnlockedQuest = false;
            bool hasAddedQuest = false
                ;
            // Without player meta or a quest manager, both flags stay false, so quests are treated
            // as neither unlocked nor added.
            if (FApp.PlayerMeta != null && FApp.PlayerMeta.PlayerQuestManager != null)
            {
                hasUnlockedQuest = FApp.PlayerMeta.PlayerQuestManager.HasUnlockedQuest(quest);
                hasAddedQuest = FApp.PlayerMeta.PlayerQuestManager.HasQuest(quest.DBID);
            }

            // Add unlock trigger, but only trigger if we're missing part of a save
            if (quest.UnlockTrigger != null)
            {
                FTrigger tUnlock = quest.UnlockTrigger.DeepCopy();

                // Unlock triggers are added only for quests that aren't unlocked yet. Auto-unlock
                // ones are activated and queued for checking, but only when the manager already
                // has a context.
                if (!hasUnlockedQuest)
                {
                    if (Triggers.Context != null && quest.AutoUnlock)
                    {
                        tUnlock.Activate();
                        triggersToActivateOnStart.Add(tUnlock);
                    }
                    Triggers.AddTrigger(tUnlock);
                }
            }

            // Add start trigger, but only trigger if we're missing a quest active player flag
            if (quest.StartTrigger != null)
            {
                FTrigger tStart = quest.StartTrigger.DeepCopy();

                // Start triggers are always added; for quests the player already has, they are
                // added deactivated.
                if (hasAddedQuest)
                    tStart.Deactivate();

                Triggers.AddTrigger(tStart);
            }

            // Add complete trigger, activated when the quest is already added and completes automatically
            if (quest.CompleteTrigger != null)
            {
                FTrigger tComp = quest.CompleteTrigger.DeepCopy();

                // Complete triggers are always added, and activated only when the quest is already
                // added and completes automatically.
                if (hasAddedQuest)
                {
                    if (quest.AutoComplete)
                    {
                        tComp.Activate();
                    }
                }
                Triggers.AddTrigger(tComp);
            }
        }

        // Queued unlock triggers are checked only after every quest's triggers have been added.
        if (Triggers.Context != null)
        {
            foreach (FTrigger trigger in triggersToActivateOnStart)
            {
                Triggers.CheckTrigger(trigger);
            }
        }
    }

    protected bool LoadRules(XmlElement root)
    {
        return true;
    }

    /// <summary>
    /// Spawns the placement stored under uniqueTag and removes all of that placement's tags, so
    /// another tag can't spawn it again. Returns true whenever a placement was found, whatever
    /// Spawn did; an unknown or already used tag returns false.
    /// </summary>
    public bool SpawnUniquePlacement(string uniqueTag)
    {
        bool loadAttempted = false;

        FUnitPlacement placement;
        if (mUnspawnedUnitPlacements.TryGetValue(uniqueTag, out placement))
        {
            loadAttempted = true;
            placement.Spawn(this);
            foreach (string uniqueTagName in placement.GetUniqueTagNames())
            {
                mUnspawnedUnitPlacements.Remove(uniqueTagName);
            }
        }

        return loadAttempted;
    }

    protected void PostLoadXml()
    {
        // Calls PostLoad on each unit currently in mUnits.
        foreach (FUnit unit in mUnits.Values)
        {
            unit.PostLoad();
        }
    }

    public void CheckAndSetupCoOp()
    {
        // Solo play only updates the solo camera with 0; co-op goes through the co-op change
        // handler.
        if(!FApp.IsCoOp)
        {
            UpdateSoloCamera(0);
            return;
        }
        OnCoopChanged(true);
    }

    /// <summary>
    /// Builds keys such as "Chapter.2.Title" and "Chapter.2.SubTitle", and both must localize to
    /// non-empty text. Chapter 0 counts as valid without any lookup check when the demo name
    /// contains "Demo001".
    /// </summary>
    public bool ChapterTitleValid(int chapterIdx)
    {
        string titleTextKey = "Chapter." + chapterIdx + ".Title";
        string localizedTitle = FLoc.GetString(titleTextKey);

        if (!string.IsNullOrEmpty(FConfig.DemoName) && chapterIdx == 0)
        {
            if (FConfig.DemoName.Contains("Demo001"))
                return true;
        }

        if (string.IsNullOrEmpty(localizedTitle))
            return false;
        
        string subTextKey = "Chapter." + chapterIdx + ".SubTitle";
        string localizedSubtitle = FLoc.GetString(subTextKey);
        if (string.IsNullOrEmpty(localizedSubtitle))
        {
            return false;
        }


        return true;
    }
}
