using UnityEngine;

public class FEffectCloseDialog : FEffect<FContext>
{
    public override bool Apply(FContext context)
    {
        // Only checks that a world page exists; it closes nothing itself.
        if (context == null || FApp.PageWorld == null)
            return false;

        return true;
    }
}
