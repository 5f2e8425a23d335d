/// <summary>
/// Links a unit's interactable, switch, powerable and prompt logic chunks. Interacting toggles the
/// switch, optionally after a prompt. The switch's transitions are mirrored into animations, sounds
/// and interactability. Init and LoadInternal cache the chunks along with which input pins the
/// switch and prompt accept. OnLogicChunkNotification reacts to output pins of the unit's own
/// chunks and answers with internal signals. A missing or disabled powerable chunk means no power
/// is needed.
/// </summary>
[SaveVersion(2)]
public class FUnitAISwitch2 : FUnitAI
{
	/// <summary>
	/// Save-format versions checked in LoadInternal: the prompt reference was added at 1, and two
	/// stored bools were dropped at 2.
	/// </summary>
	protected const int AddedPromptSupport = 1;
	protected const int RemovedSaveInfo = 2;
	
	protected FLogicChunkInteractable mInteractable;
	protected FLogicChunkPowerable mPowerable;
	protected FLogicChunkSwitch mSwitch;
	protected FLogicChunkPrompt mPrompt;

	protected bool mCanActivate;
	protected bool mCanDeactivate;
	protected bool mCanPrompt;

	public override void Init(FUnit unit)
    {
        base.Init(unit);

		mInteractable = GetOneLogicChunk<FLogicChunkInteractable>();
        mPowerable = GetOneLogicChunk<FLogicChunkPowerable>();
		mSwitch = GetOneLogicChunk<FLogicChunkSwitch>();
		mPrompt = GetOneLogicChunk<FLogicChunkPrompt>();

		if (mSwitch != null)
		{
			mCanActivate = mSwitch.HasInputPin(FPin.Activate);
			mCanDeactivate = mSwitch.HasInputPin(FPin.Deactivate);
		}

		if (mPrompt != null)
		{
			mCanPrompt = mPrompt.HasInputPin(FPin.Start);
		}
	}

    public override void OnLogicChunkNotification(FLogicChunk state, FPin pin, bool isInitOrLoad)
    {
        // Ignores chunks this unit doesn't own and pins the chunk doesn't output.
        if (state == null || !LogicChunks.Contains(state) || !state.HasOutputPin(pin))
        {
            return;
        }

		if (pin == FPin.Interacted)
		{
			if (!FLogicChunk.IsValidAndEnabled(mInteractable))
			{
				return;
			}

			if(!FLogicChunk.IsValidAndEnabled(mSwitch))
			{
				return;
			}

			// Player initiators need PlayerInteractable and all other initiators need
			// MobInteractable. Any other mix returns without acting.
			if (mInteractable.PlayerState != FLogicChunkInteractable.ePlayerState.PlayerInteractable)
			{
				if (mInteractable.Initiator.IsAPlayerControlUnit())
				{
					return;
				}
			}

			if (mInteractable.MobState != FLogicChunkInteractable.eMobState.MobInteractable)
			{
				if (!mInteractable.Initiator.IsAPlayerControlUnit())
				{
					return;
				}
			}
			
			if (IsPowerRequiredAndUnavailable())
			{
				FLogicChunk.PresentMessageToUser(mInteractable.Initiator, Unit, FLoc.GetString("LogicChunk.Switch.NeedsPower"));
				return;
			}
			
			// With a prompt, the toggle waits for its Succeeded pin; without one, it toggles now.
			if (mCanPrompt)
			{
				CreateAndSendInternalSignal(mPrompt.Name, FPin.Start);
			}
			else
			{
				DoToggle();
			}
			
		}
		else if (pin == FPin.Activating)
		{
			// Both kinds of initiator are locked out while the switch is in transition.
			mInteractable.PlayerState = FLogicChunkInteractable.ePlayerState.PlayerNonInteractable;
			mInteractable.MobState = FLogicChunkInteractable.eMobState.MobNonInteractable;
			// During init or load no sound plays, and the animation call gets int.MaxValue as its
			// last argument.
			if(isInitOrLoad)
			{
				Unit.PlayAnim("TurnOn", -1, false, int.MaxValue);
			}
			else
			{
				Unit.PlayAnim("TurnOn", -1, false);
				PlaySoundSet(Unit.ProtoUnit.SwitchOnSound);
			}
		}
        else if (pin == FPin.Activated)
        {
			// After turning on, mobs can always interact again. Players can too, unless
			// TurnOnDisablesInteractable is set.
			FLogicChunkInteractable.ePlayerState playerState = FLogicChunkInteractable.ePlayerState.PlayerInteractable;
			FLogicChunkInteractable.eMobState mobState = FLogicChunkInteractable.eMobState.MobInteractable;
			if (mSwitch.TurnOnDisablesInteractable)
			{
				playerState = FLogicChunkInteractable.ePlayerState.PlayerNonInteractable;
			}
			
			mInteractable.PlayerState = playerState;
			mInteractable.MobState = mobState;
			Unit.PlayAnim("TurnOn", -1, false, int.MaxValue);
		}
		else if (pin == FPin.Deactivating)
		{
			mInteractable.PlayerState = FLogicChunkInteractable.ePlayerState.PlayerNonInteractable;
			mInteractable.MobState = FLogicChunkInteractable.eMobState.MobNonInteractable;
			if (isInitOrLoad)
			{
				Unit.PlayAnim("TurnOff", -1, false, int.MaxValue);
			}
			else
			{
				Unit.PlayAnim("TurnOff", -1, false);
				PlaySoundSet(Unit.ProtoUnit.SwitchOffSound);
			}
		}
		else if (pin == FPin.Deactivated)
		{
			FLogicChunkInteractable.ePlayerState playerState = FLogicChunkInteractable.ePlayerState.PlayerInteractable;
			FLogicChunkInteractable.eMobState mobState = FLogicChunkInteractable.eMobState.MobInteractable;
			if (mSwitch.TurnOffDisablesInteractable)
			{
				playerState = FLogicChunkInteractable.ePlayerState.PlayerNonInteractable;
			}

			mInteractable.PlayerState = playerState;
			mInteractable.MobState = mobState;
			Unit.PlayAnim("TurnOff", -1, false, int.MaxValue);
		}
		else if (pin == FPin.Succeeded)
		{
			
			// Power is checked again here. On failure the prompt is reset instead of toggling.
			if (IsPowerRequiredAndUnavailable())
			{
				FLogicChunk.PresentMessageToUser(mInteractable.Initiator, Unit, FLoc.GetString("LogicChunk.Switch.NeedsPower"));
				CreateAndSendInternalSignal(mPrompt.Name, FPin.Reset);
				return;
			}

			DoToggle();
		}
    }


