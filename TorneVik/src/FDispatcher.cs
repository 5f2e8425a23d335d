using System;
using System.Collections.Generic;

/// <summary>
/// Queues actions from any thread; they run on the thread that calls ExecutePendingActions.
/// </summary>
public class FDispatcher
{
    protected Queue<Action> mPending = new Queue<Action>();

    public void Invoke(Action action)
    {
        lock (mPending)
        {
            mPending.Enqueue(action);
        }
    }

    /// <summary>
    /// With executeAll false only the oldest pending action runs. Actions queued while running
    /// wait for the next call.
    /// </summary>
    public void ExecutePendingActions(bool executeAll)
    {
        Action[] actions;
        lock (mPending)
        {
            if (mPending.Count == 0)
                return;
            actions = executeAll ? mPending.ToArray() : new Action[] { mPending.Peek() };
            if (executeAll)
                mPending.Clear();
            else
                mPending.Dequeue();
        }

        foreach (Action action in actions)
        {
            action();
        }
    }
}
