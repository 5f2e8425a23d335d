/// <summary>
/// Drives a boardable window unit by reacting to its interactable, breakable and item-requirement
/// logic chunks. Each update, the interactable chunk is switched off once the window is boarded.
/// While the window is unboarded, the chunk is switched on or off depending on whether a nearby
/// unit of one named prototype is present. Chunk notifications either try to board the window when
/// the player interacts, or pick one of four animations from the broken and boarded states. The
/// three chunk references are looked up in Init and written and read as references in the same
/// order in SaveInternal and LoadInternal.
/// </summary>
[SaveVersion(0)]
public class FUnitAIBoardableWindow : FUnitAI {
  protected FLogicChunkInteractable mInteractable;
  protected FLogicChunkBreakable mBreakable;
  protected FLogicChunkItemRequirement mItemRequirement;

  public FUnitAIBoardableWindow() {
  }

  public override void Init(FUnit unit) {
    base.Init(unit);

    // Init must run before Update or notifications, since both read these three fields without
    // null checks.
    mInteractable = this.GetOneLogicChunk<FLogicChunkInteractable>();
    mBreakable = this.GetOneLogicChunk<FLogicChunkBreakable>();
    mItemRequirement = this.GetOneLogicChunk<FLogicChunkItemRequirement>();
  }

  public override void Destroy() {
    // On destroy, the tile under the unit is marked passable again; a missing tile is skipped.
    FTile theTile = Unit.World.GetTile(Unit.TilePosition);
    if (theTile != null) {
      theTile.TerrainPassable = true;
    }
  }

  private void SpawnWindowImpactEffect(string name) {
    FVisObject vo = Unit.SpawnImpactEffect(name);
    // When facing left, the effect is mirrored on the x axis by setting its local scale to (-1, 1,
    // 1).
    if (vo != null && Unit.Facing == FAnim2DEntry.AnimFacing.Left) {
      vo.GO.transform.localScale = new UnityEngine.Vector3(-1, 1, 1);
    }
  }

  public override void Update(float deltaTime) {
    base.Update(deltaTime);

    //Interactable off if there is a boardable enemy next to the window
    if (mItemRequirement.State == FLogicChunkItemRequirement.eState.ReqPassed) {
      if (mInteractable.Enabled) {
        SpawnWindowImpactEffect("CabinAmbushWindowHeal");
        CreateAndSendInternalSignal(mInteractable.Name, FPin.DisableChunk);
      }
    } else {
      // The list is borrowed from a pool, and the finally block returns it even if the area query
      // throws.
      var potentialBoarders = FListPool<FUnit>.Get();
      try {
        // The query uses a radius of 3 around the sim position and keeps only units of the named
        // prototype.
        Unit.World.GetUnitsInArea(Unit.SimPosition,
          3, /*distance of two tiles */
          potentialBoarders,
          x => x.ProtoUnitName == "CabinAmbushTentacleHorizontal",
          requireSimPositionInRange: true);

        // Signals are sent only when the enabled state must change. For example, if the chunk is
        // enabled and one matching unit is in range, it is disabled; when that unit leaves, it is
        // enabled again.
        if (mInteractable.Enabled == false && potentialBoarders.Count == 0) {
          CreateAndSendInternalSignal(mInteractable.Name, FPin.EnableChunk);
        } else if (mInteractable.Enabled == true && potentialBoarders.Count > 0) {
          CreateAndSendInternalSignal(mInteractable.Name, FPin.DisableChunk);
        }
      } finally {
        FListPool<FUnit>.Release(potentialBoarders);
      }
    }
  }

