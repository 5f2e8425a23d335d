/*
 * Shows a localized yes/no dialog built from the proto's text keys and maps the answer to a prompt
 * result. Yes gives Success and No gives Failure. Does nothing when there is no proto.
 */
using System;
public class FPromptBoolDialog : FPromptBool
{
    public override bool CanStart(out string errorMessage)
    {
        errorMessage = null;
        return true;
    }

    public override void Start(Action<ePromptBoolResult> resultHandler)
    {
        if (ProtoPrompt == null)
        {
            return;
        }

        FApp.HUD.OpenYesNoDialog(
            FLoc.GetString(ProtoPrompt.Title),
            FLoc.GetString(ProtoPrompt.Body),
            FLoc.GetString(ProtoPrompt.Yes),
            () =>
            {
                resultHandler(ePromptBoolResult.Success);
            },
            FLoc.GetString(ProtoPrompt.No),
            () =>
            {
                resultHandler(ePromptBoolResult.Failure);
            }, 
            ()=>
            {
                resultHandler(ePromptBoolResult.Success);
            }, ()=>
            {
                resultHandler(ePromptBoolResult.Failure);
            });
    }
}
