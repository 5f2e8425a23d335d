/*
 * Runs a bolt-cutting panel as a pass/fail prompt. CanStart requires New Game Plus or an initiator
 * with the bolt-cutter tag. Start opens the panel with the proto's timing settings and remembers
 * who started it. OnCutResult closes that panel, applies fail damage, stops a surviving initiator
 * and forwards the result.
 */
using System;

public class FPromptBoltCutter : FPromptBool
{
    protected int mPlayerID = -1;
    protected int mInitiatorID = -1;
    protected Action<ePromptBoolResult> mResultHandler;

    public override bool CanStart(out string errorMessage)
    {
        if(FApp.PlayerMeta.IsNewGamePlus || (Initiator != null && Initiator.ProtoUnit.IsTag(FSimTagManager.BoltCutterTagID)))
        {
            errorMessage = null;
            return true;
        }
        else
        {
            errorMessage = FLoc.GetString("LogicChunk.Prompt.Generic.NeedsBoltCutter");
            return false;
        }
    }

    /// <summary>
    /// Returns without calling resultHandler when the proto, the world page or the initiator is
    /// missing.
    /// </summary>
    public override void Start(Action<ePromptBoolResult> resultHandler)
    {
        if(ProtoPrompt == null)
        {
            return;
        }

        if(FApp.PageWorld == null)
        {
            return;
        }

        if(Initiator == null)
        {
            return;
        }

        // IDs are stored instead of the unit so OnCutResult can look the initiator up again;
        // mPlayerID selects which panel to close.
        mPlayerID = Initiator.PlayerID;
        mInitiatorID = Initiator.ID;
        mResultHandler = resultHandler;

        FApp.PageWorld.TurnOnBoltCutterPanel(Initiator, Unit, ProtoPrompt.TimeLimit, ProtoPrompt.TimeLimitDecay, ProtoPrompt.NumberPhases, ProtoPrompt.WindowSize, ProtoPrompt.WindowDecay, OnCutResult);
    }

    protected void OnCutResult(ePromptBoolResult result)
    {
        if(FApp.PageWorld != null)
        {
            FApp.PageWorld.TurnOffBoltCutterPanel(mPlayerID);
        }

        // FApp.World may already be gone here, so it is checked before use.
        FUnit initiator = FApp.World != null ? FApp.World.GetUnit(mInitiatorID) : null;
        bool killed = false;
        if(result == ePromptBoolResult.Failure && ProtoPrompt.FailDamage > 0 && FApp.World != null && initiator != null && initiator.IsAliveAndWell)
        {            
            killed = initiator.TakeDamage(null, FDamageTypeManager.DefaultDamageTypeID, ProtoPrompt.FailDamage);
        }

        // A unit killed by the fail damage is not stopped; the initiator lookup may be null, hence
        // the null-conditional call.
        if(!killed)
        {
            initiator?.DoStop(true);
        }

        if (mResultHandler != null)
        {
            mResultHandler(result);
        }
    }
}
