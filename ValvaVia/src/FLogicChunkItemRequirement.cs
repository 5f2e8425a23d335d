using System;


using UnityEngine;
using System.Text;

#region FLogicChunkItemRequirement

#region FLogicChunk.cs

/// <summary>
/// This chunk lets the user know if they need an item to do something.
/// </summary>
[SaveVersion(0)]
public class FLogicChunkItemRequirement : FLogicChunk
{
    [SaveEnum]
    public enum eState
    {
        Incomplete,
        ReqPassed,
    }

    /// <summary>
    /// Default state of this chunk.
    /// </summary>
    public const eState cDefaultState = eState.Incomplete;

    /// <summary>
    /// Current state of the chunk
    /// </summary>
    public eState State { get; protected set; }

    /// <summary>
    /// The type Of item that is required
    /// </summary>
    public string ItemType { get; protected set; } = string.Empty;

    /// <summary>
    /// The number of items required
    /// </summary>
    public int ItemCount { get; protected set; } = 1;

    /// <summary>
    /// Whether the item(s) should be consumed on the requirement being met.
    /// </summary>
    public bool ConsumeItems { get; protected set; }

    public FLogicChunkItemRequirement() { }

    /// <summary>
    /// Returns the localized visible name of the required item, or an empty string when ItemType
    /// names no known proto unit.
    /// </summary>
    public string GetItemRequirementString()
    {
        string itemType = string.Empty;
        FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(ItemType);
        if (protoUnit != null)
        {
            itemType = FLocUtil.VisibleName(protoUnit);
        }
        return itemType;
    }

    /// <summary>
    /// Only the unit that started the interaction is checked, so with no interactable chunk or no
    /// initiator this always fails. When ConsumeItems is set, the result is whatever RemoveItem
    /// returns.
    /// </summary>
    public bool TestItemRequirement()
    {
        if (FApp.World == null) { return false; }
        FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(ItemType);
        if (protoUnit == null) { return false; }
        // A zero or negative count is a failure rather than a free pass.
        if (ItemCount <= 0) { return false; }
        FUnit unit = null;
        FLogicChunkInteractable logicInteractable = UnitAI.GetOneLogicChunk<FLogicChunkInteractable>();
        if (logicInteractable != null) { unit = logicInteractable.Initiator; }
        if (unit == null) { return false; }
        // The count is checked before anything is removed, so a short inventory never loses part
        // of its stack.
        if (unit.Inventory.GetQuantity(protoUnit) < ItemCount) { return false; }
        bool removed = true;
        if (ConsumeItems) { removed = unit.Inventory.RemoveItem(null, protoUnit, ItemCount); }
        return removed;
    }

    /// <summary>
    /// Called on init or load and when params have changed.
    /// </summary>
    public override void SetPlacement(FUnitPlacement placement)
    {
        base.SetPlacement(placement);
        if (placement == null) { return; }

        // Get the params.
        System.Type paramsType = FDerivedTypeFactory<FLogicChunkParams>.GetDerivedType("ItemRequirement", false);
        if (paramsType == null) { return; }
        FLogicChunkParamsItemRequirement parameters = placement.GetComponent(paramsType) as FLogicChunkParamsItemRequirement;
        if (parameters == null) { return; }

        ItemType = parameters.ItemType;
        ItemCount = parameters.ItemCount;
        ConsumeItems = parameters.ConsumeItems;
        // Placement always resets the state to Incomplete, so a loaded save must restore State
        // after this runs.
        State = eState.Incomplete;
        NotifyAIDuringInitOrLoad(FPin.ReqIncomplete);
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
		return true;      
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

        if (message.ToAddress.Pin == FPin.TestReq)
        {
            // Once passed, further tests are ignored, so items are consumed at most once until a
            // Reset.
            if (State == eState.ReqPassed) { return; }
            if (TestItemRequirement())
            {
                FUnit unit = UnitAI?.Unit;
                if (unit != null)
                {
                    // Falls back to the generic "UIYes" sound set when the proto unit defines no
                    // item-met sound.
                    if (FCoreUtil.Valid(unit.ProtoUnit.ItemRequirementMetSound))
                    {
                        unit.PlaySoundSet(unit.ProtoUnit.ItemRequirementMetSound);
                    }
                    else
                    {
                        unit.PlaySoundSet("UIYes");
                    }
                }
                // State is set before signalling so that receivers reading State see ReqPassed.
                State = eState.ReqPassed;
                SendOutgoingSignalsAndNotifyAI(FPin.ReqPassed);
            }
        }
        else if (message.ToAddress.Pin == FPin.Reset)
        {
            // Ignore this signal when already in default state.
            if (State == cDefaultState) { return; }
            State = eState.Incomplete;
            SendOutgoingSignalsAndNotifyAI(FPin.ReqIncomplete);
        }
    }

