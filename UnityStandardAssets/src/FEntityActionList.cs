/*
 * Holds the actions running on one entity and drives them each update, while keeping removals from
 * disturbing a list that is being walked. UpdateActions, StopAllActions,
 * StopTweenActionsOfProperty and FinishAllActions each open a deferral scope. Any RemoveAction
 * made during their loop is queued and applied only when the outermost scope closes. AddAction
 * binds an action to the owner, stops any tween on the same property and starts the action. The
 * owner, the actions, the queued removals and the scope depth are saved and loaded in one fixed
 * order.
 */
using System;
using System.Collections.Generic;

[SaveVersion(0)]
public class FEntityActionList : ISaveRef
{
    /// <summary>
    /// Entity handed to each added action through SetTarget. The parameterless constructor leaves
    /// it unset until LoadInternal restores it.
    /// </summary>
    private IEntity mOwner;

    protected List<FEntityAction> mActions = new List<FEntityAction>();
    public List<FEntityAction> Actions { get { return mActions; } }

    /// <summary>
    /// Removals asked for while a loop is running. The list is taken from FListPool when the first
    /// scope opens and is released when the last scope closes.
    /// </summary>
    protected List<FEntityAction> mDeferredRemoveActions;
    /// <summary>
    /// Depth of nested deferral scopes. For example, StopAllActions called from inside an action's
    /// update raises it to 2, so its removals wait until UpdateActions closes its own scope.
    /// </summary>
    protected int mDeferringActionsRefCount;

    public int Count { get { return mActions.Count; } }

    public FEntityActionList() { }
    public FEntityActionList(IEntity owner) { mOwner = owner; }

    protected virtual void StartDeferringActionRemoval()
    {
        ++mDeferringActionsRefCount;
        if (mDeferredRemoveActions == null) {
            mDeferredRemoveActions = FListPool<FEntityAction>.Get();
        }
    }

    /// <summary>
    /// Only the call that brings the depth back to zero drains the queue. The field is cleared
    /// before draining, so each RemoveAction below removes at once instead of queuing again.
    /// </summary>
    protected virtual void StopDeferringActionRemoval()
    {
        --mDeferringActionsRefCount;
        if (mDeferringActionsRefCount > 0) {
            return;
        }
        if (mDeferredRemoveActions == null) {
            return;
        }
        var actions = mDeferredRemoveActions;
        mDeferredRemoveActions = null;
        for (int i = 0; i < actions.Count; ++i) {
            this.RemoveAction(actions[i]);
        }
        FListPool<FEntityAction>.Release(actions);
    }

    public virtual void UpdateActions(float deltaTime)
    {
        this.StartDeferringActionRemoval();

        // Count is read again on each pass, so an action added during this loop is updated in the
        // same pass. Removals cannot shift indices here, because they are queued.
        for (int i = 0; i < mActions.Count; i++) {
            mActions[i].Update(deltaTime);
        }

        this.StopDeferringActionRemoval();
    }

    public virtual bool HasAction(FEntityAction action)
    {
        if (mActions.Contains(action))
            return true;
        return false;
    }

    /// <summary>
    /// An action already in the list is rejected. Existing tweens of the same property name are
    /// stopped first, and SetTarget runs before Start so the action has its target when it starts.
    /// </summary>
    public virtual bool AddAction(FEntityAction action)
    {
        if (mActions.Contains(action))
            return false;

        var propTween = action as FEntityActionTweenPropertyBase;
        
        if (propTween != null)
            this.StopTweenActionsOfProperty(propTween.PropertyName);
        
        action.SetTarget(mOwner);
        mActions.Add(action);
        action.Start();

        return true;
        
    }

    /// <summary>
    /// While a scope is open, the action is only queued, and the method returns false even though
    /// the action will be removed when the scope closes. Otherwise the action is removed at once,
    /// and the method returns true whether or not it was in the list.
    /// </summary>
    public virtual bool RemoveAction(FEntityAction action)
    {
        if (mDeferredRemoveActions != null) {
            mDeferredRemoveActions.Add(action);
            return false;
        }
        mActions.Remove(action);
        return true;
    }

    /// <summary>
    /// When fromDamage is true, actions whose IgnoreStopOnDamage is set keep running; otherwise
    /// every action is stopped.
    /// </summary>
    public virtual void StopAllActions(bool fromDamage = false)
    {
        this.StartDeferringActionRemoval();
        for (int i = 0; i < mActions.Count; i++) {
            if (!fromDamage || !mActions[i].IgnoreStopOnDamage) {
                mActions[i].Stop();
            }
        }
        this.StopDeferringActionRemoval();
    }

    public virtual void StopTweenActionsOfProperty(string propertyName)
    {
        this.StartDeferringActionRemoval();

        for (int i = 0; i < mActions.Count; i++) {
            var action = mActions[i] as FEntityActionTweenPropertyBase;
            if (action != null && action.PropertyName == propertyName) {
                action.Stop();
            }
        }

        this.StopDeferringActionRemoval();
    }

    public virtual void FinishAllActions()
    {
        this.StartDeferringActionRemoval();

        for (int i = 0; i < mActions.Count; ++i)
            mActions[i].Finish();

        this.StopDeferringActionRemoval();
    }


    /// <summary>
    /// The owner is written through FEntityRefContainer. LoadInternal must read the four values in
    /// exactly this order.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(new FEntityRefContainer(mOwner));
        writer.WriteRefListUnchecked(mActions);
        writer.WriteRefListUnchecked(mDeferredRemoveActions);
        writer.Write(mDeferringActionsRefCount);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        var container = FSaveNonRef.Read<FEntityRefContainer>(reader);
        mOwner = container.Entity;
        mActions = reader.ReadRefListUnchecked<FEntityAction>();
        mDeferredRemoveActions = reader.ReadRefListUnchecked<FEntityAction>();
        mDeferringActionsRefCount = reader.ReadInt();
    }
}
