/*
 * Preloads Unity assets and asset bundles ahead of use and caches the loaded objects by path.
 * Callers queue work with QueuePreloadAsset or QueuePreloadAssetBundle. UpdateQueue then advances
 * every queued FQueuedAssetReqest, publishes finished objects into a static path-keyed cache of
 * MultiRef entries, drops finished, duplicate and failed requests, and starts at most one
 * NotRequested request per call. Each request is a small state machine that asks
 * FAssetBundleManager for work and keeps the returned handles in an FAssetLoadResultUnion.
 * GetPreloadedAsset serves from the cache or blocks the calling thread polling a queued request,
 * while GetPreloadedAssetAsync hands back in-flight handles without waiting.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// Holds whichever Unity async handles a load used, the loaded object once known, and the request
/// that claimed this union.
/// </summary>
public class FAssetLoadResultUnion
{
    public AssetBundleCreateRequest mAssetBundleCreateRequest;
    public ResourceRequest mResourceRequest;
    public AssetBundleRequest mAssetBundleRequest;

    public UnityEngine.Object mLoadResult;
    /// <summary>
    /// Set by MakeRequest to the first request that adopts this union; a later request for the same
    /// path sees a different owner and marks itself DupeRequest.
    /// </summary>
    public System.Object mOwner;

    /// <summary>
    /// Appends done and progress only for handles that are non-null, so a union with no handles
    /// yields just the prefix.
    /// </summary>
    public string GetStatusString()
    {
        string s = "status: ";
        if (mAssetBundleCreateRequest != null)
        {
            s += string.Format("abc: done:{0}, progress:{1} , ",
                mAssetBundleCreateRequest.isDone, mAssetBundleCreateRequest.progress);
        }

        if (mResourceRequest != null)
        {
            s += string.Format("rr: done:{0}, progress:{1} , ",
                mResourceRequest.isDone, mResourceRequest.progress);
        }

        if (mAssetBundleRequest != null)
        {
            s += string.Format("abr: done:{0}, progress:{1} , ",
                mAssetBundleRequest.isDone, mAssetBundleRequest.progress);
        }

        return s;
    }

}

/// <summary>
/// One queued load, either of an asset by path or, when BundleOnly is set, of a bundle entry;
/// UpdateQueue and GetPreloadedAsset drive it by calling Update.
/// </summary>
public class FQueuedAssetReqest
{
    public enum eState : int
    {
        /// <summary>
        /// Initial state; UpdateQueue calls MakeRequest on the first such entry it reaches.
        /// </summary>
        NotRequested,
        /// <summary>
        /// Waiting on mAssetBundleCreateRequest in the current union.
        /// </summary>
        BundleRequestWaiting,
        /// <summary>
        /// Waiting on mResourceRequest or mAssetBundleRequest.
        /// </summary>
        RequestedWaiting,
        Finished,
        Failed,
        /// <summary>
        /// Another request owns the shared union; UpdateQueue removes this one and
        /// GetPreloadedAsset follows mOwner instead.
        /// </summary>
        DupeRequest
    }

    public FAssetLoadResultUnion LoadResultUnion = new FAssetLoadResultUnion();
    /// <summary>
    /// Spent by failed MakeRequest attempts and by Retry; when the check at either place sees it
    /// run out, State becomes Failed.
    /// </summary>
    public int Retries = 5;
    public bool Async;
    public bool AsyncBundle;
    public string mPath;
    public eState State;
    public bool BundleOnly = false;
    public FAssetBundleEntry BundleEntry;

    public void StartTimer()
    {
    }

    public double GetElapsed()
    {
        return 0;
    }

    public void LogTime(int category)
    {
    }

    /// <summary>
    /// Both async flags take the same value, and the request starts as NotRequested so UpdateQueue
    /// will issue it.
    /// </summary>
    public FQueuedAssetReqest(string path, bool aysnc)
    {
        State = eState.NotRequested;
        mPath = path;
        Async = aysnc;
        AsyncBundle = aysnc;
    }

    /// <summary>
    /// If the entry already has mBundleRequest nothing is started and State stays NotRequested;
    /// QueuePreloadAssetBundle returns before calling here in that case.
    /// </summary>
    public void StartBundleRequest(FAssetBundleEntry entry)
    {
        BundleOnly = true;
        BundleEntry = entry;
        if (entry.mBundleRequest == null)
        {
            var bundleRequest = entry.PreLoadBundleFromLocalFileAsync();
            var refs = new FAssetLoadResultUnion();
            refs.mAssetBundleCreateRequest = bundleRequest;
            // A fresh union means this request alone holds the create handle.
            LoadResultUnion = refs;
            State = eState.BundleRequestWaiting;
        }
    }

    /// <summary>
    /// Async mode adopts whatever union the bundle manager returns, possibly one shared with
    /// another request. Sync mode stores the result only when Get returns non-null, and otherwise
    /// spends one retry.
    /// </summary>
    public void MakeRequest()
    {
        if (Async)
        {
            //release prev obj if needed
            LoadResultUnion = null;
            // The manager may return a union that another request for the same path already holds,
            // or null.
            LoadResultUnion = FAssetBundleManager.GetAsync<UnityEngine.Object>(mPath);
            if (LoadResultUnion != null)
            {
                // the asset bundle manager can give back invalid/old requests
                // that dont' match our expectation that if it fails, we
                // try again after doing a ForceReload.
                // Add a new secondary check of mLoadResult with NULL so we know
                // we have the correct asset.
                // Use the owner object to verify the same request is being
                // re-processed and not some stale queue entry.
                if (LoadResultUnion.mOwner == null)
                {
                    LoadResultUnion.mOwner = this;
                }
                if (LoadResultUnion.mOwner != this)
                {
                    //this is a dupe request for path,
                    //some other queue entry owns the load results
                    State = eState.DupeRequest;
                    return;
                }

                // These checks run in order and later ones override earlier ones: a union holding
                // both mAssetBundleCreateRequest and mResourceRequest ends as RequestedWaiting.
                if (LoadResultUnion.mLoadResult != null)
                {
                    State = eState.Finished;
                }

                if (LoadResultUnion.mAssetBundleCreateRequest != null)
                {
                    State = eState.BundleRequestWaiting;
                }

                if (LoadResultUnion.mAssetBundleRequest != null || LoadResultUnion.mResourceRequest != null)
                {
                    State = eState.RequestedWaiting;
                    return;
                }

                // Reached when no handle or result was found; if nothing moved the state, one
                // retry is spent and the request stays NotRequested so UpdateQueue calls
                // MakeRequest again.
                if (State == eState.NotRequested)
                {
                    Retries--;
                    if (Retries <= 0)
                    {
                        State = eState.Failed;
                        return;
                    }
                }
            }
            else
            {
                // A null union also costs one retry and leaves the state unchanged.
                Retries--;

                if (Retries <= 0)
                {
                    State = eState.Failed;
                    return;
                }
            }
        }
        else
        {
            // The sync path asks for the object directly and writes it into the existing union.
            var res = FAssetBundleManager.Get<UnityEngine.Object>(mPath);
            if (res != null)
            {
                LoadResultUnion.mLoadResult = res;
                State = eState.Finished;
            }
            else
            {
                Retries--;
                if (Retries <= 0)
                {
                    State = eState.Failed;
                }
            }
        }
    }

    /// <summary>
    /// True when there is no union or the union holds no pending handle; a union holding only
    /// mLoadResult also counts as fizzled.
    /// </summary>
    public bool AsyncFizzled()
    {
        if (LoadResultUnion == null)
        {
            return true;
        }

        if (LoadResultUnion.mAssetBundleCreateRequest == null
            && LoadResultUnion.mAssetBundleRequest == null
            && LoadResultUnion.mResourceRequest == null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Polls the current handles and moves the state forward; UpdateQueue passes checkFizzled
    /// false, while the GetPreloadedAsset wait loop passes true.
    /// </summary>
    public void Update(bool checkFizzled)
    {
        if (State == eState.Failed)
        {
            return;
        }

        // With checkFizzled set, a request whose handles are gone is restarted through Retry,
        // which costs a retry.
        if (checkFizzled && AsyncFizzled())
        {
            Retry();
            return;
        }

        if (LoadResultUnion == null)
        {
            return;
        }

        if (State == eState.BundleRequestWaiting && LoadResultUnion.mAssetBundleCreateRequest != null)
        {
            // A progress of exactly 1 is accepted as done as well as isDone.
            if (LoadResultUnion.mAssetBundleCreateRequest.isDone || LoadResultUnion.mAssetBundleCreateRequest.progress == 1.0f)
            {
                if (LoadResultUnion.mAssetBundleCreateRequest.assetBundle != null)
                {
                    if (BundleOnly)
                    {
                        State = eState.Finished;
                    }
                    else
                    {
                        // The bundle is loaded, so the bundle handle is dropped and the asset
                        // itself is requested; if MakeRequest sets RequestedWaiting, the block
                        // below polls it in this same call.
                        LoadResultUnion = new FAssetLoadResultUnion(); //clear out Bundle LoadResultUnion
                        MakeRequest();
                    }
                }
                else
                {
                    Retry();
                }
            }
        }

        // Both handle checks can run in one call when a union carries both.
        if (State == eState.RequestedWaiting)
        {
            if (LoadResultUnion.mResourceRequest != null)
            {
                if (LoadResultUnion.mResourceRequest.isDone || LoadResultUnion.mResourceRequest.progress == 1.0f)
                {
                    // The asset is copied before the null test, so mLoadResult mirrors the handle
                    // even when the load produced nothing.
                    LoadResultUnion.mLoadResult = LoadResultUnion.mResourceRequest.asset;

                    if (LoadResultUnion.mResourceRequest.asset != null)
                    {
                        State = eState.Finished;
                    }
                    else
                    {
                        Retry();
                    }
                }
            }

            if (LoadResultUnion.mAssetBundleRequest != null)
            {
                if (LoadResultUnion.mAssetBundleRequest.isDone || LoadResultUnion.mAssetBundleRequest.progress == 1.0f)
                {
                    LoadResultUnion.mLoadResult = LoadResultUnion.mAssetBundleRequest.asset;
                    if (LoadResultUnion.mAssetBundleRequest.asset != null)
                    {
                        State = eState.Finished;
                    }
                    else
                    {
                        Retry();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces the union, restarts either the bundle load or the asset request, then spends a
    /// retry; for example Retries 1 drops to 0 and the request ends Failed with false returned.
    /// </summary>
    private bool Retry()
    {
        LoadResultUnion = new FAssetLoadResultUnion();
        if (BundleOnly && BundleEntry != null)
        {
            LoadResultUnion.mAssetBundleCreateRequest = BundleEntry.PreLoadBundleFromLocalFileAsync();
            State = eState.BundleRequestWaiting;
        }
        else
        {
            MakeRequest();
        }
        Retries--;
        if (Retries == 0)
        {
            State = eState.Failed;
            return false;
        }

        return true;
    }
}

public class FAssetPreloader
{
    //eventually clear out automatically when we call assetmanager
    private class MultiRef
    {
        /// <summary>
        /// GetPreloaded reads only this weak reference, so an entry stops serving once its object
        /// has been collected.
        /// </summary>
        public WeakReference mWeakRef;

        //keep a ref to the object in certain modes
        public System.Object mDirectRef;
        /// <summary>
        /// Read by UpdateRef to decide whether a strong reference is kept as well.
        /// </summary>
        public bool mKeepAlive;

        /// <summary>
        /// A strong reference in mDirectRef keeps the object from being collected; JITMaxCache
        /// forces that for every new entry.
        /// </summary>
        public MultiRef(System.Object obj, bool keepAlive)
        {
            mWeakRef = new WeakReference(obj);
            if (FConfigCore.JITMaxCache)
            {
                keepAlive = true;
            }

            if (keepAlive)
            {
                mDirectRef = obj;
            }
            else
            {
                mDirectRef = null;
            }
        }

        public void UpdateRef(System.Object obj)
        {
            mWeakRef = new WeakReference(obj);
            if (mKeepAlive)
            {
                mDirectRef = obj;
            }
            else
            {
                mDirectRef = null;
            }
        }

        /// <summary>
        /// Ends with mDirectRef holding whatever the weak reference currently targets, or null if
        /// the object has been collected.
        /// </summary>
        public void UpgradeToDirectRef()
        {
            //if the direct ref goes null, its lost, so try to recover it
            mDirectRef = true;
            //revert to mWeakRef
            mDirectRef = mWeakRef.Target;
        }

        /// <summary>
        /// Drops only the strong reference; the weak one still serves lookups while something else
        /// keeps the object alive.
        /// </summary>
        public void ClearDirectRef()
        {
            mDirectRef = null;
        }

        public bool IsAlive()
        {
            return mWeakRef.IsAlive;
        }
        /// <summary>
        /// Returns null when the object has been collected or is not a T.
        /// </summary>
        public T GetRef<T>() where T : class
        {
            if (!IsAlive())
            {
                return null;
            }

            return (mWeakRef.Target as T);
        }
    }

    /// <summary>
    /// Path to cached object; no method here removes entries, and ClearMultiRefs only drops their
    /// strong references.
    /// </summary>
    static Dictionary<string, MultiRef> mPreloadedResources = new Dictionary<string, MultiRef>();
    /// <summary>
    /// Order matters: UpdateQueue starts new work only from the first two entries.
    /// </summary>
    static List<FQueuedAssetReqest> mPreloadQueue = new List<FQueuedAssetReqest>();

    /// <summary>
    /// UpdateQueue overwrites this from JITLog each call, and GetPreloadedAsset sets it to true.
    /// </summary>
    public static bool Log = false;
    static int HackDepth = 0;

    public static bool AppInitFinished = false;

    /// <summary>
    /// Does nothing unless AssetJITPreload is enabled; meant to be called repeatedly so waiting
    /// requests keep being polled.
    /// </summary>
    public static void UpdateQueue()
    {
        if (!FConfigCore.AssetJITPreload)
        {
            return;
        }

        Log = FConfigCore.JITLog;
        List<FQueuedAssetReqest> finishedRequests = null;

        for (int i = 0; i < mPreloadQueue.Count; i++)
        {
            var req = mPreloadQueue[i];
            // checkFizzled is false here, so requests without handles are not restarted from this
            // loop.
            req.Update(false);
            if (req.State == FQueuedAssetReqest.eState.Finished)
            {
                // A finished asset request publishes its object to the cache under its path with a
                // strong reference requested.
                if (req.LoadResultUnion.mLoadResult != null)
                {
                    RegisterLoaded(req.mPath, req.LoadResultUnion.mLoadResult, true);
                    if (finishedRequests == null)
                    {
                        finishedRequests = new List<FQueuedAssetReqest>();
                    }
                    finishedRequests.Add(req);
                }
                if (req.BundleOnly)
                {
                    // Bundle requests register their entry with the manager instead of caching an
                    // object.
                    if(req.BundleEntry != null)
                        FAssetBundleManager.RegisterAsyncBundle(req.BundleEntry);
                    if (finishedRequests == null)
                    {
                        finishedRequests = new List<FQueuedAssetReqest>();
                    }
                    finishedRequests.Add(req);
                }
            }
            if (req.State == FQueuedAssetReqest.eState.DupeRequest ||
               req.State == FQueuedAssetReqest.eState.Failed)
            {
                if (finishedRequests == null)
                {
                    finishedRequests = new List<FQueuedAssetReqest>();
                }
                finishedRequests.Add(req);
            }
        }

        // Removal waits until after the scan so indices in the loop above stay valid.
        if (finishedRequests != null)
        {
            for (int j = 0; j < finishedRequests.Count; j++)
            {
                mPreloadQueue.Remove(finishedRequests[j]);
            }
        }

        //start new request from top of queue - some requests can finish immediately though
        //(cache hit), so we need to continue until we started one
        for (int i = 0; i < mPreloadQueue.Count; i++)
        {
            var req = mPreloadQueue[i];
            if (req.State == FQueuedAssetReqest.eState.NotRequested)
            {
                req.MakeRequest();
                return;
            }

            //processing waiting requests outside the max queue length causes out-of-order loading and failures to find assets.
            if (i > 0)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Drops queued requests only; cached objects are left in place.
    /// </summary>
    public static void ClearRecords()
    {
        mPreloadQueue.Clear();
    }

    public static int GetQueueLength()
    {
        if (mPreloadQueue == null)
        {
            return 0;
        }

        return mPreloadQueue.Count;
    }

    /// <summary>
    /// Returns a cached object at once; otherwise waits on the queued request for the path,
    /// returning null if none is queued, it fails, or it times out.
    /// </summary>
    public static UnityEngine.Object GetPreloadedAsset(string path)
    {
        var obj = GetPreloaded(path);
        if (obj != null)
        {
            return obj;
        }

        // Each loop pass sleeps 5 ms, and the request is failed once the pass count exceeds this;
        // a count of 200 allows 201 passes, at least about one second.
        var timeoutCount = FConfigCore.JITTimeoutCount;
        var req = GetFromQueue(path);

        //spin wait until req is done
        //make request has all checks so its safe to do it many times in a row
        //timeout after some number of iterations (JITTimeoutCount setting)
        var timeoutIndex = 0;
        int stuckCount = 51;
        // Only the two waiting states are polled; a NotRequested, DupeRequest or Failed request
        // falls through and the method returns null.
        while (req != null && (
                   req.State == FQueuedAssetReqest.eState.BundleRequestWaiting ||
                   req.State == FQueuedAssetReqest.eState.RequestedWaiting))
        {
            // With DontWaitOnAsyncLoading set the loop exits at once, and a request still waiting
            // yields null.
            var blockOption = FConfigCore.DontWaitOnAsyncLoading;
            if (blockOption)
            {
                // if the block option is enabled, we just use the Unity default behavior for loading the assets.
                break;
            }

            Log = true;
            if (timeoutIndex > timeoutCount)
            {
                // Marking it Failed also lets UpdateQueue remove it on its next pass.
                req.State = FQueuedAssetReqest.eState.Failed;
                break;
            }

            if (Log)
            {
                stuckCount++;
                if (stuckCount > 50)
                {
                    stuckCount = 0;
                }
            }

            timeoutIndex++;
            Thread.Sleep(5);
            req.Update(true);

            if (req.State == FQueuedAssetReqest.eState.Failed)
            {
                return null;
            }

            //this means the request was a duplicate and the asset loaded by the other request will work for us also
            //follow the owner
            if (req.State == FQueuedAssetReqest.eState.DupeRequest)
            {
                if (req.LoadResultUnion != null)
                {
                    // Following the owner continues the wait on the request that actually holds
                    // the shared union; if mOwner is not a request, req becomes null and the
                    // result is null.
                    req = req.LoadResultUnion.mOwner as FQueuedAssetReqest;
                }
            }
        }

        if (req != null && req.State == FQueuedAssetReqest.eState.Finished)
        {
            if (req.LoadResultUnion != null)
            {
                return req.LoadResultUnion.mLoadResult;
            }
        }

        return null;
    }

    /// <summary>
    /// A cache hit is wrapped in a new union holding only mLoadResult; otherwise returns the live
    /// union of the queued request, or null when none is queued, it failed, or it has no pending
    /// handle.
    /// </summary>
    public static FAssetLoadResultUnion GetPreloadedAssetAsync(string path)
    {
        var obj = GetPreloaded(path);
        if (obj != null)
        {
            return new FAssetLoadResultUnion { mLoadResult = obj };
        }

        var req = GetFromQueue(path);

        if (req != null)
        {
            if (req.State == FQueuedAssetReqest.eState.Failed)
            {
                return null;
            }

            if (req.AsyncFizzled())
            {
                return null;
            }
            else
            {
                return req.LoadResultUnion;
            }
        }
        return null;
    }

    public static void RegisterLoaded(string path, UnityEngine.Object loaded, bool preloaded)
    {
        SetPreloaded(path, loaded, preloaded);
    }

    /// <summary>
    /// Fetches and caches in one call, skipping the queue; HackDepth is 1 while the fetch runs and
    /// left at 1 on a cache hit.
    /// </summary>
    public static UnityEngine.Object PreloadAssetInternal(string path)
    {
        HackDepth = 1;
        var obj = GetPreloaded(path);
        if (obj != null)
        {
            return obj;
        }

        obj = FAssetBundleManager.Get<UnityEngine.Object>(path);
        SetPreloaded(path, obj, true);
        HackDepth = 0;
        return obj;
    }

    /// <summary>
    /// Same as PreloadAssetInternal without touching HackDepth. A null from the manager is still
    /// recorded, but its weak reference is not alive, so lookups miss and a later SetPreloaded
    /// refills the entry.
    /// </summary>
    public static UnityEngine.Object PreloadAsset(string path)
    {
        var obj = GetPreloaded(path);
        if (obj != null)
        {
            return obj;
        }
        obj = FAssetBundleManager.Get<UnityEngine.Object>(path);
        SetPreloaded(path, obj, true);
        return obj;
    }

    /// <summary>
    /// Linear scan returning the first match; bundle requests are queued under an empty path, so an
    /// empty path finds the earliest of them.
    /// </summary>
    public static FQueuedAssetReqest GetFromQueue(string path)
    {
        for (int i = 0; i < mPreloadQueue.Count; i++)
        {
            var req = mPreloadQueue[i];
            if (req.mPath == path)
            {
                return req;
            }
        }
        return null;
    }

    /// <summary>
    /// Deduplicates by path: an existing queue entry keeps its original async flag.
    /// </summary>
    public static void QueuePreloadAsset(string path, bool async)
    {
        var preloaded = GetPreloaded(path);
        if (preloaded != null)
        {
            //asset exists, why queue again?
            return;
        }

        var req = GetFromQueue(path);
        if (req == null)
        {
            req = new FQueuedAssetReqest(path, async);
            mPreloadQueue.Add(req);
        }
    }

    public static void QueuePreloadAssetBundle(FAssetBundleEntry entry)
    {
        var path = "";
        if (entry.mBundleRequest != null)
        {
            //asset bundle already loaded; nothing to do.
            return;
        }

        // The bundle load starts immediately, so this entry is later polled by UpdateQueue rather
        // than started by it.
        var req = new FQueuedAssetReqest(path, true); // assume all bundle loads are async
        req.StartBundleRequest(entry);
        mPreloadQueue.Add(req);
    }

    public static void ClearMultiRefs()
    {
        //AssetBundleManager does not have a way to release a single asset
        //All AssetBundles must be unloaded at once, which unloads all assets
        //To prevent this situation we keep a series of dummy references to loaded assets
        //but those must be cleared on scene change and these refs are "inactive" and not
        //used when the prefabobjectcache loads stuff because that can use the WeakRef.
        var iter = mPreloadedResources.GetEnumerator();
        while (iter.MoveNext())
        {
            // Entries stay in the dictionary, so objects still held elsewhere can be found again
            // through their weak references.
            iter.Current.Value.ClearDirectRef();
        }
    }

    /// <summary>
    /// Consults only the weak reference; the strong reference is never read here.
    /// </summary>
    private static UnityEngine.Object GetPreloaded(string path)
    {
        MultiRef obj;
        if (mPreloadedResources.TryGetValue(path, out obj))
        {
            if (obj.mWeakRef.IsAlive)
            {
                var reference = obj.mWeakRef.Target as UnityEngine.Object;
                return reference;
            }
        }

        return null;
    }

    /// <summary>
    /// While an existing entry's object is alive it is kept unchanged, so the first live object for
    /// a path wins; a dead entry is refilled, and with preloaded set its strong reference is
    /// refreshed.
    /// </summary>
    private static void SetPreloaded(string path, UnityEngine.Object obj, bool preloaded)
    {
        MultiRef oref;
        if (mPreloadedResources.TryGetValue(path, out oref))
        {
            if (!oref.mWeakRef.IsAlive)
            {
                oref.UpdateRef(obj);
                if (preloaded)
                {
                    oref.UpgradeToDirectRef();
                }
            }

        }
        else
        {
            var mref = new MultiRef(obj, preloaded);
            mPreloadedResources[path] = mref;
        }

    }
}
