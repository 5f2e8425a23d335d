/*
 * Runs a player interaction. It finds the interactable logic on the target's AI, asks it to accept
 * the source as the interacting player, and plays the target's interact sound on success. The
 * result is that interaction's success; a missing target, AI or interactable gives false.
 */
using UnityEngine;

public class FEffectInteract : FEffect<FContext>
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
            bool success = interactable.TryPlayerInteract(context.Source);
            if (success)
            {
                // Prototypes without a valid sound set fall back to the shared DefaultInteract
                // set.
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
