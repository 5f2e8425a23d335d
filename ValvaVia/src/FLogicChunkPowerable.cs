/*
 * Tracks whether a unit is powered, switching between PoweredOn and PoweredOff in two ways: on
 * PowerOn and PowerOff signals, or, when RoomPowered is set, by polling room power in every
 * Update. Both ways go through TryPowerOn and TryPowerOff, which act only on a real change, so the
 * outgoing signal and the AI notification fire once per transition. A looping while-on sound
 * follows the state. It starts in Init or after a load when the unit is already on, starts on
 * power-on and fades on power-off, and mWhileOnSound holds its handle in between. SetPlacement
 * reads the initial state and RoomPowered from the placement's params component.
 */
using System;
using System.Collections.Generic;


using UnityEngine;
using System.Text;

#region FLogicChunkPowerable

#region FLogicChunk.cs

/// <summary>
/// Handles "powered" state changes and sends "poweredOn", and "poweredOff" response signals.
/// </summary>
[SaveVersion(0)]
public class FLogicChunkPowerable : FLogicChunk
{
    [SaveEnum]
    public enum eState
    {
        PoweredOn,
        PoweredOff
    }

    /// <summary>
    /// Default state of this chunk.
    /// </summary>
    public const eState cDefaultState = eState.PoweredOff;

    /// <summary>
    /// Current state of the chunk
    /// </summary>
    public eState State { get; protected set; } = cDefaultState;

    /// <summary>
    /// When true, Update sets State from room power. When false, only PowerOn and PowerOff signals
    /// change it. It is read from params and saved with the chunk.
    /// </summary>
    public bool RoomPowered { get; protected set; }

	/// <summary>
	/// Handle of the looping sound started by PlayWhileOnSound. It is kept so StopWhileOnSound can
	/// fade it out, and it is null when no sound is tracked.
	/// </summary>
	protected FAudioHelper mWhileOnSound;

	public FLogicChunkPowerable() { }

    /// <summary>
    /// Called on init or load and when params have changed.
    /// </summary>
    public override void SetPlacement(FUnitPlacement placement)
    {
        base.SetPlacement(placement);
        if (placement == null) { return; }

        // Get the params.
        System.Type paramsType = FDerivedTypeFactory<FLogicChunkParams>.GetDerivedType("Powerable", false);
        if (paramsType == null) { return; }
        FLogicChunkParamsPowerable parameters = placement.GetComponent(paramsType) as FLogicChunkParamsPowerable;
        if (parameters == null) { return; }
        RoomPowered = parameters.RoomPowered;
        // The state is set directly rather than through TryPowerOn, so no outgoing signals are
        // sent and no sound starts here. The AI is only notified of the initial pin.
        if (parameters.InitPoweredOn)
        {
            State = eState.PoweredOn;
            NotifyAIDuringInitOrLoad(FPin.PoweredOn);
        }
        else
        {
            State = eState.PoweredOff;
            NotifyAIDuringInitOrLoad(FPin.PoweredOff);
        }
    }

    public override void AppendDumpString(StringBuilder sb)
    {
        base.AppendDumpString(sb);
        if (sb == null) { return; }
        sb.AppendFormat(", State={0}", State);
    }

    public override bool Init(FProtoLogicChunk pts, FUnitAI unitAI)
    {
        if (!base.Init(pts, unitAI)) { return false; }

		// If State is already PoweredOn when Init runs, the loop sound starts here, because
		// TryPowerOn will not run again for a state that is already on.
		if (State == eState.PoweredOn)
        {
            PlayWhileOnSound();
        }

        return true;
    }

    /// <summary>
    /// Acts only from PoweredOff, so repeated PowerOn signals or polls while on do nothing. The
    /// sound starts before the state changes and the signal goes out.
    /// </summary>
    private void TryPowerOn()
    {
        if (State == eState.PoweredOff)
        {
            PlayWhileOnSound();
            State = eState.PoweredOn;
            SendOutgoingSignalsAndNotifyAI(FPin.PoweredOn);
        }
    }

