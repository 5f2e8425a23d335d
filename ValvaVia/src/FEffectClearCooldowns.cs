/*
 * Effect that finishes all cooldowns of the context target; it fails without a context or target.
 */
using UnityEngine;

public class FEffectClearCooldowns : FEffect<FContext>
{
    public override bool Apply(FContext context)
    {
        if (context == null || context.Target == null)
            return false;

        context.Target.FinishAllCooldowns();

        return true;
    }
}
