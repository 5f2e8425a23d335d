/*
 * Can always start; the cipher minigame gets the proto's length, blanks and guesses and reports
 * straight to resultHandler.
 */
using System;

public class FPromptBoolCipher : FPromptBool
{
    public override bool CanStart(out string errorMessage)
    {
        errorMessage = null;
        return true;
    }

    public override void Start(Action<ePromptBoolResult> resultHandler)
    {
        if(ProtoPrompt == null)
        {
            return;
        }

        FApp.PageWorld.ShowCipherMinigame(ProtoPrompt.Length, ProtoPrompt.Blanks, ProtoPrompt.Guesses, resultHandler);
    }
}
