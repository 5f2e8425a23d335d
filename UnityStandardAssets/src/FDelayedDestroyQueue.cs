/*
 * Lets any thread request that GameObjects be destroyed or objects be disposed, and carries the
 * work out in Update on the main thread. Init creates one persistent host object, in play mode
 * only. Its Awake records the main thread id used by IsMainThread. Both queues are guarded by
 * locks.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Threading;

public class FDelayedDestroyQueue : MonoBehaviour
{
    protected static bool mInitialized = false;
    
    protected static List<GameObject> mQueue = new List<GameObject>();
    protected static List<IDelayedDispose> mDisposeQueue = new List<IDelayedDispose>();

    protected static int mMainThreadID;
    
	public static void Init()
    {
        if (Application.isPlaying == false)
        {
            return;
        }

		GameObject go = new GameObject("zDelayedDestroyQueue");
        DontDestroyOnLoad (go);
        go.AddComponent<FDelayedDestroyQueue>();
    }

    public void Awake()
    {
        mMainThreadID = Thread.CurrentThread.ManagedThreadId;
        mInitialized = true;
    }

    public void Update()
    {
        lock(mQueue)
        {
            foreach(GameObject obj in mQueue)
            {
                Destroy(obj);
            }
            mQueue.Clear();
        }
        lock(mDisposeQueue)
        {
            // Copying and clearing before calling out means a DelayedDispose that queues more work
            // lands in next frame's list. The same thread may re-enter the lock, so this doesn't
            // deadlock.
            IDelayedDispose[] disposeList = mDisposeQueue.ToArray();
            mDisposeQueue.Clear();
            foreach(IDelayedDispose obj in disposeList)
            {
                obj.DelayedDispose();
            }
        }
    }
    
    public static bool IsMainThread()
    {
        // Throws until Awake has run.
        if(!mInitialized)
        {
            throw new System.InvalidOperationException("FDelayedDestroyQueue not yet initialized");
        }

        if(Thread.CurrentThread.ManagedThreadId == mMainThreadID)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Every request is queued, even from the main thread, so the object survives until the next
    /// Update.
    /// </summary>
    public static void RequestDestroy(GameObject obj, bool alwaysDelay = false)
    {
        lock(mQueue)
        {
            mQueue.Add(obj);
        }
    }
    
    public static void RequestDelayedDispose(IDelayedDispose obj, bool alwaysDelay = false)
    {
        lock(mDisposeQueue)
        {
            mDisposeQueue.Add(obj);
        }
    }
}