	protected void DoToggle()
	{
		// TransOff counts as Off and TransOn as On. If the switch is Off but lacks an Activate
		// pin, the else branch finds it not On and does nothing.
		bool needsActivate = ((mSwitch.State == FLogicChunkSwitch.eState.Off) || (mSwitch.State == FLogicChunkSwitch.eState.TransOff));
		if (mCanActivate && needsActivate)
		{
			CreateAndSendInternalSignal(mSwitch.Name, FPin.Activate);
		}
		else
		{
			bool needsDeactivate = (mSwitch.State == FLogicChunkSwitch.eState.On || (mSwitch.State == FLogicChunkSwitch.eState.TransOn));
			if (mCanDeactivate && needsDeactivate)
			{
				CreateAndSendInternalSignal(mSwitch.Name, FPin.Deactivate);
			}
		}
	}

	protected bool IsPowerRequiredAndUnavailable()
	{
		if ( FLogicChunk.IsValidAndEnabled(mPowerable) && mPowerable.State != FLogicChunkPowerable.eState.PoweredOn)
		{
			return true;
		}
		return false;
	}


	/// <summary>
	/// References are written in the same order LoadInternal reads them.
	/// </summary>
	public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
		FSaveRef.WriteRef(writer, mInteractable);
		FSaveRef.WriteRef(writer, mPowerable);
		FSaveRef.WriteRef(writer, mSwitch);
		FSaveRef.WriteRef(writer, mPrompt);
	}

	public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
		int version = reader.GetVersion(typeof(FUnitAISwitch2));

		mInteractable = FSaveRef.ReadRef<FLogicChunkInteractable>(reader);
		mPowerable = FSaveRef.ReadRef<FLogicChunkPowerable>(reader);
		mSwitch = FSaveRef.ReadRef<FLogicChunkSwitch>(reader);

		if (version >= AddedPromptSupport)
		{
			mPrompt = FSaveRef.ReadRef<FLogicChunkPrompt>(reader);
		}

		// Saves older than version 2 hold two bools after the references, and these are read only
		// to skip past them.
		if (version < RemovedSaveInfo)
		{
			reader.ReadBool();
			reader.ReadBool();
		}

		// The capability flags aren't saved, so they are rebuilt from the loaded chunks as in
		// Init.
		if (mSwitch != null)
		{
			mCanActivate = mSwitch.HasInputPin(FPin.Activate);
			mCanDeactivate = mSwitch.HasInputPin(FPin.Deactivate);
		}

		if (mPrompt != null)
		{
			mCanPrompt = mPrompt.HasInputPin(FPin.Start);
		}
	}
}