	public override FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
	{
		FLogicChunkItemRequirement chunk = base.DeepCopy(unitAIForCopy) as FLogicChunkItemRequirement;
		if (chunk == null){ return null;}
		chunk.State = State;
		return chunk;
	}
    public override void RestoreStateFromSave(FLogicChunk baseChunk)
    {
        base.RestoreStateFromSave(baseChunk);
        FLogicChunkItemRequirement savedChunk = baseChunk as FLogicChunkItemRequirement;
        if (savedChunk == null) { return; }
        State = savedChunk.State;
    }

	/// Function shared by FUnitAI.Init and RestoreStateFromSaveGame after state is restored
	/// NOTE: It is being called after RestoreStateFromSave is done, not during it.
	public override void PostRestoreStateFromSave(FLogicChunk savedChunk)
	{
        base.PostRestoreStateFromSave(savedChunk);

        // If this object was already in the end-state before saving the game, notify the AI
        if (State == eState.ReqPassed)
        {
            // Only the passed state is re-announced; Incomplete was already announced by
            // SetPlacement.
            NotifyAIDuringInitOrLoad(FPin.ReqPassed);
        }
	}


    #region Save version-controlled serialization

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        // The write order here must match LoadInternal exactly; the four fields are read back in
        // this sequence.
        writer.WriteEnum(State);
        writer.WriteNullableString(ItemType);
        writer.Write(ItemCount);
        writer.Write(ConsumeItems);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        // An unknown stored value falls back to Incomplete.
        State = reader.ReadEnum<eState>(cDefaultState);
        ItemType = reader.ReadNullableString();
        ItemCount = reader.ReadInt();
        ConsumeItems = reader.ReadBool();
    }

    #endregion
}
#endregion FLogicChunk.cs

#endregion FLogicChunkItemRequirement


#region FLogicChunkOpenable

#region FLogicChunk.cs

/// <summary>
/// Handles "open"/"close" state changes and sends "opened", and "closed" response signals.
/// </summary>
[SaveVersion(0)]
public class FLogicChunkOpenable : FLogicChunk
{
    [SaveEnum]
    public enum eState
    {
        Open,
        Closed,
        Opening,
        Closing
    }

    /// <summary>
    /// Default state of this chunk.
    /// </summary>
    public const eState cDefaultState = eState.Closed;

    /// <summary>
    /// Current state of the chunk
    /// </summary>
    public eState State { get; protected set; } = cDefaultState;

    public FLogicChunkOpenable() { }

