/*
 * Picks up the context source as loot into the context target. It refuses to interrupt an
 * uninterruptible control action. When pickup is allowed, it plays the target's pickup sound,
 * transfers the loot and clears the pickup tag. When pickup is refused, it plays a UI failure
 * sound.
 */
using System.Xml;
using UnityEngine;

public class FEffectPickupItem : FEffect<FContext>
{
    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml( root )) { return false; }

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData( effect );
    }

    public override bool Apply(FContext context)
    {
        if ((context == null) || (context.World == null)) { return false; }
        if (context.Target == null) { return false; }
        if (context.Source == null) { return false; }

        FUnitAction action = context.Target.GetFirstControlAction();

        // Only the first control action is checked; with none queued, pickup may proceed.
        if (action != null)
        {
            if (!action.IsInterruptible)
            {
                return false;
            }
        }

        // On either branch the effect returns true, so a refused pickup still counts as applied.
        if( FLootHelper.CanPickup( context.Source, context.Target, true ))
        {
            // The sound set comes from the target's prototype, not from the item.
            string soundSet = context.Target.ProtoUnit.PickupSound;
            if ((!string.IsNullOrEmpty( soundSet )) && (FApp.SoundManager != null))
            {
                context.Target.PlaySoundSet( soundSet );
            }

            FLootHelper.ReceiveLoot( context.World, context.Source, context.Target );

            // Removed only after a successful pickup.
            context.Target.RemoveTag( FSimTagManager.PickupTagID );
        }
        else
        {
            if (FApp.SoundManager != null)
            {
                FApp.SoundManager.PlaySoundSet( "UIFail" );
            }
        }

        return true;
    }
}
