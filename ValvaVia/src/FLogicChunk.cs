/*
 * Runs one node of a unit's signal-driven logic. A chunk is built from a prototype and bound to a
 * unit AI, and it receives FSignal messages through OnSignal. When one of its output pins fires,
 * it calls SendOutgoingSignalsAndNotifyAI, which forwards the matching outgoing signals to other
 * chunks or rooms, fires the matching trigger signals and tells the owning AI.
 * FLogicChunkAlarmable's overrides call these base methods first. Saving writes the fields in a
 * fixed order that LoadInternal reads back in the same order, and the trigger-signal list is
 * present only from save version 1 on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[SaveVersion(1)]
public class FLogicChunk : IAnim2DTagResponder, ISaveRef
{
	/// <summary>
	/// Save version at which OutgoingTriggerSignals joined the stream; the version &gt;= 1 check in
	/// LoadInternal and the class's SaveVersion(1) both match this value.
	/// </summary>
	public const int cVersionAddedTriggerSignals = 1;

	public FUnitAI UnitAI { get; protected set; }

	/// <summary>
	/// Shows the message on the world page's interactable panel; a null or empty message, or no
	/// world page, makes this a no-op.
	/// </summary>
	public static void PresentMessageToUser(FUnit sourceUnit, FUnit targetUnit, string message)
	{
		if (!string.IsNullOrEmpty(message))
		{
			FPageWorld pageWorld = FApp.PageWorld;
			if (pageWorld != null)
			{
				pageWorld.TurnOnInteractablePanelFromAI(sourceUnit, targetUnit, message);
			}
		}
	}

	public string Name { get; protected set; } = string.Empty;

	public bool Enabled { get; protected set; } = true;

	/// <summary>
	/// Pins this chunk accepts and emits; filled from the prototype in Init or from the save in
	/// LoadInternal, and queried by HasInputPin and HasOutputPin.
	/// </summary>
	public HashSet<FPin> InputPins { get; protected set; } = new HashSet<FPin>();

	public HashSet<FPin> OutputPins { get; protected set; } = new HashSet<FPin>();

	/// <summary>
	/// Signals emitted from this chunk; each one's FromAddress.Pin decides which fired pin sends
	/// it, and its ToAddress names a target chunk, unit or room.
	/// </summary>
	public List<FSignal> OutgoingSignals { get; protected set; } = new List<FSignal>();

	/// <summary>
	/// An entry is acted on when its FromPin equals the pin passed to
	/// SendOutgoingSignalsAndNotifyAI.
	/// </summary>
	public List<FTriggerSignal> OutgoingTriggerSignals { get; protected set; } = new List<FTriggerSignal>();

	public FLogicChunk()
	{
	}

	public static bool IsValidAndEnabled(FLogicChunk chunk)
	{
		return chunk != null && chunk.Enabled;
	}

	public virtual void SetPlacement(FUnitPlacement placement)
	{
	}

	/// <summary>
	/// Writes a newline and an indent so each chunk starts its own line inside a larger dump, then
	/// appends the same text as the save dump.
	/// </summary>
	public virtual void AppendDumpString(StringBuilder sb)
	{
		if (sb != null)
		{
			sb.AppendFormat("\n     ", Array.Empty<object>());
			this.AppendDumpStringForSave(sb);
		}
	}

	public virtual void AppendDumpStringForSave(StringBuilder sb)
	{
		if (sb != null)
		{
			sb.AppendFormat(string.Format("FLogicChunk: Name={0}, Type={1}, Enabled={2}", this.Name, base.GetType(), this.Enabled), Array.Empty<object>());
		}
	}

	/// <summary>
	/// Returns false and leaves the chunk untouched when either argument is null. Otherwise it
	/// copies the prototype's name and pins and binds the owning AI, which
	/// SendOutgoingSignalsAndNotifyAI later needs to reach the world's triggers.
	/// </summary>
	public virtual bool Init(FProtoLogicChunk pts, FUnitAI unitAI)
	{
		if (pts == null || unitAI == null)
		{
			return false;
		}
		this.Name = pts.Name;
		this.UnitAI = unitAI;
		this.InputPins.Add(pts.InputPins);
		this.OutputPins.Add(pts.OutputPins);
		return true;
	}

	public void AddOutgoingSignal(FSignal s)
	{
		if (s != null)
		{
			this.OutgoingSignals.Add(s);
		}
	}

	public void AddOutgoingTriggerSignal(FTriggerSignal t)
	{
		if (t != null)
		{
			this.OutgoingTriggerSignals.Add(t);
		}
	}

	public virtual void Update(float deltaTime)
	{
	}

	/// <summary>
	/// The base class handles only the enable and disable pins. A signal with an invalid address,
	/// or one sent to any other pin, falls through for overrides to handle. Enabling an already
	/// enabled chunk changes nothing, and neither does disabling a disabled one.
	/// </summary>
	public virtual void OnSignal(FSignal message)
	{
		if (message == null)
		{
			return;
		}
		if (!message.IsToAddressValid())
		{
			return;
		}
		if (!this.Enabled && message.ToAddress.Pin == FPin.EnableChunk)
		{
			this.Enabled = true;
			return;
		}
		if (this.Enabled && message.ToAddress.Pin == FPin.DisableChunk)
		{
			this.Enabled = false;
			return;
		}
	}

	/// <summary>
	/// Two passes run before anything is sent. One finds the first unit targeted by a CameraReveal
	/// signal from fromPin. The other counts SecretDiscovered targets, adding one for a resolved
	/// unit and one for a resolved room. When there is a reveal target, dispatch moves into the
	/// camera pan's callback instead of running during this call.
	/// </summary>
	protected void SendOutgoingSignalsAndNotifyAI(FPin fromPin, int causedByPlayerID = -1)
	{
		FUnit cameraRevealTargetUnit = null;
		int numCameraRevealTargets = 0;
		using (List<FSignal>.Enumerator enumerator = this.OutgoingSignals.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				FSignal fsignal = enumerator.Current;
				if (fsignal.CameraReveal && fsignal.IsToAddressValid() && fsignal.FromAddress.Pin == fromPin)
				{
					FUnit unit = fsignal.ToAddress.GetUnit();
					if (unit != null)
					{
						numCameraRevealTargets++;
						if (cameraRevealTargetUnit == null)
						{
							cameraRevealTargetUnit = unit;
						}
					}
				}
			}
		}
		// Example: one SecretDiscovered signal whose address resolves to both a unit and a room
		// counts 2; only whether the count is above zero is used, to play the sound once.
		int numSecretDiscoveredTargets = 0;
		using (List<FSignal>.Enumerator enumerator = this.OutgoingSignals.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				FSignal fsignal2 = enumerator.Current;
				if (fsignal2.SecretDiscovered && fsignal2.IsToAddressValid() && fsignal2.FromAddress.Pin == fromPin)
				{
					if (fsignal2.ToAddress.GetUnit() != null)
					{
						numSecretDiscoveredTargets++;
					}
					if (fsignal2.ToAddress.GetRoom() != null)
					{
						numSecretDiscoveredTargets++;
					}
				}
			}
		}
		// Wrapped in a delegate so the same dispatch can run either right away or from a
		// camera-pan callback.
		Action sendOutgoingSignalsAction = delegate()
		{
			for (int i = 0; i < this.OutgoingSignals.Count; i++)
			{
				if (this.OutgoingSignals[i].IsToAddressValid() && this.OutgoingSignals[i].FromAddress.Pin == fromPin)
				{
					// A chunk target takes precedence; the room path is tried only when the
					// address resolves to no chunk, and a room reacts only to the six power, alarm
					// and flicker pins.
					FLogicChunk logicChunk = this.OutgoingSignals[i].ToAddress.GetLogicChunk();
					if (logicChunk != null)
					{
						logicChunk.OnSignal(this.OutgoingSignals[i]);
					}
					else
					{
						FRoom room = this.OutgoingSignals[i].ToAddress.GetRoom();
						if (room != null)
						{
							switch (this.OutgoingSignals[i].ToAddress.Pin)
							{
							case FPin.PowerOn:
								room.OnPowerSignal(true);
								break;
							case FPin.PowerOff:
								room.OnPowerSignal(false);
								break;
							case FPin.AlarmOn:
								room.OnAlarmSignal(true);
								break;
							case FPin.AlarmOff:
								room.OnAlarmSignal(false);
								break;
							case FPin.FlickerOn:
								room.OnFlickerSignal(true);
								break;
							case FPin.FlickerOff:
								room.OnFlickerSignal(false);
								break;
							}
						}
					}
				}
			}
			// Trigger signals are matched by FromPin alone and act on the named trigger through
			// the unit's world, so UnitAI and its unit must be set by this point.
			foreach (FTriggerSignal fTriggerSignal in this.OutgoingTriggerSignals)
			{
				if (fTriggerSignal.FromPin == fromPin)
				{
					if (fTriggerSignal.SignalType == TriggerSignalType.Activate)
					{
						this.UnitAI.Unit.World.Triggers.ActivateTrigger(fTriggerSignal.TriggerName, false);
					}
					else if (fTriggerSignal.SignalType == TriggerSignalType.Deactivate)
					{
						this.UnitAI.Unit.World.Triggers.DeactivateTrigger(fTriggerSignal.TriggerName, false);
					}
					else if (fTriggerSignal.SignalType == TriggerSignalType.ApplyEffects)
					{
						FTrigger trigger = this.UnitAI.Unit.World.Triggers.GetTrigger(fTriggerSignal.TriggerName);
						if (trigger != null)
						{
							// The effects run with the world as context and this chunk's unit as
							// source; the other arguments are null.
							FContext context = new FContext();
							context.World = this.UnitAI.Unit.World;
							context.Source = this.UnitAI.Unit;
							trigger.Effects.Apply(context, null, null, null);
						}
					}
				}
			}
			if (this.UnitAI != null)
			{
				// Passes false to mark a live event, whereas NotifyAIDuringInitOrLoad reports
				// state with true and sends no signals.
				this.UnitAI.OnLogicChunkNotification(this, fromPin, false);
			}
		};
		// The pan depends on who caused the event. Player 1 or player 3 gets their own pan.
		// Otherwise a single-player game pans for player 1, while co-op pans both views and only
		// player 1's callback plays the sound and dispatches, so the signals go out once.
		if (cameraRevealTargetUnit != null)
		{
			if (causedByPlayerID == 1)
			{
				FApp.World.StopAllControlAndEscortUnits();
				FApp.World.PanCameraToUnit(cameraRevealTargetUnit, 1, 0.25f, 1.5f, 1.5f, 1f, delegate()
				{
					if (numSecretDiscoveredTargets > 0)
					{
						FApp.SoundManager.PlaySoundSet("SecretDiscovered");
					}
					sendOutgoingSignalsAction();
				});
				return;
			}
			if (causedByPlayerID == 3)
			{
				FApp.World.StopAllControlAndEscortUnits();
				FApp.World.PanCameraToUnit(cameraRevealTargetUnit, 3, 0.25f, 1.5f, 1.5f, 1f, delegate()
				{
					if (numSecretDiscoveredTargets > 0)
					{
						FApp.SoundManager.PlaySoundSet("SecretDiscovered");
					}
					sendOutgoingSignalsAction();
				});
				return;
			}
			if (!FApp.IsCoOp)
			{
				FApp.World.StopAllControlAndEscortUnits();
				FApp.World.PanCameraToUnit(cameraRevealTargetUnit, 1, 0.25f, 1.5f, 1.5f, 1f, delegate()
				{
					if (numSecretDiscoveredTargets > 0)
					{
						FApp.SoundManager.PlaySoundSet("SecretDiscovered");
					}
					sendOutgoingSignalsAction();
				});
				return;
			}
			FApp.World.StopAllControlAndEscortUnits();
			FApp.World.PanCameraToUnit(cameraRevealTargetUnit, 1, 0.25f, 1.5f, 1.5f, 1f, delegate()
			{
				if (numSecretDiscoveredTargets > 0)
				{
					FApp.SoundManager.PlaySoundSet("SecretDiscovered");
				}
				sendOutgoingSignalsAction();
			});
			FApp.World.PanCameraToUnit(cameraRevealTargetUnit, 3, 0.25f, 1.5f, 1.5f, 1f, delegate()
			{
			});
			return;
		}
		// Without a reveal target, the sound, if any, plays and the signals go out immediately.
		if (numSecretDiscoveredTargets > 0)
		{
			FApp.SoundManager.PlaySoundSet("SecretDiscovered");
		}
		sendOutgoingSignalsAction();
	}

	/// <summary>
	/// Reports state to the AI with the init-or-load flag set and sends no outgoing signals; used
	/// when state comes from a placement or a save.
	/// </summary>
	protected void NotifyAIDuringInitOrLoad(FPin fromPin)
	{
		if (this.UnitAI != null)
		{
			this.UnitAI.OnLogicChunkNotification(this, fromPin, true);
		}
	}

	public virtual bool HasInputPin(FPin pin)
	{
		return this.InputPins.Contains(pin);
	}

	public virtual bool HasOutputPin(FPin pin)
	{
		return this.OutputPins.Contains(pin);
	}

	public virtual void FireTag(FAnimation animation, FAnimTag tag, int actionID)
	{
	}

	public virtual void FireLoopTag(FAnimation animation, int actionID)
	{
	}

	public virtual void FireEndTag(FAnimation animation, int actionID)
	{
	}

	/// <summary>
	/// Builds the copy with Activator.CreateInstance on the runtime type, so every derived chunk
	/// needs a public parameterless constructor. The copy gets new pin sets and deep-copied
	/// signals, so it shares no collections with this chunk, and it is bound to unitAIForCopy.
	/// </summary>
	public virtual FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
	{
		FLogicChunk flogicChunk = (FLogicChunk)Activator.CreateInstance(base.GetType());
		flogicChunk.Name = this.Name;
		flogicChunk.UnitAI = unitAIForCopy;
		flogicChunk.Enabled = this.Enabled;
		flogicChunk.InputPins = new HashSet<FPin>(this.InputPins);
		flogicChunk.OutputPins = new HashSet<FPin>(this.OutputPins);
		foreach (FSignal fsignal in this.OutgoingSignals)
		{
			flogicChunk.OutgoingSignals.Add(fsignal.DeepCopy());
		}
		foreach (FTriggerSignal ftriggerSignal in this.OutgoingTriggerSignals)
		{
			flogicChunk.OutgoingTriggerSignals.Add(ftriggerSignal.DeepCopy());
		}
		return flogicChunk;
	}

	/// <summary>
	/// Takes only Enabled from the saved chunk, and a null saved chunk changes nothing. Overrides
	/// copy their own state after calling this, and PostRestoreStateFromSave runs afterwards.
	/// </summary>
	public virtual void RestoreStateFromSave(FLogicChunk savedChunk)
	{
		if (savedChunk == null)
		{
			return;
		}
		this.Enabled = savedChunk.Enabled;
	}

	public virtual void PostRestoreStateFromSave(FLogicChunk savedChunk)
	{
	}

	/// <summary>
	/// Pins are written as sorted lists so the output does not depend on hash-set order.
	/// LoadInternal reads the fields in this same order, and derived classes append their own
	/// fields after this block.
	/// </summary>
	public virtual void SaveInternal(FSavegameWriter writer)
	{
		writer.WriteNullableString(this.Name);
		writer.Write(this.Enabled);
		writer.WriteEnumList<FPin>(this.InputPins.ToSortedList<FPin>());
		writer.WriteEnumList<FPin>(this.OutputPins.ToSortedList<FPin>());
		FSaveRef.WriteRefList<FSignal>(writer, this.OutgoingSignals);
		FSaveRef.WriteRefList<FTriggerSignal>(writer, this.OutgoingTriggerSignals);
	}

	public virtual void LoadInternal(FSavegameReader reader)
	{
		// Saves older than version 1 have no trigger-signal list, so OutgoingTriggerSignals keeps
		// the list it already had, which is empty on a new chunk.
		int version = reader.GetVersion(typeof(FLogicChunk));
		this.Name = reader.ReadNullableString();
		this.Enabled = reader.ReadBool();
		this.InputPins.Add(reader.ReadEnumList<FPin>());
		this.OutputPins.Add(reader.ReadEnumList<FPin>());
		this.OutgoingSignals = FSaveRef.ReadRefList<FSignal>(reader, null);
		if (version >= 1)
		{
			this.OutgoingTriggerSignals = FSaveRef.ReadRefList<FTriggerSignal>(reader, null);
		}
	}
}