    /// <summary>
    /// Called on init or load and when params have changed.
    /// </summary>
    public override void SetPlacement(FUnitPlacement placement)
    {
        base.SetPlacement(placement);
        if (placement == null) { return; }

        // Get the params.
        System.Type paramsType = FDerivedTypeFactory<FLogicChunkParams>.GetDerivedType("Openable", false);
        if (paramsType == null) { return; }
        FLogicChunkParamsOpenable parameters = placement.GetComponent(paramsType) as FLogicChunkParamsOpenable;
        if (parameters == null) { return; }

        if (parameters.InitOpen)
        {
            State = eState.Open;
            NotifyAIDuringInitOrLoad(FPin.Opened);
        }
        else
        {
            State = eState.Closed;
            NotifyAIDuringInitOrLoad(FPin.Closed);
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
        return true;
    }

    /// <summary>
    /// Used to try open the openable
    /// </summary>
    public void TryOpen()
    {
        // A disabled openable ignores open requests entirely, and no signal is sent.
        if (Enabled == false) { return; }
        // A door that is closing can be reversed straight into opening; Open and Opening are left
        // unchanged.
        if ((State == eState.Closed) || (State == eState.Closing))
        {
            State = eState.Opening;
            SendOutgoingSignalsAndNotifyAI(FPin.Opening);
        }
    }

    public void TryClose()
    {
        if (Enabled == false) { return; }
        // An opening door can likewise be reversed straight into closing.
        if ((State == eState.Open) || (State == eState.Opening))
        {
            State = eState.Closing;
            SendOutgoingSignalsAndNotifyAI(FPin.Closing);
        }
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

        if (message.ToAddress.Pin == FPin.Open)
        {
            TryOpen();
        }
        else if (message.ToAddress.Pin == FPin.Close)
        {
            TryClose();
        }
    }

    /// <summary>
    /// The transitional states end when the matching animation is no longer playing. If no "Open"
    /// or "Close" animation is ever started, the next update completes the move at once.
    /// </summary>
    public override void Update(float deltaTime)
    {
        if (State == FLogicChunkOpenable.eState.Opening)
        {
            if (UnitAI.Unit.IsPlayingAnim("Open") == false)
            {
                State = eState.Open;
                SendOutgoingSignalsAndNotifyAI(FPin.Opened);
            }
        }
        else if (State == FLogicChunkOpenable.eState.Closing)
        {
            if (UnitAI.Unit.IsPlayingAnim("Close") == false)
            {
                State = eState.Closed;
                SendOutgoingSignalsAndNotifyAI(FPin.Closed);
            }
        }
    }

    public override FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
    {
        FLogicChunkOpenable chunk = base.DeepCopy(unitAIForCopy) as FLogicChunkOpenable;
        if (chunk == null) { return null; }
        chunk.State = State;
        return chunk;
    }

    public override void RestoreStateFromSave(FLogicChunk baseChunk)
    {
        base.RestoreStateFromSave(baseChunk);
        FLogicChunkOpenable savedChunk = baseChunk as FLogicChunkOpenable;
        if (savedChunk == null) { return; }
        State = savedChunk.State;
    }

    /// Function shared by FUnitAI.Init and RestoreStateFromSaveGame after state is restored
    /// NOTE: It is being called after RestoreStateFromSave is done, not during it.
    public override void PostRestoreStateFromSave(FLogicChunk savedChunk)
    {
        base.PostRestoreStateFromSave(savedChunk);
        // Re-announces the restored state, including the Opening and Closing states, so that
        // listeners match the door's position.
        if (savedChunk == null) { return; }

        // Notify the AI of the state the object was in before saving the game
        switch (State)
        {
            case FLogicChunkOpenable.eState.Opening:
                NotifyAIDuringInitOrLoad(FPin.Opening);
                break;
            case FLogicChunkOpenable.eState.Open:
                NotifyAIDuringInitOrLoad(FPin.Opened);
                break;
            case FLogicChunkOpenable.eState.Closing:
                NotifyAIDuringInitOrLoad(FPin.Closing);
                break;
            case FLogicChunkOpenable.eState.Closed:
                NotifyAIDuringInitOrLoad(FPin.Closed);
                break;
        }
    }




    #region Save version-controlled serialization

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        writer.WriteEnum(State);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        State = reader.ReadEnum<eState>(cDefaultState);
    }

    #endregion
}
#endregion FLogicChunk.cs

#endregion FLogicChunkOpenable
