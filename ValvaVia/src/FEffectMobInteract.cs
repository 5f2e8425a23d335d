/*
 * Follows the same flow as FEffectInteract, but asks the target's interactable logic to accept the
 * source through TryMobInteract. The sound plays only when the interaction succeeds, and that
 * success is returned.
 */
using UnityEngine;

public class FEffectMobInteract : FEffect<FContext>
{
    public override bool Apply(FContext context)
    {
        if (context == null)
        {
            return false;
        }

        FUnit target = context.Target;
        if (target == null)
        {
            return false;
        }

        FUnitAI targetAI = target.AI;
        if (targetAI == null)
        {
            return false;
        }

        FLogicChunkInteractable interactable = targetAI.GetOneLogicChunk<FLogicChunkInteractable>();

        if (interactable != null)
        {
            bool success = interactable.TryMobInteract(context.Source);
            if (success)
            {
                // Without a valid prototype sound set, the DefaultInteract set plays instead.
                if (FCoreUtil.Valid(context.Target.ProtoUnit.InteractSound))
                {
                    context.Target.PlaySoundSet(context.Target.ProtoUnit.InteractSound);    
                }
                else
                {
                    context.Target.PlaySoundSet("DefaultInteract");    
                }
            }
            return success;
        }

        return false;
    }
}
