/*
 * Keeps a persistent scene object that hosts a static dispatcher and work queue. Its Update
 * executes the dispatcher's pending actions and advances the work queue every frame. Init must run
 * first, because the methods that start coroutines go through Instance. OnDestroy shuts the queue
 * down and clears the static field, after which WorkQueue returns null.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Rewired;
using System;

public class FUnityServices : MonoBehaviour
{
	public static FUnityServices Instance;

    static protected FDispatcher mDispatcher = new FDispatcher();
    static protected FWorkQueue mWorkQueue = new FWorkQueue(4);

    public static FDispatcher Dispatcher { get { return mDispatcher; } }
    public static FWorkQueue WorkQueue { get { return mWorkQueue; } }

    public static void Init()
    {
        // Does nothing outside play mode, so Instance stays null there.
        if (!Application.isPlaying)
            return;

        var obj = new GameObject("zPluginUnityServices");
        GameObject.DontDestroyOnLoad(obj);
        Instance = obj.AddComponent<FUnityServices>();
    }

    public void Update()
    {
        mDispatcher.ExecutePendingActions(true);
        mWorkQueue.Update();
    }

    public static void ExecuteOnMainThread(Action action)
    {
        // Hands the action to the dispatcher, whose pending actions Update executes on the main
        // thread.
        Dispatcher.Invoke(action);
    }

    public static void WaitForUnityWebRequest(UnityWebRequest uwr, Action<UnityWebRequest> onFinished)
    {
        Instance.StartCoroutine(DoWaitForUnityWebRequest(uwr, onFinished));
    }

	public static Coroutine Start(IEnumerator coroutine)
	{
		return Instance.StartCoroutine(coroutine);
	}

	protected static IEnumerator DoWaitForUnityWebRequest(UnityWebRequest uwr, Action<UnityWebRequest> onFinished)
    {
        uwr.SendWebRequest();

        // Polls once per frame until the request finishes or reports a network error, then calls
        // onFinished in either case.
        while (!uwr.isDone && !uwr.isNetworkError)
        {
            yield return null;
        }

        onFinished(uwr);
    }

    public void OnDestroy()
    {
        if (mWorkQueue != null)
        {
            mWorkQueue.Shutdown();
            mWorkQueue = null;
        }
    }
}
