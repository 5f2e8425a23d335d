/*
 * Polls watched files for changed write times on a background thread and delivers change callbacks
 * on the main thread. Add registers a file and its callback. The worker checks every entry about
 * once a second and queues the ones that changed. DispatchCoroutine, started by Init, empties that
 * queue about every quarter second and fires each entry's OnChanged. Both loops touch mEntries and
 * mEventsToFire only while holding mLock. Init must run before any change is reported. Shutdown
 * only clears the flag the worker loop tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

public class FFileWatcherEntry
{
    public string Filename;
    /// <summary>
    /// Starts at DateTime.MaxValue so that the first real check sees a different value and records
    /// the file's actual time.
    /// </summary>
    public DateTime LastWriteTime = DateTime.MaxValue;
    public event Action OnChanged;

    /// <summary>
    /// Returns true only when the file's UTC write time differs from the last recorded one, and
    /// then stores the new time. Unless initial is set, a file still locked for writing is skipped
    /// and checked again on the next pass.
    /// </summary>
    public bool CheckLastWriteTime(bool initial = false)
    {
        if (!initial && FCoreUtil.IsFileLockedForWrite(Filename))
        {
            return false;
        }
        DateTime newWriteTime = File.GetLastWriteTimeUtc(Filename);
        if (newWriteTime == LastWriteTime)
        {
            return false;
        }
        LastWriteTime = newWriteTime;
        return true;
    }

    public void FireChangedEvent()
    {
        if (OnChanged != null)
        {
            OnChanged();
        }
    }
}

public class FFileWatcher
{
    protected static Dictionary<string, FFileWatcherEntry> mEntries = new Dictionary<string, FFileWatcherEntry>();
    protected static HashSet<FFileWatcherEntry> mEventsToFire = new HashSet<FFileWatcherEntry>();

    protected static object mLock = new object();
    protected static Thread mWorkerThread;
    protected static bool mWorkerShouldRun = true;

    public static void Init()
    {
        mWorkerThread = new Thread(ThreadWorker);
        mWorkerThread.Start();

        FGameUtil.StartCoroutine(DispatchCoroutine());
    }

    public static void Shutdown()
    {
        mWorkerShouldRun = false;
    }

    public static void Add(string filename, Action onChanged)
    {
        lock (mLock)
        {
            FFileWatcherEntry entry = mEntries.Get(filename);
            if (entry != null)
            {
                entry.OnChanged -= onChanged;  // Unsubscribe if already registered (one subscription per file)
                entry.OnChanged += onChanged;  // Resubscribe
            }
            else
            {
                entry = new FFileWatcherEntry();
                entry.Filename = filename;
                entry.OnChanged += onChanged;

                // If we're just subscribing, store current last write time so we don't get notified for old files
                entry.CheckLastWriteTime(true);
                mEntries[filename] = entry;
            }
        }
    }

    public static IEnumerator DispatchCoroutine()
    {
        while (true)
        {
            // TryEnter keeps the main thread from blocking while the worker holds the lock. A
            // failed attempt retries on the next frame instead of waiting the quarter second.
            if (Monitor.TryEnter(mLock))
            {
                try
                {
                    foreach (FFileWatcherEntry entry in mEventsToFire)
                    {
                        // Callbacks run while mLock is held. A callback that calls Add enters the
                        // same monitor again, which Monitor allows on the same thread.
                        entry.FireChangedEvent();
                    }
                    // Because the queue is a set, a file that changed several times before
                    // dispatch fires its callbacks once.
                    mEventsToFire.Clear();
                }
                finally
                {
                    Monitor.Exit(mLock);
                }
                yield return new WaitForSeconds(0.25f);
            }
            else
            {
                yield return null;  // Couldn't lock, wait until next frame
            }
        }
    }

    public static void ThreadWorker()
    {
        while (mWorkerShouldRun)
        {
            lock (mLock)
            {
                foreach (FFileWatcherEntry entry in mEntries.Values)
                {
                    if (entry.CheckLastWriteTime())
                    {
                        mEventsToFire.Add(entry);
                    }
                }
            }
            // The sleep happens outside the lock, so Add and the dispatcher can take it between
            // scans. After Shutdown, the loop ends within about a second.
            Thread.Sleep(1000);
        }
    }
}
