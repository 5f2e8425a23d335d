/*
 * Runs a hacking minigame as a yes/no prompt. CanStart lets the prompt begin only in new-game-plus
 * or when the initiator's proto unit carries the hacking-skills tag. Start stores the player ID,
 * initiator ID and result handler, then opens the world page's hack panel with settings from
 * ProtoPrompt and passes OnHackResult as its callback. OnHackResult queues the panel to close,
 * damages the initiator on failure, then reports to this prompt's handler and to a static event
 * that every instance shares.
 */
using Rewired;
using System;
using UnityEngine.UI;

public class FPromptHackingMinigame : FPromptBool
{
    protected Action<ePromptBoolResult> mResultHandler;

    protected int mPlayerID = -1;
    protected int mInitiatorID = -1;

    protected FWorld World;

    private static event Action<FUnit, ePromptBoolResult> mOnHackingComplete;
    /// <summary>
    /// Removing the action before adding it means a handler registered twice is still called only
    /// once.
    /// </summary>
    public static void AddOnHackingComplete(Action<FUnit, ePromptBoolResult> action)
    {
        mOnHackingComplete -= action;
        mOnHackingComplete += action;
    }
    public static void RemoveOnHackingComplete(Action<FUnit, ePromptBoolResult> action)
    {
        mOnHackingComplete -= action;
    }

    public override bool CanStart(out string errorMessage)
    {
        // In new-game-plus the hacking-skills tag is not required.
        if (FApp.PlayerMeta.IsNewGamePlus)
        {
            errorMessage = null;
            return true;
        }

        if (Initiator != null && Initiator.ProtoUnit.IsTag(FSimTagManager.HackingSkillsTagID))
        {
            errorMessage = null;
            return true;
        }
        else
        {
            errorMessage = FLoc.GetString("LogicChunk.Prompt.Generic.NeedsHackingSkills", false);
            return false;
        }
    }
    public override void Start(Action<ePromptBoolResult> resultHandler)
    {
        // World is stored before the guard returns; if a guard returns, the IDs stay -1 and no
        // handler is kept.
        World = FApp.World;

        if (ProtoPrompt == null) { return; }
        if (FApp.PageWorld == null) { return; }
        if (Initiator == null) { return; }

        // IDs are kept instead of the unit so OnHackResult can look the initiator up again and
        // skip it if it no longer exists.
        mPlayerID = Initiator.PlayerID;
        mInitiatorID = Initiator.ID;
        mResultHandler = resultHandler;

        float timeLimit = ProtoPrompt.TimeLimit;
        int segments = ProtoPrompt.Segments;
        int symbolsPerSegment = ProtoPrompt.SymbolsPerSegment;

        FApp.PageWorld.TurnOnHackPanel(Initiator, Unit, timeLimit, segments, symbolsPerSegment, OnHackResult);
    }
    public override void OnPowerFailure()
    {
        World?.PageVisWorld?.FailHack(mInitiatorID);
    }

    protected void OnHackResult(ePromptBoolResult result)
    {
        // Closing the panel for the cached player ID is queued through ExecuteNextFrame, and the
        // steps below do not wait for it.
        FGameUtil.ExecuteNextFrame(() =>
        {
            if (FApp.PageWorld != null)
            {
                FApp.PageWorld.TurnOffHackPanel(mPlayerID);
            }
        });

        if (result == ePromptBoolResult.Failure)
        {
            if (ProtoPrompt.FailDamage > 0.0f && FApp.World != null)
            {
                FUnit failer = FApp.World.GetUnit(mInitiatorID);
                if (failer != null && failer.IsAliveAndWell)
                {
                    // The damage has no source unit and uses the default damage type; it is
                    // applied only if FailDamage is above zero and the unit is alive and well.
                    failer.TakeDamage(null, FDamageTypeManager.DefaultDamageTypeID, ProtoPrompt.FailDamage);
                }
            }
        }
        // The per-prompt handler runs first, then the static event, which gets the target Unit
        // rather than the initiator.
        mResultHandler?.Invoke(result);
        mOnHackingComplete?.Invoke(Unit, result);
    }
}
