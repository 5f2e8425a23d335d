/*
 * Gates interaction with a unit separately for player-controlled units and for all other units,
 * records who interacted, and emits Interacted. TryPlayerInteract and TryMobInteract run the same
 * checks except for which kind of initiator they accept and which state they consult. The button
 * chunk reads Initiator to tag its outputs with a player ID.
 */
using UnityEngine;
using System.Text;

[SaveVersion(1)]
public class FLogicChunkInteractable : FLogicChunk
{
    [SaveEnum]
    public enum ePlayerState
    {
        PlayerInteractable,
        PlayerNonInteractable
    }


    [SaveEnum]
    public enum eMobState
    {
        MobInteractable,
        MobNonInteractable
    }


    public const ePlayerState cDefaultPlayerState = ePlayerState.PlayerInteractable;

    /// <summary>
    /// Public setter, so other code can switch player interaction on or off at runtime.
    /// </summary>
    public ePlayerState PlayerState { get; set; } = ePlayerState.PlayerInteractable;

    public const eMobState cDefaultMobState = eMobState.MobInteractable;

    public eMobState MobState { get; set; } = eMobState.MobInteractable;

    /// <summary>
    /// Last unit that interacted successfully. It is not copied in DeepCopy and not written to the
    /// save.
    /// </summary>
    public FUnit Initiator { get; protected set; }



    public FLogicChunkInteractable()
    {
    }


    public override void AppendDumpString(StringBuilder sb)
    {
        base.AppendDumpString(sb);
        if (sb != null)
        {
            sb.AppendFormat(", PlayerState={0}, MobState={1}", PlayerState, MobState);
        }
    }


    public override bool Init(FProtoLogicChunk pts, FUnitAI unitAI)
    {
        if (!base.Init(pts, unitAI))
        {
            return false;
        }
        return true;
    }


    /// <summary>
    /// Rejects a disabled chunk, a null initiator, switched-off player interaction or a unit that
    /// is not player controlled. On success Initiator is set before the signal goes out, so
    /// listeners that read it see this unit.
    /// </summary>
    public bool TryPlayerInteract(FUnit initiator)
    {
        if (!Enabled)
        {
            return false;
        }

        if (initiator == null)
        {
            return false;
        }

        if (PlayerState == ePlayerState.PlayerNonInteractable)
        {
            return false;
        }

        if (!initiator.IsAPlayerControlUnit())
        {
            return false;
        }

        Initiator = initiator;
        SendOutgoingSignalsAndNotifyAI(FPin.Interacted);
        return true;
    }


    /// <summary>
    /// Mirror of TryPlayerInteract for units that are not player controlled, gated by MobState
    /// instead of PlayerState.
    /// </summary>
    public bool TryMobInteract(FUnit initiator)
    {
        if (!Enabled)
        {
            return false;
        }

        if (initiator == null)
        {
            return false;
        }

        if (MobState == eMobState.MobNonInteractable)
        {
            return false;
        }

        if (initiator.IsAPlayerControlUnit())
        {
            return false;
        }

        Initiator = initiator;
        SendOutgoingSignalsAndNotifyAI(FPin.Interacted);
        return true;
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
    }


    public override FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
    {
        FLogicChunkInteractable chk = base.DeepCopy(unitAIForCopy) as FLogicChunkInteractable;
        if (chk == null)
        {
            return null;
        }
        chk.PlayerState = PlayerState;
        chk.MobState = MobState;
        return chk;
    }


    public override void RestoreStateFromSave(FLogicChunk baseChunk)
    {
        base.RestoreStateFromSave(baseChunk);
        FLogicChunkInteractable chkInteractable = baseChunk as FLogicChunkInteractable;
        if (chkInteractable == null)
        {
            return;
        }
        PlayerState = chkInteractable.PlayerState;
        MobState = chkInteractable.MobState;
    }


    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.WriteEnum(PlayerState);
        writer.WriteEnum(MobState);
    }


    public override void LoadInternal(FSavegameReader reader)
    {
        int readerVersion = reader.GetVersion(typeof(FLogicChunkInteractable));

        base.LoadInternal(reader);
        PlayerState = reader.ReadEnum(ePlayerState.PlayerInteractable);
        // MobState exists only from save version 1; older saves leave it at MobInteractable.
        if (readerVersion >= 1)
        {
            MobState = reader.ReadEnum(eMobState.MobInteractable);
        }
    }
}
