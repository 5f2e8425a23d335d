using System.Collections.Generic;
using System.Linq;
using UnityEngine;



/// <summary>
/// Instance of a buff.
/// </summary>
public class FBuffInstance
{
    /// <summary>
    /// Unique ID.
    /// </summary>
    public int ID
    {
        get { return mID; }
        protected set { mID = value; }
    }

    /// <summary>
    /// Buff.
    /// </summary>
    public FBuff Buff { get; set; }

    /// <summary>
    /// Owner of the buff.
    /// </summary>
    public FSimID Owner { get; protected set; }

    /// <summary>
    /// The targets that have been affected by this buff.
    /// </summary>
    public List<FSimID> AffectedTargets { get; protected set; } = new List<FSimID>();

    /// <summary>
    /// Context for this buffstance.
    /// Note that this is referenced by all the targets so be sure to keep this in sync with
    /// any related data.
    /// </summary>
    public FContext Context { get; set; }

    protected int mID = -1;

    /// <summary>
    /// Used for evaluation 
    /// </summary>
    protected System.Func<FSimID, bool> HasNotAffectedDelegate;

    protected FBuffInstance(FBuff buff, FSimID owner, int newID)
    {
        mID = newID;
        Buff = buff;
        Owner = owner;
        // The context starts with no source; it gets one only when the owner is a unit the world
        // can still find.
        Context = FApp.World.CreateContext();

        FUnit unit = null;
        if (Owner.IDType == FSimID.IDTypes.Unit)
        {
            unit = FApp.World.GetUnit(Owner);
        }

        if (unit != null)
        {
            Context.Source = unit;
        }

        Context.BuffInstanceID = ID;
        // Cached once so each Apply hands the effect list the same filter delegate: targets
        // already in AffectedTargets are skipped.
        HasNotAffectedDelegate = (x => !HasAffected(x));
    }

    public static FBuffInstance Create(FBuff buff, FSimID owner)
    {
        if (FApp.World == null)
        {
            return null;
        }
        if (buff == null)
        {
            return null;
        }
        // The instance is registered with the world before the caller sees it, so Unapply is what
        // removes it again.
        FBuffInstance buffInstance = new FBuffInstance(buff, owner, FApp.World.GetNextBuffInstanceID());
        FApp.World.AddBuffInstance(buffInstance);

        return buffInstance;
    }

    /// <summary>
    /// Whether SimID has been affected or not.
    /// </summary>
    /// <returns></returns>
    public bool HasAffected(FSimID simID)
    {
        // SimPosition is zeroed on this copy so that matching against AffectedTargets ignores
        // position.
        simID.SimPosition = Vector3.zero; // clear this, used as a flag only for factor comparison

        return AffectedTargets.Contains(simID);
    }

    /// <summary>
    /// Applies the buff.
    /// </summary>
    public void Apply()
    {
        List<FSimID> targets = FListPool<FSimID>.Get();

        // Player-meta owners apply to the world's main units; every other owner lets the effect
        // list choose its own targets.
        if (Owner.IDType == FSimID.IDTypes.PlayerMeta)
        {
            if (FApp.World == null)
            {
                // Returning here skips the release below, so the pooled list is not given back.
                return;
            }
            Buff.EffectList.ApplyUnits(Context, FApp.World.MainUnits, targets, HasNotAffectedDelegate);
        }
        else
        {
            Buff.EffectList.Apply(Context, null, targets, HasNotAffectedDelegate);
        }

        for (int i = 0; i < targets.Count; i++)
        {
            FSimID target = targets[i];
            target.SimPosition = Vector3.zero; // clear this, used as a flag only for factor comparison
            // Guards against duplicates, so each target is recorded once however many times Apply
            // runs.
            if (!AffectedTargets.Contains(target))
            {
                AffectedTargets.Add(target);
            }
        }

        FListPool<FSimID>.Release(targets);
    }

    /// <summary>
    /// Unapplies the buff.
    /// </summary>
    public void Unapply()
    {
        Buff.EffectList.Unapply(Context, AffectedTargets);

        if (FApp.World != null)
        {
            FApp.World.RemoveBuffInstance(this);
        }
    }

    public bool Update(float elapsed)
    {
        if(Owner.IDType == FSimID.IDTypes.PlayerMeta)
        {
            // Player-meta buffs do not reapply each tick; other buffs reapply every update and
            // only newly reached targets are affected.
            return true;
        }
        Apply();
        return true;
    }
}
