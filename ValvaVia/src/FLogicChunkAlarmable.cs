/*
 * Holds an alarm switch with two states. The starting state comes from the placement's Alarmable
 * parameters. After that, the state changes on AlarmOn and AlarmOff signals, or, when RoomAlarmOn
 * is set, by following the unit's room alarm in Update. Each real transition sends the outgoing
 * signals of AlarmTurnedOn or AlarmTurnedOff, while placement and save restore only report the
 * state to the AI.
 */
using System;
using System.Text;

[SaveVersion(0)]
public class FLogicChunkAlarmable : FLogicChunk
{
	public const FLogicChunkAlarmable.eState cDefaultState = FLogicChunkAlarmable.eState.AlarmOff;

	public bool RoomAlarmOn { get; protected set; }

	public FLogicChunkAlarmable.eState State { get; protected set; } = FLogicChunkAlarmable.eState.AlarmOff;

	public FLogicChunkAlarmable()
	{
	}

	/// <summary>
	/// Returns with no change when there is no placement, no registered Alarmable params type or no
	/// such component; otherwise InitAlarmOn picks the starting state.
	/// </summary>
	public override void SetPlacement(FUnitPlacement placement)
	{
		base.SetPlacement(placement);
		if (placement == null)
		{
			return;
		}
		Type derivedType = FDerivedTypeFactory<FLogicChunkParams>.GetDerivedType("Alarmable", false);
		if (derivedType == null)
		{
			return;
		}
		FLogicChunkParamsAlarmable flogicChunkParamsAlarmable = placement.GetComponent(derivedType) as FLogicChunkParamsAlarmable;
		if (flogicChunkParamsAlarmable == null)
		{
			return;
		}
		if (flogicChunkParamsAlarmable.InitAlarmOn)
		{
			this.State = FLogicChunkAlarmable.eState.AlarmOn;
			base.NotifyAIDuringInitOrLoad(FPin.AlarmTurnedOn);
			return;
		}
		this.State = FLogicChunkAlarmable.eState.AlarmOff;
		base.NotifyAIDuringInitOrLoad(FPin.AlarmTurnedOff);
	}

	public override void AppendDumpString(StringBuilder sb)
	{
		base.AppendDumpString(sb);
		if (sb != null)
		{
			sb.AppendFormat(", State={0}", this.State);
		}
	}

	public override bool Init(FProtoLogicChunk pts, FUnitAI unitAI)
	{
		if (!base.Init(pts, unitAI))
		{
			return false;
		}
		this.RoomAlarmOn = pts.RoomAlarmOn;
		return true;
	}

	/// <summary>
	/// Acts only on a real change, so a repeated AlarmOn signal, or a room alarm that stays on,
	/// sends nothing a second time.
	/// </summary>
	private void TryTurnAlarmOn()
	{
		if (this.State == FLogicChunkAlarmable.eState.AlarmOff)
		{
			this.State = FLogicChunkAlarmable.eState.AlarmOn;
			base.SendOutgoingSignalsAndNotifyAI(FPin.AlarmTurnedOn, -1);
		}
	}

	private void TryTurnAlarmOff()
	{
		if (this.State == FLogicChunkAlarmable.eState.AlarmOn)
		{
			this.State = FLogicChunkAlarmable.eState.AlarmOff;
			base.SendOutgoingSignalsAndNotifyAI(FPin.AlarmTurnedOff, -1);
		}
	}

	/// <summary>
	/// Polled every update when RoomAlarmOn is set: for example, the room alarm coming on while
	/// State is AlarmOff turns the chunk on and fires AlarmTurnedOn. Needs the unit AI, its unit
	/// and that unit's room to be present.
	/// </summary>
	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);
		if (this.RoomAlarmOn)
		{
			bool alarmOn = base.UnitAI.Unit.Room.AlarmOn;
			if (this.State == FLogicChunkAlarmable.eState.AlarmOff && alarmOn)
			{
				this.TryTurnAlarmOn();
				return;
			}
			if (this.State == FLogicChunkAlarmable.eState.AlarmOn && !alarmOn)
			{
				this.TryTurnAlarmOff();
			}
		}
	}

	public override FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
	{
		FLogicChunkAlarmable flogicChunkAlarmable = base.DeepCopy(unitAIForCopy) as FLogicChunkAlarmable;
		if (flogicChunkAlarmable == null)
		{
			return null;
		}
		flogicChunkAlarmable.State = this.State;
		return flogicChunkAlarmable;
	}

	public override void RestoreStateFromSave(FLogicChunk baseChunk)
	{
		base.RestoreStateFromSave(baseChunk);
		FLogicChunkAlarmable flogicChunkAlarmable = baseChunk as FLogicChunkAlarmable;
		if (flogicChunkAlarmable == null)
		{
			return;
		}
		this.State = flogicChunkAlarmable.State;
	}

	/// <summary>
	/// Runs after RestoreStateFromSave has set State, so the AI learns the restored state without
	/// any outgoing signals.
	/// </summary>
	public override void PostRestoreStateFromSave(FLogicChunk savedChunk)
	{
		base.PostRestoreStateFromSave(savedChunk);
		if (savedChunk == null)
		{
			return;
		}
		if (this.State == FLogicChunkAlarmable.eState.AlarmOn)
		{
			base.NotifyAIDuringInitOrLoad(FPin.AlarmTurnedOn);
			return;
		}
		if (this.State == FLogicChunkAlarmable.eState.AlarmOff)
		{
			base.NotifyAIDuringInitOrLoad(FPin.AlarmTurnedOff);
		}
	}

	public override void OnSignal(FSignal message)
	{
		base.OnSignal(message);
		if (message == null)
		{
			return;
		}
		if (!message.IsToAddressValid())
		{
			return;
		}
		if (message.ToAddress.Pin == FPin.AlarmOn)
		{
			this.TryTurnAlarmOn();
			return;
		}
		if (message.ToAddress.Pin == FPin.AlarmOff)
		{
			this.TryTurnAlarmOff();
		}
	}

	/// <summary>
	/// State and then RoomAlarmOn follow the base block, and LoadInternal reads them back in that
	/// order.
	/// </summary>
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.WriteEnum<FLogicChunkAlarmable.eState>(this.State);
		writer.Write(this.RoomAlarmOn);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		// AlarmOff, the same value as cDefaultState, is passed as ReadEnum's default.
		this.State = reader.ReadEnum<FLogicChunkAlarmable.eState>(FLogicChunkAlarmable.eState.AlarmOff);
		this.RoomAlarmOn = reader.ReadBool();
	}

	[SaveEnum]
	public enum eState
	{
		AlarmOn,
		AlarmOff
	}
}
