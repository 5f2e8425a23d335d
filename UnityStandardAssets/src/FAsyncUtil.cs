/*
 * Bridges C# async/await and Unity coroutines. Init must run on the Unity main thread first,
 * capturing its thread id, SynchronizationContext and a coroutine starter. RunInUnity and
 * RunInUnityContext use that captured context to reach the main thread, RunInThread moves an async
 * method onto the thread pool, and AsCoroutine lets a coroutine wait on a Task.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public static class FAsyncCoroutineExtensions
{
    /// <summary>
    /// Checks the task once per coroutine step; a faulted task rethrows its AggregateException
    /// inside the coroutine, while a canceled one ends quietly.
    /// </summary>
    public static IEnumerator AsCoroutine(this Task task)
    {
        while (!task.IsCompleted)
            yield return null;
        if (task.IsFaulted)
            throw task.Exception;
    }
}

/// <summary>
/// Core async utility functions.
/// </summary>
public class FAsyncUtil
{
    #region Types

    /// <summary>
    /// Completed once through Complete; the lock makes the flag check in OnCompleted and the store
    /// in Complete atomic, so the continuation runs once whichever call comes first.
    /// </summary>
    public class CoroutineAwaiter : INotifyCompletion
    {
        protected bool mDone;
        protected Exception mException;
        protected Action mContinuation;

        public bool IsCompleted{ get { return mDone; } }

        public void GetResult()
        {
            if (mException != null)
            {
                // ExceptionDispatchInfo rethrows with the original stack trace kept.
                ExceptionDispatchInfo.Capture(mException).Throw();
            }
        }

        public void Complete(Exception e)
        {
            Action continuation;
            lock (this)
            {
                mDone = true;
                mException = e;
                continuation = mContinuation;
            }
            // The continuation is dispatched outside the lock and marshalled onto the Unity
            // context.
            if (continuation != null)
                FAsyncUtil.RunInUnityContext(continuation);
        }

        public void OnCompleted(Action continuation)
        {
            bool done;
            lock (this)
            {
                done = mDone;
                if (!done)
                    mContinuation = continuation;
            }
            if (done)
                FAsyncUtil.RunInUnityContext(continuation);
        }

        public CoroutineAwaiter GetAwaiter()
        {
            return this;
        }
    }

    /// <summary>
    /// Same completion contract as CoroutineAwaiter, with a result value returned by GetResult.
    /// </summary>
    public class CoroutineAwaiter<T> : INotifyCompletion
    {
        protected bool mDone;
        protected Exception mException;
        protected Action mContinuation;
        protected T mResult;

        public bool IsCompleted{ get { return mDone; } }

        public T GetResult()
        {
            if (mException != null)
            {
                ExceptionDispatchInfo.Capture(mException).Throw();
            }
            return mResult;
        }

        public void Complete(T result, Exception e)
        {
            mDone = true;
            mException = e;
            mResult = result;
            if (mContinuation != null)
                FAsyncUtil.RunInUnityContext(mContinuation);
        }

        public void OnCompleted(Action continuation)
        {
            mContinuation = continuation;
        }
    }

    /// <summary>
    /// Awaiting this resumes on a thread-pool thread. It never reads as completed, so the await
    /// always hands its continuation to the pool instead of running on inline.
    /// </summary>
    public class RunInThreadAwaiter : INotifyCompletion
    {
        public bool IsCompleted{ get { return false; } }

        public void GetResult()
        {
        }

        public void OnCompleted(Action continuation)
        {
            ThreadPool.QueueUserWorkItem((object _)=>continuation());
        }

        public RunInThreadAwaiter GetAwaiter()
        {
            return this;
        }
    }

    /// <summary>
    /// keepWaiting is false, so yielding this holds the coroutine no longer than Unity's first
    /// check of it.
    /// </summary>
    public class RunInUnityEnumerator : CustomYieldInstruction
    {
        public override bool keepWaiting
        {
            get { return false; }
        }
    }

    #endregion // Types

    #region Initialization

    /// <summary>
    /// Coroutine starter supplied by Init; VoidAwaiter calls it only on the Unity context.
    /// </summary>
    protected static Action<IEnumerator> StartCoroutine;

    public static int UnityThread { get; protected set; }
    public static SynchronizationContext UnityContext { get; protected set; }

    /// <summary>
    /// This needs to be called from a Unity thread.
    /// </summary>
    public static void Init(Action<IEnumerator> startCoroutine)
    {
        // These captured values decide what RunInUnityContext treats as the main thread.
        UnityThread = Thread.CurrentThread.ManagedThreadId;
        UnityContext = SynchronizationContext.Current;
        StartCoroutine = startCoroutine;
    }

    #endregion // Initialization

    #region Threaded

    /// <summary>
    /// Switches to a new thread. This can be awaited from a Coroutine.
    /// </summary>
    public static RunInThreadAwaiter RunInThread()
    {
        return new RunInThreadAwaiter();
    }

    /// <summary>
    /// Executes an action in the Unity mainthread.
    /// </summary>
    public static void RunInUnityContext(Action action)
    {
        // Runs inline when already on the captured context; otherwise posts the action, so it runs
        // later on the main thread.
        if (SynchronizationContext.Current == UnityContext)
        {
            action();
        }
        else
        {
            UnityContext.Post((object _)=>action(), null);
        }
    }

    #endregion // Threaded

    #region Unity Mainthread

    static protected IEnumerator VoidEnumerator(CoroutineAwaiter awaiter, IEnumerator coroutine)
    {
        // Yielding the nested enumerator runs it to the end before the awaiter is completed with
        // no exception.
        yield return coroutine;
        awaiter.Complete(null);
    }

    static protected CoroutineAwaiter VoidAwaiter(IEnumerator coroutine)
    {
        CoroutineAwaiter awaiter = new CoroutineAwaiter();
        // StartCoroutine is routed through the Unity context, and the awaiter is returned before
        // the coroutine has finished.
        RunInUnityContext(()=>{
            StartCoroutine.Invoke(VoidEnumerator(awaiter, coroutine));
        });
        return awaiter;
    }

    /// <summary>
    /// Switches to the mainthread. This can be awaited from an async Task.
    /// </summary>
    static public CoroutineAwaiter RunInUnity()
    {
        // Awaiting this completes after the coroutine's first step, leaving the async method on
        // the Unity context.
        return VoidAwaiter(new RunInUnityEnumerator());
    }

    #endregion // Unity Mainthread
}