    /// <summary>
    /// Mirror of TryPowerOn: it acts only from PoweredOn, fading the loop sound before switching
    /// state and sending PoweredOff.
    /// </summary>
    private void TryPowerOff()
    {
        if (State == eState.PoweredOn)
        {
            StopWhileOnSound();
            State = eState.PoweredOff;
            SendOutgoingSignalsAndNotifyAI(FPin.PoweredOff);
        }
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        // Without RoomPowered the state is left to signals alone.
        if (RoomPowered == false) { return; }

        bool powered = false;
        // A door sits between rooms. If its own room is unpowered, it also checks the two tiles on
        // either side of it along the axis it is crossed on: z±1 for Left and x±1 for Right. For
        // example, a Left door at (5,5) checks (5,4) and (5,6).
        if (UnitAI.Unit.IsTag(FSimTagManager.DoorTagID))
        {
            // A door always starts from its own room's power. Neighbours are checked only when
            // that room is off, and a door facing neither Left nor Right uses its own room alone.
            powered = UnitAI.Unit.Room.IsPowered();
            if (UnitAI.Unit.Facing == FAnim2DEntry.AnimFacing.Left)
            {
                if (powered == false)
                {
                    FPoint2 a = UnitAI.Unit.TilePosition + new FPoint2(0, -1);
                    FTile ta = UnitAI.Unit.World.GetTile(a);
                    if (ta != null && ta.Room != null)
                    {
                        powered = ta.Room.IsPowered();
                    }
                }
                if (powered == false)
                {
                    FPoint2 a = UnitAI.Unit.TilePosition + new FPoint2(0, 1);
                    FTile ta = UnitAI.Unit.World.GetTile(a);
                    if (ta != null && ta.Room != null)
                    {
                        powered = ta.Room.IsPowered();
                    }
                }
            }
            else if (UnitAI.Unit.Facing == FAnim2DEntry.AnimFacing.Right)
            {
                if (powered == false)
                {
                    FPoint2 a = UnitAI.Unit.TilePosition + new FPoint2(-1, 0);
                    FTile ta = UnitAI.Unit.World.GetTile(a);
                    if (ta != null && ta.Room != null)
                    {
                        powered = ta.Room.IsPowered();
                    }
                }
                if (powered == false)
                {
                    FPoint2 a = UnitAI.Unit.TilePosition + new FPoint2(1, 0);
                    FTile ta = UnitAI.Unit.World.GetTile(a);
                    if (ta != null && ta.Room != null)
                    {
                        powered = ta.Room.IsPowered();
                    }
                }
            }
        }
        else
        {
            powered = UnitAI.Unit.Room.IsPowered();
        }

        // State is compared with the polled power so that TryPowerOn or TryPowerOff runs only on a
        // change. For example, a room losing power while State is PoweredOn leads to exactly one
        // PoweredOff signal.
        if (State == eState.PoweredOff && powered)
        {
            TryPowerOn();
        }
        else if (State == eState.PoweredOn && powered == false)
        {
            TryPowerOff();
        }
    }

    /// <summary>
    /// Only State is carried onto the copy made by the base class.
    /// </summary>
    public override FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
    {
        FLogicChunkPowerable chunk = base.DeepCopy(unitAIForCopy) as FLogicChunkPowerable;
        if (chunk == null) { return null; }
        chunk.State = State;
        return chunk;
    }

    public override void RestoreStateFromSave(FLogicChunk baseChunk)
    {
        base.RestoreStateFromSave(baseChunk);
        FLogicChunkPowerable savedChunk = baseChunk as FLogicChunkPowerable;
        if (savedChunk == null) { return; }
        State = savedChunk.State;
    }

    /// Function shared by FUnitAI.Init and RestoreStateFromSaveGame after state is restored
    /// NOTE: It is being called after RestoreStateFromSave is done, not during it.
    public override void PostRestoreStateFromSave(FLogicChunk savedChunk)
    {
        base.PostRestoreStateFromSave(savedChunk);

        if (savedChunk == null) { return; }

        // Notify the AI of the state the object was in before saving the game
        switch (State)
        {
            case FLogicChunkPowerable.eState.PoweredOn:
                NotifyAIDuringInitOrLoad(FPin.PoweredOn);
                // The loop sound is started through a coroutine after a 0.1 second delay rather
                // than at once.
                FGameUtil.StartCoroutine(DelaySound());
                break;
            case FLogicChunkPowerable.eState.PoweredOff:
                NotifyAIDuringInitOrLoad(FPin.PoweredOff);
                break;
        }
    }

    /// <summary>
    /// Coroutine that waits 0.1 seconds of Unity scaled time and then starts the loop sound.
    /// </summary>
    protected System.Collections.IEnumerator DelaySound()
    {
        yield return new WaitForSeconds(0.1f);
        PlayWhileOnSound();
    }

    /// <summary>
    /// Place custom logic for corresponding receiving inputPins
    /// </summary>
    public override void OnSignal(FSignal message)
    {
        base.OnSignal(message);

        // Verify message.
        if (message == null) { return; }
        if (!message.IsToAddressValid()) { return; }

        // Signals use the same Try methods as polling. With RoomPowered set, the next Update may
        // switch the state back to match the room.
        if (message.ToAddress.Pin == FPin.PowerOn)
        {
            TryPowerOn();
        }
        else if (message.ToAddress.Pin == FPin.PowerOff)
        {
            TryPowerOff();
        }
    }

    #region Save version-controlled serialization

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        // Write order is State then RoomPowered, and LoadInternal reads them in the same order.
        writer.WriteEnum(State);
        writer.Write(RoomPowered);
	}

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        State = reader.ReadEnum<eState>(cDefaultState);
        RoomPowered = reader.ReadBool();
	}


	protected void PlayWhileOnSound()
	{
		FUnit unit = UnitAI?.Unit;
		if (unit == null) { return; }

		string soundSet = unit.ProtoUnit.WhileOnSound;
		// Plays on the unit's GameObject when it has one, otherwise at the unit's VisPosition. In
		// either case the returned handle replaces mWhileOnSound.
		if (unit.GO != null)
		{
			mWhileOnSound = FApp.SoundManager.PlaySoundSetAtGameObject(soundSet, unit.GO, 1.0f, 1.0f, true, false);
		}
		else
		{
			mWhileOnSound = FApp.SoundManager.PlaySoundSetAtPoint(soundSet, unit.VisPosition, 1.0f, 1.0f, true, false);
		}
	}

	protected void StopWhileOnSound()
	{
		if (mWhileOnSound != null)
		{
			// Fades over 0.5 seconds, then drops the handle so a second stop does nothing.
			mWhileOnSound.FadeOut(0.5f, true, true);
			mWhileOnSound = null;
		}
	}

    #endregion
}
#endregion FLogicChunk.cs

#endregion FLogicChunkPowerable
