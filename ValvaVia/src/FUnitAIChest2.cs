/// <summary>
/// Opens and closes a chest unit through its openable logic chunk, optionally behind a prompt
/// chunk. An interaction starts the prompt, opens a closed chest, or closes an open one. Open and
/// closed states drive the animations, loot is rolled on a live open, and a chest that cannot
/// return to its earlier state becomes non-interactive. The chunk references and the three
/// capability flags are all saved and loaded in the same order.
/// </summary>
[SaveVersion(0)]
public class FUnitAIChest2 : FUnitAI {
  protected FLogicChunkInteractable mInteractable;
  protected FLogicChunkOpenable mOpenable;
  protected FLogicChunkPrompt mPrompt;

  protected bool mCanOpen;
  protected bool mCanClose;
  protected bool mCanPrompt;

  // Empty constructor is ONLY allowed for loading from savegame file
  public FUnitAIChest2() {
  }

  public override void Init(FUnit unit) {
    base.Init(unit);

    mInteractable = this.GetOneLogicChunk<FLogicChunkInteractable>();
    mOpenable = this.GetOneLogicChunk<FLogicChunkOpenable>();
    mPrompt = this.GetOneLogicChunk<FLogicChunkPrompt>();

    if (mOpenable != null) {
      mCanOpen = mOpenable.HasInputPin(FPin.Open);
      mCanClose = mOpenable.HasInputPin(FPin.Close);
    }

    // Without a prompt chunk, prompting is off.
    mCanPrompt = mPrompt?.HasInputPin(FPin.Start) ?? false;
  }

  public override void OnLogicChunkNotification(FLogicChunk state, FPin pin, bool isInitOrLoad) {
    if (state == null || LogicChunks.Contains(state) == false || !state.HasOutputPin(pin)) {
      return;
    }

    if (pin == FPin.Interacted) {
      if (!FLogicChunk.IsValidAndEnabled(mInteractable)) {
        return;
      }

      if (!FLogicChunk.IsValidAndEnabled(mOpenable)) {
        return;
      }

      if (mInteractable.PlayerState != FLogicChunkInteractable.ePlayerState.PlayerInteractable) {
        return;
      }

      // Each branch sends at most one signal and returns, so one interaction never both opens and
      // closes.
      if (mCanPrompt) {
        CreateAndSendInternalSignal(mPrompt.Name, FPin.Start);
        return;
      }

      bool canClickMeOpen = mOpenable.State == FLogicChunkOpenable.eState.Closed;
      if (mCanOpen && canClickMeOpen) {
        CreateAndSendInternalSignal(mOpenable.Name, FPin.Open);
        return;
      }

      bool canClickMeClose = mOpenable.State == FLogicChunkOpenable.eState.Open;
      if (mCanClose && canClickMeClose) {
        CreateAndSendInternalSignal(mOpenable.Name, FPin.Close);
        return;
      }
    } else if (pin == FPin.Opening) {
      if (isInitOrLoad) {
        Unit.PlayAnim("Open", -1, false, int.MaxValue);
      } else {
        Unit.PlayAnim("Open");
        Unit.PlaySoundSet(Unit.ProtoUnit.OpenSound);
      }
    } else if (pin == FPin.Opened) {
      // Loot is rolled only on a live open, so loading an opened chest grants nothing again. No
      // target unit is passed.
      if (isInitOrLoad == false) {
        // actually add loot to squad
        string lootTable = FLootHelper.GetLootTable(Unit);
        var loot = FLootHelper.RollLootTable(Unit.CreateContextAsSource(), lootTable);

        FLootHelper.ApplyLootTableResultsFromUnit(
          Unit, Unit.World, loot, null
        );
      }

      Unit.PlayAnim("Open", -1, false, int.MaxValue);

      // only disable chest if it's one-time open
      if (mCanClose == false && mInteractable != null) {
        CreateAndSendInternalSignal(mInteractable.Name, FPin.DisableChunk);
      }
    } else if (pin == FPin.Closing) {
      if (isInitOrLoad) {
        Unit.PlayAnim("Idle", -1, false, int.MaxValue);
      } else {
        Unit.PlayAnim("Idle", -1, false);
      }
    } else if (pin == FPin.Closed) {
      Unit.PlayAnim("Idle", -1, false, int.MaxValue);

      // only disable chest if it's one-time open
      if (mCanOpen == false && mInteractable != null) {
        CreateAndSendInternalSignal(mInteractable.Name, FPin.DisableChunk);
      }
    } else if (pin == FPin.Succeeded) {
      // A successful prompt opens the chest only if it can open and is still closed.
      if (mCanOpen && mOpenable.State == FLogicChunkOpenable.eState.Closed) {
        CreateAndSendInternalSignal(mOpenable.Name, FPin.Open);
      }
    }

  }

  public override void SaveInternal(FSavegameWriter writer) {
    base.SaveInternal(writer);

    FSaveRef.WriteRef(writer, mInteractable);
    FSaveRef.WriteRef(writer, mOpenable);
    FSaveRef.WriteRef(writer, mPrompt);

    // Unlike the button AI, the capability flags are saved here, and LoadInternal reads them back
    // in the same order.
    writer.Write(mCanOpen);
    writer.Write(mCanClose);
    writer.Write(mCanPrompt);
  }

  public override void LoadInternal(FSavegameReader reader) {
    base.LoadInternal(reader);

    mInteractable = FSaveRef.ReadRef<FLogicChunkInteractable>(reader);
    mOpenable = FSaveRef.ReadRef<FLogicChunkOpenable>(reader);
    mPrompt = FSaveRef.ReadRef<FLogicChunkPrompt>(reader);

    mCanOpen = reader.ReadBool();
    mCanClose = reader.ReadBool();
    mCanPrompt = reader.ReadBool();
  }

}
