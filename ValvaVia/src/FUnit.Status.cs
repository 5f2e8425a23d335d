/*
 * Gathers per-unit helpers for an FUnit: queueing animations, converting between facings and
 * direction vectors, outlines and gamepad input prompts, flyoff text, attachments and gear,
 * clamped hitpoint/energy/stamina setters, buffs, stuns, combat checks and item dropping. Facing
 * conversions read the static FacingsAndVectors table, and the action queries walk mActionList,
 * while AddAction/RemoveAction go to the separate mEntityActionList. Buff removal and expiry share
 * the static scratch list sInstancesToRemove, which is cleared after each use so the next caller
 * finds it empty. Teardown runs in a fixed order: QueueForRemoval empties the inventory, notifies
 * the AI and then hands the unit to the world; ReleaseStuff detaches the unit from tile,
 * GameObject, zones and room before firing release handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using System.Linq;

public partial class FUnit : FVisObject, FGOTreeItemInterface, IAnim2DTagResponder, IEntity, ISimTagContainer, ISaveRef
{
    #region Anim
    /// <summary>
    /// The AI may first swap the requested name for its own anim name; the name is then resolved to
    /// a numeric type, and a negative ID means no such anim, so false is returned without touching
    /// the controller.
    /// </summary>
    public bool QueueAnim(string animType, bool loop = true)
    {
        // Try to remap an igor anim name first, 
        if (mAI != null)
        {
            animType = mAI.GetAnimName(animType);
        }

        int animID = FAnim2DDefManager.GetAnimTypeID(animType);
        if (animID < 0) 
        {            
            return false;
        }
        return QueueAnim(animID, loop);
    }

    public bool QueueAnim(int type, bool loop = true)
    {
        // A unit with no anim controller reports failure instead of queueing; otherwise the
        // controller's own result is returned.
        if (mAnimController == null) return false;

        return mAnimController.QueueAnim(type, loop);       
    }

    public float GetCurrentAnimLength()
    {
        // Returns 0 when there is no controller or no animators, and also when nothing is playing,
        // so callers can treat 0 as "no current anim".
        if (mAnimController == null || mAnimController.Animators == null || mAnimController.Animators.Length == 0)
        {
            return 0f;
        }

        // Only the first animator is consulted, so units with several animators report the length
        // of that one alone.
        if(!mAnimController.IsAnimating() )
        {
            return 0f;
        }
        // Just use the first one for now
        return mAnimController.Animators[0].GetCurrentAnimLength();
    }

    #endregion

    #region Directions

    /// <summary>
    /// Derived from Facing: the 2D facing vector (x, y) is laid onto the ground plane as (x, 0, y),
    /// so a facing vector of (1, 0) yields (1, 0, 0). The setter discards the value, so facing can
    /// only be changed through Facing itself.
    /// </summary>
    public override Vector3 Forward
    {
        get
        {
            Vector2 dir = GetDirFromFacing();
            return new Vector3(dir.x, 0, dir.y);
        }
        set {
        }
    }

    public Vector3 GetPlayerInputForward()
    {
        // The stick direction is used only in gamepad mode, for a player-control unit, when the
        // controller reports a direction; every other case falls back to the facing-based Forward.
        if( FInputManager.GamepadMode && IsAPlayerControlUnit())
        {
            FWorldPlayerController controller = Player.PlayerController;
            if (controller != null)
            {
                Vector3 playerInputForward = Vector3.zero;

                if (controller.GetPlayerInputDirection(out playerInputForward))
                {
                    return playerInputForward;
                }

            }
        }
        return Forward;
    }

    #region Static
    public static FAnim2DEntry.AnimFacing GetFacingFromDir(Vector3 worldDir3D, FAnim2DEntry.AnimFacing defaultFacing)
    {
        // The height component is dropped and the XZ direction normalized. The facing whose table
        // vector has the largest dot product wins, and the strict comparison keeps the first entry
        // on a tie. Example: (3, 0, -1) normalizes to about (0.95, -0.32), so a table vector of
        // (1, 0) scores 0.95 and beats (0, -1) at 0.32.
        FAnim2DEntry.AnimFacing bestFacing = defaultFacing;
        float distanceMag = worldDir3D.magnitude;

        Vector2 dir = new Vector2(worldDir3D.x, worldDir3D.z);
        Vector2 normalDir = dir.normalized;        

        // A zero-length direction has no meaningful angle, so the caller's defaultFacing is
        // returned unchanged.
        if (!FUtil.Approximately(dir, Vector2.zero))
        {
            float bestDotProduct = float.MinValue;

            for (int i = 0; i < FUnit.FacingsAndVectors.Count; ++i)
            {
                float dotProduct = Vector2.Dot(FUnit.FacingsAndVectors[i].Item2, normalDir);
                if (dotProduct > bestDotProduct)
                {
                    bestFacing = FUnit.FacingsAndVectors[i].Item1;
                    bestDotProduct = dotProduct;
                }
            }
        }        
        return bestFacing;
    }

    public Vector2 GetDirFromFacing()
    {
        return GetDirFromFacing(Facing);
    }

    /// <summary>
    /// Linear search of the facing table; a facing with no entry yields Vector2.zero, which Forward
    /// then turns into a zero vector.
    /// </summary>
    public static Vector2 GetDirFromFacing(FAnim2DEntry.AnimFacing facing)
    {
        for (int i = 0; i < FUnit.FacingsAndVectors.Count; ++i)
        {
            if (facing == FUnit.FacingsAndVectors[i].Item1)
            {
                return FUnit.FacingsAndVectors[i].Item2;
            }
        }
        return Vector2.zero;
    }
    public static FPoint2 GetFPDirFromFacing(FAnim2DEntry.AnimFacing facing)
    {
        Vector2 vd = GetDirFromFacing(facing);

        // The int casts truncate toward zero, so a component such as 0.7 becomes 0 while 1 and -1
        // survive intact.
        return new FPoint2((int)vd.x, (int)vd.y);

    }

    public Vector2 GetTileDirectionToUnit(FUnit other)
    {
        
        // Uses tile positions rather than sim positions, so the result is the normalized XZ tile
        // offset; two units on the same tile get a zero vector, because Unity's Normalize leaves a
        // near-zero vector at zero.
        Vector2 mypos = new Vector2(this.TilePosition.x, this.TilePosition.z);
        Vector2 otherpos = new Vector2(other.TilePosition.x, other.TilePosition.z);

        Vector2 dir = otherpos - mypos;
        dir.Normalize();

        return dir;


    }

    #endregion Static

    #endregion Directions

    #region Outline

    public bool HasOutline()
    {
        // A unit gets an outline if its proto defines an explicit colour or if it can ever move;
        // with no proto it never gets one.
        if(ProtoUnit == null)
        {
            return false;
        }

        if( ProtoUnit.OutlineColor.HasValue)
        {
            return true;
        }

        if( CanEverMove)
        {
            return true;
        }
        return false;
    }

    public void SyncOutline()
    {      
        // Does nothing when outlines are off in config, when there is no GameObject, or when
        // HasOutline is false, so no helper component is added in those cases.
        if( !FConfig.UseOutline)
        {
            return;
        }

        if (GO == null)
        {
            return;
        }

        if(!HasOutline())
        {
            return;
        }

        FOutlineHelper outline = FUtil.GetOrCreateComponent<FOutlineHelper>(GO);
        // Living units use the proto colour if one is set, otherwise blue for a human-owned player
        // and red for anyone else; at zero hitpoints the outline is switched off.
        if (Hitpoints > 0)
        {
            if (ProtoUnit.OutlineColor.HasValue)
            {
                outline.OutlineColor = ProtoUnit.OutlineColor.Value;
            }
            else
            {
                if (Player.IsHuman)
                {
                    outline.OutlineColor = new Color(0.0f, 0.0f, 1.0f, 1.0f);
                }
                else
                {
                    outline.OutlineColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);
                }
            }
            outline.enabled = true;
        }
        else
        {
            outline.enabled = false;
        }
    }

    public void ShowOutline(bool show)
    {
        if (GO == null)
        {
            return;
        }

        // The helper is fetched or added once and cached in mOutlineHelper, with red as its first
        // colour; later calls only toggle enabled. This path skips the config and HasOutline
        // checks that SyncOutline makes.
        if (mOutlineHelper == null)
        {
            mOutlineHelper = FUtil.GetOrCreateComponent<FOutlineHelper>(GO);
            mOutlineHelper.OutlineColor = Color.red;
        }

        mOutlineHelper.enabled = show;
    }
    #endregion

    // RELEASING, DEATH, QUEUE OPERATIONS
    #region Death

    
    
    public void AddOnDeathHandler(System.Action<FUnit> handler)
    {
        // The set is created on first use; adding a handler that is already present has no effect,
        // so each handler runs at most once per death.
        if (mOnDeathHandlers == null)
        {
            mOnDeathHandlers = new HashSet<System.Action<FUnit>>();
        }
        mOnDeathHandlers.Add(handler);
    }

    public void RemoveOnDeathHandler(System.Action<FUnit> handler)
    {
        if(mOnDeathHandlers == null)
        {
            return;
        }
        // Removing a handler when none were ever added, or one that is absent, is a no-op.
        mOnDeathHandlers.Remove(handler);

    }
    
    #endregion Death

    #region Release Helpers    

    public void AddOnReleaseHandler(System.Action<FUnit> handler)
    {
        // Created lazily like the death set; duplicate handlers collapse into one entry.
        if(mOnReleaseHandlers == null)
        {
            mOnReleaseHandlers = new HashSet<System.Action<FUnit>>();
        }
        mOnReleaseHandlers.Add(handler);
       
    }

    public void RemoveOnReleaseHandler(System.Action<FUnit> handler)
    {
        if (mOnReleaseHandlers == null)
        {
            return;
        }
        mOnReleaseHandlers.Remove(handler);
    }


    public void ReleaseStuff()
    {
        // Teardown order: tile, GameObject, every zone, the room, the map marker, and last the
        // release handlers, so handlers see a unit already detached from the world structures.
        RemoveFromTile();
        ReleaseGO();

        // The zone count is read once before the loop and each zone is asked to drop this unit by
        // index.
        int zoneCount = Zones.Count;
        for (int i = 0; i < zoneCount; i++)
        {
            Zones[i].RemoveUnit(this);
        }

        if (Room != null)
        {
            Room.RemoveUnit(this);
        }

        // mm remove marker.          
        RemoveDungeonMapMarker();
        if (mOnReleaseHandlers != null)
        {
            // The handlers are enumerated straight from the HashSet, so a handler must not add or
            // remove release handlers while it runs (modifying the set during foreach throws), and
            // their order is not defined.
            foreach (var handler in mOnReleaseHandlers)
            {
                handler(this);
            }
        }           
        
    }
    #endregion Release Helpers

    #region UI-WorldInput

    protected void CreatePromptNode()
    {
        // Starts hidden and gives the default controller sprite to slots 1 and 3, the only player
        // IDs that GetPromptGOForPlayerID maps to a child.
        SetPromptNodeVisible(false);

        SetPromptSprite(1, FInputManager.Instance.mControllerDB.DefaultPromptSprite);
        SetPromptSprite(3, FInputManager.Instance.mControllerDB.DefaultPromptSprite);
    }

    public void SetPromptNodeVisible(bool visible)
    {
        // World input counts as enabled when there is no world page. The prompt is forced hidden
        // unless the game is in gamepad mode and world input is enabled for this unit's PlayerID.
        bool inputMenuActive = true;
        if (FApp.PageWorld != null)
            inputMenuActive = FApp.PageWorld.GetWorldInputEnabled(PlayerID);

        if (!FInputManager.GamepadMode || !inputMenuActive)
            visible = false;

        if (GO != null)
        {
            GameObject prompt1 = GO.FindFirstChild("Prompt");
            if (prompt1 != null)
            {
                // Before toggling, the "Prompt" child's renderers are removed from every camera's
                // FRenderSpecificRenderers list, so no camera keeps managing them per camera.
                foreach (Camera camera in Camera.allCameras)
                {
                    FRenderSpecificRenderers rsr = camera.gameObject.GetComponent<FRenderSpecificRenderers>();
                    if (rsr != null)
                    {
                        var renderers = prompt1.GetComponents<Renderer>();
                        foreach (var renderer in renderers)
                        {
                            rsr.RenderersToManage.Remove(renderer);
                        }
                    }
                }
                prompt1.SetActive(visible);
            }
         }
    }

    private GameObject GetPromptGOForPlayerID(int playerID)
    {
        // Player 1 maps to "Prompt" and player 3 to "Prompt2"; any other ID gets null. GO must be
        // non-null, which both callers check first.
        switch(playerID)
        {
            case 1:
                return GO.FindFirstChild("Prompt");
            case 3:
                return GO.FindFirstChild("Prompt2");
            default:
                return null;
        }
    }

    public void SetPromptNodeVisible(FPlayer player, bool visible)
    {
        // The gating uses this unit's PlayerID, not the ID of the player argument; the argument
        // only picks which prompt child and camera are used.
        bool inputMenuActive = true;
        if (FApp.PageWorld != null)
            inputMenuActive = FApp.PageWorld.GetWorldInputEnabled(PlayerID);

        if (!FInputManager.GamepadMode || !inputMenuActive)
            visible = false;

        if (GO != null)
        {
            GameObject promptGO = GetPromptGOForPlayerID(player.ID);
            if (promptGO != null)
            {
                Camera cameraForPlayer = World.GetCameraForPlayerID(player.ID);
                // Hiding deactivates the prompt and then removes its renderers from that player's
                // camera list. Showing registers the prompt with that player's camera before
                // activating it, and skips registration when the player has no camera.
                if (!visible)
                {
                    promptGO.SetActive(false);
                    FRenderSpecificRenderers rsr = cameraForPlayer?.gameObject.GetComponent<FRenderSpecificRenderers>();
                    if (rsr != null)
                    {
                        var renderers = promptGO.GetComponents<Renderer>();
                        foreach (var renderer in renderers)
                        {
                            rsr.RenderersToManage.Remove(renderer);
                        }
                        return;
                    }
                }
                else
                {
                    if( cameraForPlayer != null)
                    {
                        FRenderSpecificRenderersStatic.RenderSpecificCamera(promptGO, cameraForPlayer);
                    }
                    promptGO.SetActive(visible);
                }
            }
        }
    }

    public void SetPromptSprite(int playerID, Sprite promptSprite)
    {
        // Silently ignores a null sprite, a missing GameObject, a player ID with no prompt child,
        // or a child without a SpriteRenderer.
        if (promptSprite == null)
        {
            return;
        }

        if (GO == null)
        {
            return;
        }

        GameObject promptChild = GetPromptGOForPlayerID(playerID);
        if( promptChild == null)
        {
            return;
        }
        SpriteRenderer sr = promptChild.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.sprite = promptSprite;
        }
    }

    public bool CanSelect()
    {
        // Units are always selectable; Select simply stores the flag.
        return true;
    }

    public void Select(bool v)
    {
        Selected = v;
    }
    #endregion

    // Damage Spawns
    #region Damage    

    public void FlyoffDamage(int damage, int damageTypeID, bool crit, bool armor, float critMultiplier, FUnit attackingUnit, float offsetX =0, float offsetY = 0)
    {
        // Zero damage produces no flyoff, and ShouldShowFlyoffDamage can suppress it based on the
        // attacker.
        if(damage == 0)
        {
            return;
        }
        if (!ShouldShowFlyoffDamage(attackingUnit))
        {
            return;
        }

        FlyoffTypes type = FlyoffTypes.Damage;
        string text = damage.ToString();
        // A crit switches the flyoff type to Critical and replaces the plain number with the
        // localized "DamageFormat.Crit" format.
        if( crit)
        {
            type = FlyoffTypes.Critical;
            text = FLoc.Format("DamageFormat.Crit", damage);
        }

        // White unless the damage-type ID resolves, in which case the type's tint is used.
        Color textColor = Color.white;
        FDamageType damageType = FDamageTypeManager.GetDamageTypeByID(damageTypeID);
        if (damageType != null)
        {
            textColor = damageType.TintColor;
        }


        Vector2 margin = new Vector2(20, 40);

        // An offset relative to the units rather than a screen position: with no extra offsets it
        // is (0, 220, 0). The page receives both the attacker and this unit, together with the
        // margin, to place it.
        Vector3 pos =(Vector3)new Vector2(offsetX, offsetY + 220);
        FApp.PageWorld.QueueFlyoffStringNew(type, text,-1, attackingUnit,this, textColor,pos, margin);
    }

    public void FlyoffHeal(int amount)
    {
        // Zero heals are skipped, and ShouldShowFlyoffHealth can suppress display. The text is
        // "+N", so a 15-point heal shows "+15".
        if(amount == 0)
        {
            return;
        }
        if(!ShouldShowFlyoffHealth())
        {
            return;
        }
        string txt = $"+{amount}"; 
        Vector3 screenPos = Futile.WorldPositionToScreen(World.GetCameraForControlUnit(this), VisPosition);
        // Placed 220 units above this unit's screen position on its control camera, plus a random
        // vertical offset from RangeInt(0, 24), so repeated heals do not stack exactly.
        screenPos.y += 220 + FRandom.Generic.RangeInt(0,24);

        FApp.PageWorld.QueueFlyoffStringNew(FlyoffTypes.Health, txt, Color.white, screenPos, amount, PlayerID);
    }

    
    

    public void FlyoffError(string text)
    {
        // Without a world there is no camera to project through, so nothing is shown.
        if (World == null)
        {
            return;
        }

        Vector3 screenPos = Futile.WorldPositionToScreen(World.GetCameraForControlUnit(this), VisPosition);
        // Error text sits 155 units above the unit, lower than heal text, and is sent with -1 for
        // both value and target.
        screenPos.y += 155;

        FApp.PageWorld.QueueFlyoffStringNew(FlyoffTypes.Error, text, Color.white, screenPos, -1, -1);
    }


    public void FlyoffText(FlyoffTypes type , string text, int value = -1, int targetID = -1, bool allowRandomPosition = false, float additionalY = 0)
    {
        if (World == null)
        {
            return;
        }
        // Projected through this unit's control camera, then raised 155 plus additionalY. With
        // allowRandomPosition it is jittered by RangeInt(0, 48) vertically and RangeInt(-48, 48)
        // horizontally.
        Vector3 screenPos = Futile.WorldPositionToScreen(World.GetCameraForControlUnit(this), VisPosition);

        screenPos.y += 155 + additionalY;
        if( allowRandomPosition)
        {
            screenPos.y += FRandom.Generic.RangeInt(0,48);
            screenPos.x += FRandom.Generic.RangeInt(-48, 48);
        }

        FApp.PageWorld.QueueFlyoffStringNew(type, text, Color.white, screenPos, value, targetID);
    }

    public void FlyoffText(FlyoffTypes type, string text, int value, FUnit camUnit, Vector2 margin, bool allowRandomPosition = false)
    {
        if (World == null)
        {
            return;
        }
        // Unlike the other overload, this builds a relative offset starting at (0, 155, 0) and
        // passes camUnit and this unit so the page resolves the screen position itself.
        Vector3 screenPos = Vector3.zero;

        screenPos.y = 155;
        if (allowRandomPosition)
        {
            screenPos.y += FRandom.Generic.RangeInt(0, 48);
            screenPos.x += FRandom.Generic.RangeInt(-48, 48);
        }

        FApp.PageWorld.QueueFlyoffStringNew(type, text, value, camUnit, this, Color.white, screenPos, margin);
    }

    #endregion 

    #region GameSpeedPause

    /// <summary>
    /// Called by the FWorld when pausing. 
    /// </summary>
    public void Pause(bool paused)
    {
        // The paused flag is not read: off-screen markers are cleared on every call, whether
        // pausing or resuming.
        ClearAllOffScreenMarkers();
    }


    /// <summary>
    /// Game-speed changes have no per-unit effect here; the body is empty.
    /// </summary>
    public void PropagateGameSpeed(float oldGameSpeed, float newGameSpeed)
    {
        
    }



    #endregion GameSpeedPause

    #region RemovalDestruct


    public void Destroy()
    {
        // The AI is destroyed before the unit is queued, so QueueForRemoval finds an AI that has
        // already been torn down.
        if( AI != null)
        {
            AI.Destroy();
        }
        QueueForRemoval();
    }

    /// <summary>
    /// Queues unit for removal from the world.
    /// </summary>
    public void QueueForRemoval()
    {
        // Called first, to remove from tile, release all stateful references.        
        if( mInventory != null)
        {
            // Inventory is emptied and the AI notified before the world queue, so stateful
            // references are dropped while the unit is still registered.
            mInventory.RemoveAll();
        }

        if( mAI != null)
        {
            mAI.HandleQueueForRemoval();
        }
        // Actual removal is deferred to the world; the unit remains in it until the world
        // processes its queue.
        World.QueueUnitForRemoval(this);
    }
    #endregion Removal Destruct

    #region Attachments

    /// <summary>
    /// Removes the attached game object.
    /// </summary>
    /// <returns>Returns the detached object.</returns>
    /// <param name="attachBone">Attach bone.</param>
    public GameObject RemoveAttachedGameObject(string attachBone)
    {
        GameObject gameObject = null;
        GameObject objectChild = null;
        GameObject tag = null;

        GameObject go = GO;
        if (go == null)
        {
            return null;
        }

        // First pass: every FSkeletonRemapTracker under the unit that carries the bone tag is
        // detached onto the Gibs layer. If several match, all are detached but only the last one
        // is returned.
        FSkeletonRemapTracker[] tags = go.GetComponentsInChildren<FSkeletonRemapTracker>();
        foreach (FSkeletonRemapTracker t in tags)
        {
            if (t.HasTag(attachBone))
            {
                GameObject attachment = t.gameObject;

                t.Detach(go, FPhysicsLayers.GetLayerIndex(Layers.Gibs), null);

                gameObject = attachment;
            }
        }


        // Fallback when no tracker matched: find the named bone anywhere in the hierarchy, take
        // its last child, unparent it and return it.
        if (gameObject == null)
        {
            tag = go.FindFirstRecursive(attachBone);
            if (tag != null && tag.transform.childCount >= 0)
            {
                int index = tag.transform.childCount - 1;
                // A bone with no children means nothing is attached there, so null is returned.
                if (index < 0)
                {
                    return null;
                }

                objectChild = tag.transform.GetChild(index).gameObject;
            }

            if (objectChild != null)
            {
                objectChild.transform.parent = null;
                gameObject = objectChild;
            }            
        }

        return gameObject;
    }

    public GameObject AttachGameObject(string attachBone, string goTreeName, string prefabToLoad, bool skin, out FGOTreeInstance goTreeInstance, string remapTagName = null, List<string> destinationBones = null)
    {
        GameObject goToAttach = null; // this is the one.
        goTreeInstance = null;

        // Returns null when the unit has no GameObject, and also when both goTreeName and
        // prefabToLoad are empty or null.
        GameObject host = GO;
        if (host == null)
        {
            return null;
        }

        // A GO-tree name takes priority over a prefab. goTreeInstance is only filled on this path;
        // the prefab path leaves it null.
        if (goTreeName != "" && goTreeName != null)
        {
            goTreeInstance = FGOTreeManager.Build(goTreeName, null, FRandom.Generic);
            if (goTreeInstance == null)
            {
                return null;
            }

            goToAttach = goTreeInstance.Base;
            // Attachments are made kinematic so their rigidbodies follow the host instead of
            // simulating on their own.
            goToAttach.SetKinematicRecursive(true);

            // Skinned meshes are remapped onto the host skeleton using remapTagName and
            // destinationBones. Plain meshes attach at the named bone, or at the host root when no
            // bone is given.
            if (goToAttach.GetComponentInChildren<SkinnedMeshRenderer>())
            {
                host.AddSkinnedAttachment(goToAttach, null, remapTagName , destinationBones);
            }
            else
            {
                if (string.IsNullOrEmpty(attachBone))
                {
                    host.AddAttachment(goToAttach);
                }
                else
                {
                    host.AddAttachment(attachBone, goToAttach);
                }
            }

        }
        else if (prefabToLoad != "" && prefabToLoad != null)
        {
            // Load prefab keeping it's layers intact.
            GameObject prefabToLoadGo = FUtil.LoadPrefab(prefabToLoad);

            // Doing remapping of skinnedmesh renderer to the new skeleton. Set layers

            if (skin && prefabToLoadGo.GetComponentInChildren<SkinnedMeshRenderer>())
            {
                // The prefab is loaded once only to inspect it; skinned attachment is used only
                // when skin is true and the prefab contains a SkinnedMeshRenderer, otherwise it
                // attaches at attachBone.
                goToAttach = host.AddSkinnedAttachment(prefabToLoad, null, remapTagName, destinationBones);
            }
            else
            {
                goToAttach = host.AddAttachment(attachBone, prefabToLoad);
            }

            if (goToAttach != null)
            {
                // Newly attached prefab instances have their particle systems and trails reset and
                // their bodies made kinematic; a failed attach skips both.
                goToAttach.ResetParticleSystemsAndTrailsRecursive(false);
                goToAttach.SetKinematicRecursive(true);

            }
        }

        return goToAttach;
    }
    #endregion

    #region Hitpoints and Energy
    public void SetHitpoints(float v)
    {
        // Clamps to [0, MaximumHitpoints.Value] with no change event: with a maximum of 100, 130
        // stores 100 and -5 stores 0.
        if (v <= 0.0f) { mHitpoints = 0.0f; }
        else if (v > MaximumHitpoints.Value) { mHitpoints = MaximumHitpoints.Value; }
        else { mHitpoints = v; }
    }

    public void SetEnergy(int v)
    {
        // The previous value is taken as an int so the change check compares like with like.
        int wasValue = (int)mEnergy;

        if (v <= 0) { mEnergy = 0; }
        else if (v > mMaximumEnergy) { mEnergy = mMaximumEnergy; }
        else { mEnergy = v; }

        // Fires only when the clamped value differs: with energy 10 and maximum 50, SetEnergy(60)
        // stores 50 and fires, while SetEnergy(10) stores 10 and does not.
        if (mEnergy != wasValue && OnEnergyChangeAction != null)
        {
            OnEnergyChangeAction(ID, false);
        }
    }

    public void SetStamina(float v)
    {
        float wasValue = (float)mStamina;

        if (v <= 0f) { mStamina = 0f; }
        else if (v > mMaximumStamina) { mStamina = mMaximumStamina; }
        else { mStamina = v; }

        // Stamina clamps to [0, mMaximumStamina] the same way, and any nonzero difference from the
        // old value fires OnStaminaChangeAction.
        if (Mathf.Abs(mStamina - wasValue) > 0f && OnStaminaChangeAction != null)
        {
            OnStaminaChangeAction(ID, false);
        }
    }

    #endregion Hitpoints and Energy          

    #region Gear

    private bool GetEquipGearInfos(FUnit gearUnit, out string attachBone, out string goTreeName, out string gearPrefabToLoad, out string excludesTag, out List<string> destBones)
	{
		// Every out value is preset, so callers get empty strings and a null bone list even on
		// failure.
		attachBone = "";
		goTreeName = "";
		gearPrefabToLoad = "";
		excludesTag = "";
        destBones = null;

        // Fails when the gear unit, its proto or the proto's Gear data is missing, or when this
        // unit has no GameObject to attach to.
        if(gearUnit == null || gearUnit.ProtoUnit == null || gearUnit.ProtoUnit.Gear == null)
        {
            return false;
        }


		if(GO == null)
		{
			return false;
		}

		// Only the GO-tree name is filled in; the attach bone, prefab and excludes tag stay empty
		// and the destination bones stay null.
		goTreeName = gearUnit.ProtoUnit.GetActualGOTreeName();

		return true;
	}

	/// <summary>
	/// Attachs a piece of gear to a unit.
	/// </summary>
	/// <returns><c>true</c>, if the gear was attached, <c>false</c> otherwise.</returns>
	/// <param name="gearUnit">Gear unit.</param>
	/// 

	protected bool AttachGear(FUnit gearUnit)
	{
		// Returns true whenever gear info could be gathered, whether or not AttachGameObject
		// produced an object.
		if(gearUnit == null)
		{
			return false;
		}

		string attachBone;
		string goTreeName;
		string gearPrefabToLoad;
		string excludesTag;
		List<string> destBones;

		if(!GetEquipGearInfos(gearUnit, out attachBone, out goTreeName, out gearPrefabToLoad, out excludesTag, out destBones))
		{
			return false;
		}

		// "NONE" marks gear with no visual, which counts as attached without creating anything.
		if(goTreeName == "NONE")
		{
			return true;
		}

		FGOTreeInstance goTreeInstance;
		// The excludes tag is passed in the remapTagName slot, and skinning is requested. Because
		// the bone is empty, a non-skinned tree attaches at the host root.
		AttachGameObject(attachBone, goTreeName, gearPrefabToLoad, true, out goTreeInstance, excludesTag, destBones);

		return true;
	}

	protected bool UnattachGear(FUnit gearUnit)
	{
		if(gearUnit == null)
		{
			return false;
		}

		string attachBone;
		string goTreeName;
		string gearPrefabToLoad;
		string excludesTag;
		List<string> destBones;

		if(!GetEquipGearInfos(gearUnit, out attachBone, out goTreeName, out gearPrefabToLoad, out excludesTag, out destBones))
		{
			return false;
		}

		// Gear with a "NONE" tree has nothing to remove and reports success.
		if(goTreeName == "NONE")
		{
			return true;
		}

		// The attach bone comes from GetEquipGearInfos, which leaves it as an empty string, and is
		// used as the lookup tag for removal.
		GameObject goToDestroy = RemoveAttachedGameObject(attachBone);
		if(goToDestroy != null)
		{
			// Unity's Object.Destroy is deferred to the end of the frame, so the detached object
			// briefly exists without a parent.
			UnityEngine.Object.Destroy(goToDestroy);
		}

		return true;
	}

    #endregion Gear

    #region Obstruction +Math
    /// <summary>
    /// Small extension for a single method to get the obstruction radius. 
    /// </summary>
    /// <returns></returns>
    public float GetObstructionRadius()
    {
        if( ProtoUnit == null)
        {
            // A unit without a proto gets a default radius of 0.5.
            return 0.5f;
        }
        return ProtoUnit.ObstructionRadius;
    }

    public float GetDistanceToPoint(Vector3 point)
    {
        // The point is given radius 0 and this unit its obstruction radius; how the radii enter
        // the result is up to Dist2D.
        return Dist2D.PointPoint(this.SimPosition, GetObstructionRadius(), point, 0.0f);
    }
    
    public float GetDistanceToUnit(FUnit targetUnit, bool ignoreObstructionRadius=false)
    {
        // A null target reports a distance of 0.
        if (targetUnit == null)
        {
            return 0.0f;
        }

        float host = 0.0f;
        float target = 0.0f;
        // With ignoreObstructionRadius both radii stay 0, so the distance is between positions
        // alone.
        if (!ignoreObstructionRadius)
        {
            host = GetObstructionRadius();
            target = targetUnit.GetObstructionRadius();
        }                

        // Footprint obstructions with a tile AABB are measured point-to-box using only this unit's
        // radius; targetUnit.ProtoUnit must be non-null here.
        if(targetUnit.ProtoUnit.HasFootprintObstruction)
        {
            if (targetUnit.TileFootprintAABB != null)
            {
                return Dist2D.PointAABB(this.SimPosition, host, targetUnit.TileFootprintAABB.Value);
            }
        }

        return Dist2D.PointPoint(this.SimPosition, host, targetUnit.SimPosition, target);
    }

    #endregion

    #region Entity FEntityActionList.

    public void AddAction(FEntityAction action)
    {
        // These four delegate to mEntityActionList, which is separate from mActionList, the list
        // the move, beam and stun queries below read.
        mEntityActionList.AddAction(action);
    }

    public void RemoveAction(FEntityAction action)
    {
        mEntityActionList.RemoveAction(action);
    }

    /// <summary>
    /// Stops all current actions.
    /// </summary>
    public void StopAllActions(bool fromDamage = false)
    {
        mEntityActionList.StopAllActions(fromDamage);
    }

    public void StopTweenActionsOfProperty(string propertyName)
    {
        mEntityActionList.StopTweenActionsOfProperty(propertyName);
    }

    float IEntity.PlayAnim(string name, bool recursive)
    {
        // The IEntity animation calls are fixed here: both lengths are 0 and PlayAnimType returns
        // no state.
        return 0.0f;
    }

    float IEntity.GetAnimLength(string name, bool recursive)
    {
        return 0.0f;
    }

    FAnimState IEntity.PlayAnimType(int animType, float animSpeed, bool recursive, IAnimTagResponder responder)
    {
        return null;
    }

    #endregion Entity

    #region Actions

    public bool GetMoveTargetPosition(ref Vector3 position)
    {
        // On false the ref position is left as the caller passed it.
        FUnitActionMove moveAction = GetMoveAction(true);
        if (moveAction == null)
        {
            return false;
        }
        position = moveAction.TargetPosition;
        return true;        
    }

    /// <summary>
    /// Gets the world-space target position
    /// </summary>
    /// <param name="position"></param>
    /// <param name="surfaceNormal"></param>
    /// <returns></returns>
    public bool GetFakeMoveTargetPosition(ref Vector3 position, ref Vector3 surfaceNormal)
    {
        // Reads the fake target from the first move action found; position and normal are left
        // untouched when there is none.
        FUnitActionMove moveAction = GetMoveAction(false);
        if (moveAction == null)
        {
            return false;
        }
        position = moveAction.FakeTargetPosition;
        surfaceNormal = moveAction.FakeTargetSurfaceNormal;
        return true;
    }

    /// <summary>
    /// Given the world-space position on the ground plane, convert it and set it as our target position. 
    /// </summary>
    /// <param name="position"></param>
    /// <param name="surfaceNormal"></param>
    /// <returns></returns>
    public bool SetFakeMoveTargetPosition(Vector3 position, Vector3 surfaceNormal)
    {
        FUnitActionMove moveAction = GetMoveAction(false);
        bool res = moveAction != null;
        // Returns false, changing nothing, when no move action exists.
        if (moveAction != null)
        {
            moveAction.FakeTargetPosition = position;
            moveAction.FakeTargetSurfaceNormal = surfaceNormal;
        }
        return res;
    }

    public FUnitActionMove GetMoveAction(bool includeChildMove = false, bool onlyLookForNonCompleteOne = false)
    {
        // Scans in list order and considers only actions that require unit control. The first
        // direct move action is returned, or, when onlyLookForNonCompleteOne is set, the first one
        // not yet complete, with completed ones skipped. A non-move action that has a child move
        // returns that child without checking whether it is complete.
        for (int i = 0; i < mActionList.Count; ++i)
        {
            if (mActionList[i].RequiresUnitControl)
            {
                FUnitActionMove move = mActionList[i] as FUnitActionMove;
                if (move != null)
                {
                    if( !onlyLookForNonCompleteOne)
                    {
                        return move;
                    }
                    else if( !move.IsComplete)
                    {
                        return move; 
                    }
                }
                else
                {
                    if (mActionList[i].GetChildMoveAction() != null)
                    {
                        return mActionList[i].GetChildMoveAction();
                    }
                }
            }
        }
        return null;
    }

    #endregion Actions    

    #region Buffs

    public bool ApplyBuff(FUnit sourceUnit, string buffName)
    {
        // An unknown buff name returns false without creating anything.
        FBuff buff = FBuffManager.GetBuff(buffName);
        if (buff == null)
        {
            return false;
        }

        return ApplyBuff(sourceUnit, buff);
    }

    public bool ApplyBuff(FUnit sourceUnit, FBuff buff)
    {
        // A null instance from Create means the buff could not be instantiated; otherwise it is
        // applied before being stored.
        FUnitBuffInstance buffInstance = FUnitBuffInstance.Create(buff);
        if (buffInstance == null)
        {
            return false;
        }

        AddBuffInstance(sourceUnit, buffInstance);
        return true;
    }

    public bool RemoveBuff(string buffName, bool all = false)
    {
        // Without all, only the first instance whose buff name matches is removed, and false means
        // none matched. With all, the result is always true, even when nothing matched.
        if (!all)
        {
            FUnitBuffInstance bi = mBuffInstances.FirstOrDefault(b => b.Buff.Name == buffName);
            if (bi == null)
            {
                return false;
            }
            RemoveBuffInstance(bi);
        }
        else
        {
            // The static scratch list is shared by every unit, so it is cleared before and after
            // use. Matches are collected first because removing from mBuffInstances inside its own
            // foreach would throw.
            sInstancesToRemove.Clear();
            foreach (FUnitBuffInstance b in mBuffInstances)
            {
                if (buffName == b.Buff.Name)
                {
                    sInstancesToRemove.Add(b);
                }
            }

            for (int i = 0; i < sInstancesToRemove.Count; ++i)
            {
                RemoveBuffInstance(sInstancesToRemove[i]);
            }
            sInstancesToRemove.Clear();
        }

        return true;
    }

    protected void AddBuffInstance(FUnit sourceUnit, FUnitBuffInstance instance)
    {
        // Apply runs before the instance is stored, and Unapply runs before it is dropped, so an
        // instance is in the list only while its effects are active.
        instance.Apply(sourceUnit, this);
        mBuffInstances.Add(instance);
    }

    protected void RemoveBuffInstance(FUnitBuffInstance instance)
    {
        instance.Unapply(this);
        mBuffInstances.Remove(instance);
    }

    protected void UpdateBuffInstances(float elapsed)
    {
        // Update returning false marks an expired instance; expired instances are removed only
        // after the loop, again to avoid changing mBuffInstances during enumeration. This relies
        // on the shared list being empty on entry.
        foreach (FUnitBuffInstance instance in mBuffInstances)
        {
            if (!instance.Update(elapsed))
            {
                sInstancesToRemove.Add(instance);
            }
        }

        for (int i = 0; i < sInstancesToRemove.Count; ++i)
        {
            RemoveBuffInstance(sInstancesToRemove[i]);
        }
        sInstancesToRemove.Clear();
    }

    #endregion

    #region Behavioral Logic
    //Determine weather or not a unit is a friend or foe. 

    //Example Applications:
    //will a unit trigger an ability that should only effect friends
    //will a projectile hit a unit or will it fly through

    public bool IsEnemy(FUnit other)
    {
        // A null unit or one without a player is neither enemy nor ally; otherwise the players
        // decide.
        if (other == null || other.Player == null)
        {
            return false;
        }
        return Player.IsEnemy(other.Player);
    }

    public bool IsAlly(FUnit other)
    {
        if (other == null || other.Player == null)
        {
            return false;
        }
        return Player.IsAlly(other.Player);
    }
    #endregion

    #region BeamUnit
    /// <summary>
    /// Will end any action that's interacting. An interact action in this scenario is pretty much an "FUnitActionBeam" - they are interchangeable.
    /// Return false if we were '<b>not interacting</b>'.
    /// </summary>
    public bool EndInteract()
    {
        FUnitActionBeam beamAction = null;

        // Only the first beam action in the list is considered; the result is whatever EndBeam
        // reports.
        for (int i = 0; i < mActionList.Count; ++i)
        {
            beamAction = mActionList[i] as FUnitActionBeam;
            if (beamAction != null)
            {
                break;
            }
        }

        if (beamAction == null)
        {
            return false;
        }

        return beamAction.EndBeam();
    }


    #endregion BeamUnit

    #region DestructableUnit

    public void OnDestruct()
    {
        // Dead or already-dying units are ignored, so repeated destruct calls cause one death. The
        // death uses no killer and the default death params.
        if (!IsAlive || IsDying)
        {
            return;
        }
        DoDeath(null, null, FDeathParamsManager.DefaultParams);
    }
    #endregion

    #region Stun

    public int GetStunnedInitiatorID()
    {
        // Reports the initiator of the first stun action in the list, or -1 when the unit is not
        // stunned.
        for (int i = 0; i < ActionList.Count; ++i)
        {
            FUnitActionStunned stunAction = ActionList[i] as FUnitActionStunned;
            if (stunAction != null)
            {
                return stunAction.InitiatingUnitID;
            }
        }

        return -1;
    }

    public bool GetStunnedBy(int unitID)
    {
        // True if any stun action in the list was started by the given unit ID.
        for (int i = 0; i < ActionList.Count; ++i)
        {
            FUnitActionStunned stunAction = ActionList[i] as FUnitActionStunned;
            if (stunAction != null && stunAction.InitiatingUnitID == unitID)
            {
                return true;
            }
        }
        return false;
    }

    public bool DoStun(int initiatingUnitID, float stunStrength, float duration, string animationName = "", string fxName = "", bool hold = false, bool isAdditive = false)
    {
        // Stuns are rejected unless the unit is alive and well and carries the stunnable tag, and
        // proto units marked UnstunnableByOthers accept only self-initiated stuns.
        if (!CanBeStunned())
        {
            return false;
        }

        if (mProtoUnit.UnstunnableByOthers)
        {
            if (initiatingUnitID != ID)
            {
                return false;
            }
        }

        // Strength of 1 or more always passes; below 1 it must reach the resistance. With
        // resistance 0.5, strength 0.3 fails, 0.6 passes, and 1.2 passes even against resistance
        // 2.
        if (stunStrength < 1.0f && stunStrength < StunResistance.Value)
        {
            return false;
        }

        FUnitActionStunned stunAction;
        if (IsStunned)
        {
            // Stun the stun
            FUnitActionStunned modifyStunAction = null;
            for (int i = 0; i < mActionList.Count; ++i)
            {
                modifyStunAction = mActionList[i] as FUnitActionStunned;
                if (modifyStunAction != null)
                {
                    break;
                }
            }
            // An existing stun is extended rather than replaced: additive stuns add the duration,
            // others keep the longer of the old and new durations. Animation, FX and hold
            // arguments are ignored on this path.
            if (modifyStunAction != null)
            {
                if (isAdditive)
                {
                    modifyStunAction.AddDuration(duration);
                }
                else
                {
                    modifyStunAction.ResetDurationIfLonger(duration);
                }
                return true;
            }
        }

        // Current actions are stopped before the new stun is added, so the stun is not queued
        // behind them.
        DoStop( true); //(abort, fromStun)

        stunAction = new FUnitActionStunned(this, -1, initiatingUnitID, duration, animationName, fxName, hold);
        // This is the two-argument AddAction overload on the unit's action list, not the
        // mEntityActionList version; its failure is passed to the caller.
        if( !AddAction(stunAction, false) )
        {
            return false;
        }

        return true;
    }

    public void StopStun()
    {
        // Each stun action is flagged for removal and then taken out of mActionList in a second
        // pass, so the index loop never sees the list shrink under it.
        mActionsToRemove.Clear();
        for (int i = 0; i < mActionList.Count; ++i)
        {
            if (mActionList[i] is FUnitActionStunned)
            {
                mActionList[i].QueueForRemoval();
                mActionsToRemove.Add(mActionList[i]);
            }
        }

        for (int i = 0; i < mActionsToRemove.Count; ++i)
        {
            mActionList.Remove(mActionsToRemove[i]);
        }
    }

    
    #endregion Stun

    #region Healing //Buffing
    public bool CanBuff(FUnit targetVisUnit)
    {
        // The target must be alive and not dying, and its player must count this unit's player as
        // an ally.
        if (!targetVisUnit.IsAlive || targetVisUnit.IsDying)
        {
            return false;
        }
        if (targetVisUnit.Player.IsAlly(Player) == false)
        {
            return false;
        }
        return true;
    }

	public bool CanAttack(FUnit targetUnit)
	{
		// Attacks need a living, well target whose player counts this unit's player as an enemy.
		if(!targetUnit.IsAliveAndWell)
		{
			return false;
		}

		if(!targetUnit.Player.IsEnemy(Player))
		{
			return false;
		}

        // A unit cannot attack the unit recorded as rooting it.
        if( mRootedByUnitID == targetUnit.ID)
        {
            return false;
        }

        return true;
	}
    #endregion Healing

    #region CanX?

    public bool CanBeStunned()
    {
        // Requires the unit to be alive and well and to carry the stunnable sim tag.
        if (!IsAliveAndWell)
        {
            return false;
        }
        if (!IsTag(FSimTagManager.StunnableTagID))
        {
            return false;
        }
        return true;
    }

    public bool CanBeHealed()
    {
        // Only a unit below full health can be healed.
        if (IsFullHealth)
        {
            return false;
        }
        return true;
    }

    #endregion CanX?
    #region Item Drop Logic
    /// <summary>
    /// Can drop the item?
    /// </summary>
    /// <returns></returns>
    /// 

    
    public bool CanDrop(FUnit unit, FProtoUnit protoUnit, int quantity)
    {
        // A drop needs a living owner, a droppable proto, an inventory, an item that is not
        // equipped, and an inventory that agrees the quantity can be removed.
        if (!IsAliveAndWell)
        {
            return false;
        }

        if( protoUnit == null || !protoUnit.Droppable)
        {
            return false;
        }

        if( mInventory == null)
        {
            return false; 
        }

        if (IsEquipped(unit))
        {
            return false;
        }

        if (!mInventory.CanRemoveItem(unit, protoUnit, quantity))
        {
            return false;
        }

        return true;
    }

    public bool Drop(FUnit unit, FProtoUnit protoUnit, int quantity, int inventoryItemID = -1)
    {
        // Rejects a missing world, a missing proto, a non-positive quantity or a missing inventory
        // before CanDrop runs its own checks.
        if (World == null)
        {
            return false;
        }

        if (protoUnit == null)
        {
            return false;
        }

        if(quantity <= 0)
        {
            return false;
        }

        if (mInventory == null)
        {
            return false;
        }

        if (!CanDrop(unit, protoUnit, quantity))
        {
            return false;
        }

        // Let's spawn it randomly within a few tile radius, trying to stay in their create node.
        FTile dropTile = FTileHelper.GetRandomTileWithinTileRadius(World, TilePosition, 1, 2, true, true);
        // No usable tile nearby means the drop is refused before anything leaves the inventory.
        if (dropTile == null)
        {
            return false;
        }

        // The drop position is the centre of the chosen tile, converted to sim space.
        Vector3 dropPos = FWorld.TileCenterToSim(dropTile.Position.x, dropTile.Position.z);

        // Instanced items move as the unit itself: exactly one is removed, using the unit's own
        // proto and the given inventory item ID, so quantity is not used. The unit is then
        // repositioned and handed to the loot handling.
        if( protoUnit.InstancedInventory)
        {
            if ( unit == null) // shouldnt happen.
            {
                return false;
            }
            if (!mInventory.RemoveItem(unit, unit.ProtoUnit, 1, inventoryItemID))
            {
                return false;
            }
            unit.SetSimPosition(dropPos,  true, false);
            DoLootUnitInstance(unit, dropPos);
        }
        else
        {
            // remove owns quantity of the item.
            if (!mInventory.RemoveItem(null, protoUnit, quantity, inventoryItemID))
            {
                return false;
            }

            // Create the unit.            
            FUnit newUnit = World.CreateUnit(protoUnit, "World", dropPos, FAnim2DEntry.AnimFacing.Left);
            if (newUnit == null)
            {
                return false;
            }

            // Set stack quantity.
            newUnit.Quantity = quantity;
            // The spawned stack carries the dropped quantity before loot handling runs.
            DoLootUnitInstance(newUnit, dropPos);
        }                

        return true;
    }

    #endregion
}
