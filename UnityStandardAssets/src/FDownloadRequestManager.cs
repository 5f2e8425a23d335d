/*
 * Runs file downloads on UnityWebRequest and reports each outcome back to the FDownloadRequest
 * that started it. Starting a download builds a web request that writes into a file handler, gives
 * it the next integer ID, and runs a coroutine on the singleton that polls until error or
 * completion. Two static maps share that ID: pending requests, cleared on success or error, and
 * live web-request entries, cleared when the coroutine ends or on abort. Init must run first,
 * because starting a download calls StartCoroutine on Instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class FDownloadRequestManager : MonoBehaviour
{
	public static FDownloadRequestManager Instance { get; protected set; }
	
	/// <summary>
	/// Outside play mode nothing is created, so Instance is not set.
	/// </summary>
	public static void Init()
	{
		if (Application.isPlaying)
		{
			GameObject managerObj = new GameObject("zDownloadRequestManager");
			GameObject.DontDestroyOnLoad(managerObj);
			Instance = managerObj.AddComponent<FDownloadRequestManager>();
		}
	}

	// -------------------------------------------------------------------------
	// API
	// -------------------------------------------------------------------------
	public static int StartRequest(FDownloadRequest request)
	{
		if (request == null)
			return -1;
			
		if (request.InstanceID >= 0)
			return -1;
		
		int instanceID = BXP_StartDownloadRequest(request.Url, request.DestFilename);
		// If the ID is already pending, -1 is returned and FDownloadRequest.Start marks the
		// request as failed.
		if (mPendingDownloadRequests.ContainsKey(instanceID))
			return -1;
		
		mPendingDownloadRequests[instanceID] = request;
		return instanceID;
	}
	
	public static void AbortRequest(FDownloadRequest request)
	{
		if (request == null)
			return;
		
		// Requests that already finished or never started are not in the map, so nothing is
		// aborted for them.
		if (!mPendingDownloadRequests.ContainsKey(request.InstanceID))
			return;
		
		BXP_DownloadRequestAbort(request.InstanceID);
		mPendingDownloadRequests.Remove(request.InstanceID);
	}
	
	public static int GetDownloadedBytes(FDownloadRequest request)
	{
		if (request == null)
			return -1;
		
		if (request.InstanceID < 0)
			return -1;
		
		return BXP_DownloadRequestGetDownloadedBytes(request.InstanceID);
	}
	
	
	
	// CALLS FROM MANAGER
	protected static Dictionary<int, FDownloadRequest> mPendingDownloadRequests = new Dictionary<int, FDownloadRequest>();
	
	/// <summary>
	/// Starts at -1 so the first ID handed out by GetNextInstanceID is 0.
	/// </summary>
	protected static int mNextInstanceID = -1;
	
	public void DownloadRequestSuccess(string paramData)
	{
		Dictionary<string, object> dict = paramData.dictionaryFromJson();
		if (dict == null)
			return;
			
		// The parsed number must be boxed as a long, because unboxing it straight to int would
		// throw; the two casts handle that.
		int instanceID = (int)(long)dict.Get("InstanceID");
		DownloadRequestSuccess(instanceID);
	}
	
	public void DownloadRequestSuccess(int instanceID)
	{
		FDownloadRequest request = mPendingDownloadRequests.Get(instanceID);
		if (request == null)
			return;
		
		request.SetSuccess();
		// Removing the entry makes later success or error reports for the same ID do nothing.
		mPendingDownloadRequests.Remove(request.InstanceID);
	}
	
	public void DownloadRequestError(string paramData)
	{
		Dictionary<string, object> dict = paramData.dictionaryFromJson();
		if (dict == null)
			return;
			
		int instanceID = (int)(long)dict.Get("InstanceID");
		string errorMsg = dict.Get("Error") as string;
		DownloadRequestError(instanceID, errorMsg);
	}
	
	public void DownloadRequestError(int instanceID, string errorMsg)
	{
		FDownloadRequest request = mPendingDownloadRequests.Get(instanceID);
		if (request == null)
			return;
			
		request.SetError(errorMsg);
		mPendingDownloadRequests.Remove(instanceID);
	}
	
	
	
	public static int GetNextInstanceID()
	{
		mNextInstanceID += 1;
		return mNextInstanceID;
	}
	
	// --- Unity Download
	
	protected class FUnityDownloadEntry
	{
		public int InstanceID = -1;
		public UnityWebRequest WebRequest;
		public Coroutine MonitoringCoroutine;
	}
	/// <summary>
	/// Live web requests by ID, kept apart from the pending map, which a success or error report
	/// may empty first.
	/// </summary>
	protected static Dictionary<int, FUnityDownloadEntry> mUnityDownloadEntries = new Dictionary<int, FUnityDownloadEntry>();
	
	protected static IEnumerator UnityDownloadCoroutine(FUnityDownloadEntry entry)
	{
		entry.WebRequest.SendWebRequest();
		
		while (true)
		{
			// Errors are checked before isDone, so a finished request that carries an error string
			// is reported as an error.
			if (!string.IsNullOrEmpty(entry.WebRequest.error) || entry.WebRequest.isNetworkError)
			{
				Instance.DownloadRequestError(entry.InstanceID, entry.WebRequest.error);
				break;
			}
			else if (entry.WebRequest.isDone)
			{
				Instance.DownloadRequestSuccess(entry.InstanceID);
				break;
			}
			
			yield return null;
		}
		
		// The web request was built not to dispose its handler, so the handler is disposed here
		// before the request itself.
		FDownloadHandlerFile fileHandler = entry.WebRequest.downloadHandler as FDownloadHandlerFile;
		if (fileHandler != null)
			fileHandler.Dispose();
		entry.WebRequest.Dispose();
		
		mUnityDownloadEntries.Remove(entry.InstanceID);
	}
	
	protected static int BXP_StartDownloadRequest(string url, string destFile)
	{
		FDownloadHandlerFile fileHandler = FDownloadHandlerFile.Create(destFile);
		
		FUnityDownloadEntry entry = new FUnityDownloadEntry();
		entry.WebRequest = new UnityWebRequest(url, "GET", fileHandler, null);
		// Whoever ends the download, the coroutine or the abort path, disposes the handler
		// separately.
		entry.WebRequest.disposeDownloadHandlerOnDispose = false;
		entry.InstanceID = GetNextInstanceID();
		// StartCoroutine runs the coroutine up to its first yield, so the request is already sent
		// when this returns.
		entry.MonitoringCoroutine = Instance.StartCoroutine(UnityDownloadCoroutine(entry));
		
		mUnityDownloadEntries.Add(entry.InstanceID, entry);
		return entry.InstanceID;
	}
	
	protected static int BXP_DownloadRequestGetDownloadedBytes(int instanceID)
	{
		FUnityDownloadEntry entry = mUnityDownloadEntries.Get(instanceID);
		// Unknown or already-removed IDs report -1, the same value GetDownloadedBytes returns for
		// a request without a valid ID.
		if (entry == null)
			return -1;
			
		FDownloadHandlerFile fileHandler = entry.WebRequest.downloadHandler as FDownloadHandlerFile;
		if (fileHandler == null)
			return 0;
		
		return fileHandler.DownloadedBytes;
	}
	
	protected static void BXP_DownloadRequestAbort(int instanceID)
	{
		FUnityDownloadEntry entry = mUnityDownloadEntries.Get(instanceID);
		if (entry == null)
			return;
			
		entry.WebRequest.Abort();
		
		// Reporting the abort as an error sets the request's error flag and message and removes it
		// from the pending map.
		Instance.DownloadRequestError(instanceID, "Request aborted");
		
		FDownloadHandlerFile fileHandler = entry.WebRequest.downloadHandler as FDownloadHandlerFile;
		if (fileHandler != null)
			fileHandler.Dispose();
		entry.WebRequest.Dispose();
		
		mUnityDownloadEntries.Remove(entry.InstanceID);
		// The coroutine is stopped while paused at its yield, so its own cleanup never runs; that
		// is why disposal and removal happen above.
		Instance.StopCoroutine(entry.MonitoringCoroutine);
	}
}