  public override void OnLogicChunkNotification(FLogicChunk state, FPin pin, bool isInitOrLoad) {
    // Notifications are ignored if they come from chunks this AI does not own, or carry a pin the
    // chunk does not output.
    if (state == null || LogicChunks.Contains(state) == false || !state.HasOutputPin(pin)) {
      return;
    }

    // An interaction is honoured only when both chunks are valid and enabled and the player may
    // interact.
    if (pin == FPin.Interacted) {
      if (!FLogicChunk.IsValidAndEnabled(mInteractable)) {
        return;
      }

      if (!FLogicChunk.IsValidAndEnabled(mItemRequirement)) {
        return;
      }

      if (mInteractable.PlayerState != FLogicChunkInteractable.ePlayerState.PlayerInteractable) {
        return;
      }

      if (mItemRequirement.State == FLogicChunkItemRequirement.eState.Incomplete) {
        CreateAndSendInternalSignal(mItemRequirement.Name, FPin.TestReq);

        // The state is read again after TestReq, so a requirement met by that test shows no quip.
        if (mItemRequirement.State == FLogicChunkItemRequirement.eState.Incomplete) {
          string errorString = FLoc.GetString("Quip.CabinAmbush.WindowPlankQuip");
          FLogicChunk.PresentMessageToUser(mInteractable.Initiator, Unit, errorString);
        }
      }
    } else if (pin == FPin.Broken || pin == FPin.Unbroken
      || pin == FPin.ReqPassed || pin == FPin.ReqIncomplete) {
      if (mBreakable.State == FLogicChunkBreakable.eState.Unbroken && mItemRequirement.State == FLogicChunkItemRequirement.eState.Incomplete) {
        Unit.PlayAnim("UnbrokenUnboarded");
      }

      if (mBreakable.State == FLogicChunkBreakable.eState.Unbroken && mItemRequirement.State == FLogicChunkItemRequirement.eState.ReqPassed) {
        Unit.PlayAnim("UnbrokenBoarded");
      }

      if (mBreakable.State == FLogicChunkBreakable.eState.Broken && mItemRequirement.State == FLogicChunkItemRequirement.eState.ReqPassed) {
        Unit.PlayAnim("BrokenBoarded");
      }

      // When the window ends up broken and unboarded, the glass effect spawns only if it was
      // previously showing one of the three other state animations. Then BrokenUnboarded plays.
      if (mBreakable.State == FLogicChunkBreakable.eState.Broken && mItemRequirement.State == FLogicChunkItemRequirement.eState.Incomplete) {
        if (Unit.GetCurrentAnimName() == "UnbrokenBoarded") {
          UnityEngine.Debug.LogWarningFormat("{0}: about to play BrokenUnboarded, current anim is {1}, spawning Break", UnityEngine.Time.time.ToString("F3"), Unit.GetCurrentAnimName());
          SpawnWindowImpactEffect("CabinAmbushWindowBreakGlass");
        } else if (Unit.GetCurrentAnimName() == "UnbrokenUnboarded" || Unit.GetCurrentAnimName() == "BrokenBoarded") {
          UnityEngine.Debug.LogWarningFormat("{0}: about to play BrokenUnboarded, current anim is {1}, spawning BreakGlass", UnityEngine.Time.time.ToString("F3"), Unit.GetCurrentAnimName());
          SpawnWindowImpactEffect("CabinAmbushWindowBreakGlass");
        }
        Unit.PlayAnim("BrokenUnboarded");
      }
    }
  }

  public override void SaveInternal(FSavegameWriter writer) {
    base.SaveInternal(writer);

    FSaveRef.WriteRef(writer, mInteractable);
    FSaveRef.WriteRef(writer, mBreakable);
    FSaveRef.WriteRef(writer, mItemRequirement);
  }

  public override void LoadInternal(FSavegameReader reader) {
    base.LoadInternal(reader);

    mInteractable = FSaveRef.ReadRef<FLogicChunkInteractable>(reader);
    mBreakable = FSaveRef.ReadRef<FLogicChunkBreakable>(reader);
    mItemRequirement = FSaveRef.ReadRef<FLogicChunkItemRequirement>(reader);
  }

}
