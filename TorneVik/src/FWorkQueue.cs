/*
 * Runs queued actions on background threads and hands each item's done action to a dispatcher.
 * DoWork enqueues under the queue's lock; workers dequeue, run the work, then pass on the done
 * action. Update asks the dispatcher to execute pending actions, and Shutdown stops and joins
 * every worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

/// <summary>
/// Thread queue for performing work off of the main thread.
/// </summary>
public class FWorkQueue
{
    protected List<Thread> mThreads = new List<Thread>();
    protected bool mWorkersShouldRun = true;
    protected Queue<FWorkItem> mQueue = new Queue<FWorkItem>();
    protected FDispatcher mDispatcher = new FDispatcher();

    /// <summary>
    /// Threads start at once, so workers may already be waiting before the constructor returns; a
    /// count of zero leaves queued work unrun.
    /// </summary>
    public FWorkQueue(int threadCount)
    {
        for (int i = 0; i < threadCount; i++)
        {
            var thread = new Thread(ThreadWorker);
            thread.Start();
            mThreads.Add(thread);
        }
    }

    ~FWorkQueue()
    {
    }

    public void DoWork(Action workAction, Action workDoneAction = null)
    {
        var workItem = new FWorkItem();
        workItem.WorkAction = workAction;
        workItem.WorkDoneAction = workDoneAction;

        lock (mQueue)
        {
            mQueue.Enqueue(workItem);
            // Pulse wakes one waiting worker for the one new item.
            Monitor.Pulse(mQueue);
        }
    }

    public void Update()
    {
        mDispatcher.ExecutePendingActions(true);
    }

    protected void ThreadWorker()
    {
        while (mWorkersShouldRun)
        {
            FWorkItem workItem = null;
            // If another thread holds the lock, workItem stays null and the outer loop tries
            // again.
            if (Monitor.TryEnter(mQueue))
            {
                try
                {
                    while ((mQueue.Count <= 0) && mWorkersShouldRun)
                    {
                        Monitor.Wait(mQueue);
                    }

                    // A worker released by Shutdown can leave the wait with an empty queue.
                    if (mQueue.Count > 0)
                    {
                        workItem = mQueue.Dequeue();
                    }
                }
                finally
                {
                    Monitor.Exit(mQueue);
                }
            }

            if (workItem != null)
            {
                if (workItem.WorkAction != null)
                {
                    workItem.WorkAction();
                }

                if (workItem.WorkDoneAction != null)
                {
                    //make sure these actions are called on the main thread
                    mDispatcher.Invoke(workItem.WorkDoneAction);
                }
            }
        }
    }

    public void Shutdown()
    {
        // The flag is cleared before PulseAll so each woken worker sees it and exits; Join then
        // waits for items already running.
        mWorkersShouldRun = false;
        lock (mQueue)
        {
            Monitor.PulseAll(mQueue);
        }

        foreach (var thread in mThreads)
        {
            thread.Join();
        }
    }

    protected class FWorkItem
    {
        public Action WorkAction;
        public Action WorkDoneAction;
    };
}

/// <summary>
/// Adapts a Comparison delegate to IComparer by forwarding each Compare call.
/// </summary>
internal class FFuncComparer<T> : IComparer<T>
{
    protected Comparison<T> mComparisonFunc;
    public FFuncComparer(Comparison<T> comparisonFunc)
    {
        mComparisonFunc = comparisonFunc;
    }

    public int Compare(T x, T y)
    {
        return mComparisonFunc(x, y);
    }
}
