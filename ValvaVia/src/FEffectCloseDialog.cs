using UnityEngine;

public class FEffectCloseDialog : FEffect<FContext>
{
    public override bool Apply(FContext context)
    {
        if (context == null || FApp.PageWorld == null)
            return false;

        // Closes what FEffectShowDialog opens: the subtitle, the conversation panel and the text
        // bubble of the speaker, taken from the context as ShowDialog does without a named unit.
        FApp.PageWorld.TurnOffSubtitlePanel();
        FApp.PageWorld.TurnOffConversationPanel();

        FUnit sourceUnit = context.Source != null ? context.Source : context.Target;
        if (sourceUnit != null)
        {
            FApp.PageWorld.TurnOffInteractablePanel(sourceUnit, null);
        }

        return true;
    }
}
