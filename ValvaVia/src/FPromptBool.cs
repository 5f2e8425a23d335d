/*
 * Base for prompts that check a precondition and report pass or fail through a callback.
 */
using System;

public abstract class FPromptBool : FPrompt
{
    public abstract bool CanStart(out string errorMessage);
    public abstract void Start(Action<ePromptBoolResult> resultHandler);
}
