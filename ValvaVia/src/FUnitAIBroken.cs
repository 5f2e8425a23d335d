/// <summary>
/// Drives a broken unit that the player repairs by meeting an item requirement, with an optional
/// power check. It starts on the IdleBroken animation, and switches to IdleFixed when the
/// requirement chunk reports ReqPassed. Interactions pass through checks on the interactable, the
/// requirement, the player state and then power, before the requirement is tested. The three chunk
/// references are saved as references, and the item-requirement flag is rebuilt from the loaded
/// reference.
/// </summary>
[SaveVersion(0)]
public class FUnitAIBroken : FUnitAI {
  protected FLogicChunkInteractable mInteractable;
  protected FLogicChunkPowerable mPowerable;
  protected FLogicChunkItemRequirement mItemRequirement;
  protected bool mHasItemRequirement;

  // Empty constructor is ONLY allowed for loading from savegame file
  public FUnitAIBroken() {
  }

  public override void Init(FUnit unit) {
    base.Init(unit);

    mInteractable = this.GetOneLogicChunk<FLogicChunkInteractable>();
    mPowerable = this.GetOneLogicChunk<FLogicChunkPowerable>();
    mItemRequirement = this.GetOneLogicChunk<FLogicChunkItemRequirement>();
    // The flag is recomputed in LoadInternal as well, so it is never saved.
    mHasItemRequirement = mItemRequirement != null;

    Unit.PlayAnim("IdleBroken", -1, true);
  }

  public override void Destroy() {
    // On destroy, the tile under the unit is marked passable again.
    FTile theTile = Unit.World.GetTile(Unit.TilePosition);
    if (theTile != null) {
      theTile.TerrainPassable = true;
    }
  }

  public override void OnLogicChunkNotification(FLogicChunk state, FPin pin, bool isInitOrLoad) {
    if (state == null || LogicChunks.Contains(state) == false || !state.HasOutputPin(pin)) {
      return;
    }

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

      // Power is checked before the requirement test, so an unpowered unit shows only the power
      // message.
      if (IsPowerRequiredAndUnavailable()) {
        FLogicChunk.PresentMessageToUser(mInteractable.Initiator, Unit,
          FLoc.GetString("LogicChunk.Generic.NeedsPower")
        );
        return;
      }

      if (mHasItemRequirement && mItemRequirement.State == FLogicChunkItemRequirement.eState.Incomplete) {
        CreateAndSendInternalSignal(mItemRequirement.Name, FPin.TestReq);

        // Reading the state again after TestReq means the missing-item message appears only if the
        // test did not pass.
        if (mItemRequirement.State == FLogicChunkItemRequirement.eState.Incomplete) {
          string errorString = FLoc.Format("LogicChunk.Generic.NeedsItem", mItemRequirement.GetItemRequirementString());
          FLogicChunk.PresentMessageToUser(mInteractable.Initiator, Unit, errorString);
        }
      }
    } else if (pin == FPin.ReqPassed) {
      Unit.PlayAnim("IdleFixed");
    }
  }

  /// <summary>
  /// Power counts as required only when a powerable chunk exists and is enabled. For example, with
  /// no powerable chunk, powerRequired is false and the method returns false, so interaction
  /// proceeds. With an enabled chunk that is not PoweredOn, it returns true.
  /// </summary>
  protected bool IsPowerRequiredAndUnavailable() {
    bool powerRequired = FLogicChunk.IsValidAndEnabled(mPowerable);
    bool powerAvailable = powerRequired && mPowerable.State == FLogicChunkPowerable.eState.PoweredOn;

    return powerRequired && !powerAvailable;
  }

  public override void SaveInternal(FSavegameWriter writer) {
    base.SaveInternal(writer);

    FSaveRef.WriteRef(writer, mInteractable);
    FSaveRef.WriteRef(writer, mPowerable);
    FSaveRef.WriteRef(writer, mItemRequirement);
  }

  public override void LoadInternal(FSavegameReader reader) {
    base.LoadInternal(reader);

    mInteractable = FSaveRef.ReadRef<FLogicChunkInteractable>(reader);
    mPowerable = FSaveRef.ReadRef<FLogicChunkPowerable>(reader);
    mItemRequirement = FSaveRef.ReadRef<FLogicChunkItemRequirement>(reader);
    mHasItemRequirement = mItemRequirement != null;
  }

}
