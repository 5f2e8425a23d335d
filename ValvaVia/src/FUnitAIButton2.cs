/// <summary>
/// Turns player interaction into presses of a button logic chunk, optionally routed through a
/// prompt chunk and gated by power. An interaction either starts the prompt, whose Succeeded pin
/// later toggles the button, or toggles the button directly. The button's Pressed and Released
/// outputs switch the interactable chunk off and on and play matching animations. Save version 1
/// added the prompt reference, so loading branches on the stored version.
/// </summary>
[SaveVersion(1)]
public class FUnitAIButton2 : FUnitAI {
  /// <summary>
  /// Save version at which the prompt reference replaced two stored booleans.
  /// </summary>
  protected const int AddedPromptSupport = 1;

  protected FLogicChunkInteractable mInteractable;
  protected FLogicChunkPowerable mPowerable;
  protected FLogicChunkButton mButton;
  protected FLogicChunkPrompt mPrompt;

  /// <summary>
  /// These flags record whether the button accepts Press and the prompt accepts Start. They are
  /// rebuilt from the chunks in Init and LoadInternal, not saved.
  /// </summary>
  protected bool mCanPress;
  protected bool mCanPrompt;

  // Empty constructor is ONLY allowed for loading from savegame file
  public FUnitAIButton2() {
  }

  public override void Init(FUnit unit) {
    base.Init(unit);

    mInteractable = this.GetOneLogicChunk<FLogicChunkInteractable>();
    mPowerable = this.GetOneLogicChunk<FLogicChunkPowerable>();
    mButton = this.GetOneLogicChunk<FLogicChunkButton>();
    mPrompt = this.GetOneLogicChunk<FLogicChunkPrompt>();

    if (mButton != null) {
      mCanPress = mButton.HasInputPin(FPin.Press);
    }

    if (mPrompt != null) {
      mCanPrompt = mPrompt.HasInputPin(FPin.Start);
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

      if (!FLogicChunk.IsValidAndEnabled(mButton)) {
        return;
      }

      if (mInteractable.PlayerState != FLogicChunkInteractable.ePlayerState.PlayerInteractable) {
        return;
      }

      if (IsPowerRequiredAndUnavailable()) {
        FLogicChunk.PresentMessageToUser(mInteractable.Initiator, Unit,
          FLoc.GetString("LogicChunk.Button.NeedsPower")
        );
        return;
      }

      // With a prompt, the toggle is deferred until the prompt reports Succeeded.
      if (mCanPrompt) {
        CreateAndSendInternalSignal(mPrompt.Name, FPin.Start);
        return;
      }

      DoToggle();
    } else if (pin == FPin.Succeeded) {
      // Power is checked again at prompt success, since it may have changed while the prompt ran;
      // on failure the prompt is reset.
      if (IsPowerRequiredAndUnavailable()) {
        FLogicChunk.PresentMessageToUser(mInteractable.Initiator, Unit,
          FLoc.GetString("LogicChunk.Button.NeedsPower")
        );
        CreateAndSendInternalSignal(mPrompt.Name, FPin.Reset);
        return;
      }

      DoToggle();
    } else if (pin == FPin.Pressed) {
      // A pressed button stops being interactable until Released re-enables it.
      if (mInteractable != null) {
        CreateAndSendInternalSignal(mInteractable.Name, FPin.DisableChunk);
      }

      // Restoring state uses a non-looping call with int.MaxValue and plays no sound; a live press
      // loops the animation and plays the button sound.
      if (isInitOrLoad) {
        Unit.PlayAnim("IdlePressed", -1, false, int.MaxValue);
      } else {
        Unit.PlayAnim("IdlePressed", -1, true);
        PlaySoundSet(Unit.ProtoUnit.ButtonSound);
      }
    } else if (pin == FPin.Released) {
      if (mInteractable != null) {
        CreateAndSendInternalSignal(mInteractable.Name, FPin.EnableChunk);
      }

      if (isInitOrLoad) {
        Unit.PlayAnim("IdleUp", -1, false, int.MaxValue);
      } else {
        Unit.PlayAnim("IdleUp", -1, true);
      }
    }
  }

  protected void DoToggle() {
    // Press is sent only from the Released state, so a button that is already pressed ignores
    // further toggles.
    bool canClickMe = mButton.State == FLogicChunkButton.eState.Released;

    if (mCanPress && canClickMe) {
      if (FCoreUtil.Valid(Unit.ProtoUnit.ButtonSound)) {
        Unit.PlaySoundSet(Unit.ProtoUnit.ButtonSound);
      }

      CreateAndSendInternalSignal(mButton.Name, FPin.Press);
    }
  }

  protected bool IsPowerRequiredAndUnavailable() {
    bool powerRequired = FLogicChunk.IsValidAndEnabled(mPowerable);
    bool powerAvailable = powerRequired && mPowerable.State == FLogicChunkPowerable.eState.PoweredOn;

    return powerRequired && !powerAvailable;
  }

  public override void SaveInternal(FSavegameWriter writer) {
    base.SaveInternal(writer);

    FSaveRef.WriteRef(writer, mInteractable);
    FSaveRef.WriteRef(writer, mPowerable);
    FSaveRef.WriteRef(writer, mButton);
    FSaveRef.WriteRef(writer, mPrompt);
  }

  public override void LoadInternal(FSavegameReader reader) {
    base.LoadInternal(reader);
    // The stored version decides which fields follow. Older saves carry two booleans that are read
    // and discarded, and newer ones carry the prompt reference.
    int version = reader.GetVersion(typeof(FUnitAIButton2));

    mInteractable = FSaveRef.ReadRef<FLogicChunkInteractable>(reader);
    mPowerable = FSaveRef.ReadRef<FLogicChunkPowerable>(reader);
    mButton = FSaveRef.ReadRef<FLogicChunkButton>(reader);

    if (version < AddedPromptSupport) {
      reader.ReadBool(); // was hidden
      reader.ReadBool(); // was mPressed
    }

    if (version >= AddedPromptSupport) {
      mPrompt = FSaveRef.ReadRef<FLogicChunkPrompt>(reader);
    }

    // The capability flags are rebuilt after loading, because they were never written.
    if (mButton != null) {
      mCanPress = mButton.HasInputPin(FPin.Press);
    }

    if (mPrompt != null) {
      mCanPrompt = mPrompt.HasInputPin(FPin.Start);
    }
  }

}
