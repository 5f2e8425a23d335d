/*
 * Holds the state of one file download: its URL, its destination file, and the outcome flags that
 * FDownloadRequestManager sets through SetSuccess and SetError. Start registers the request with
 * the manager and keeps the returned ID, and Abort cancels it there and clears the ID.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FDownloadRequest
{
	public string Url { get; protected set; }
	public string DestFilename { get; protected set; }
	
	public bool IsError { get; protected set; }
	public string ErrorMessage { get; protected set; }
	public bool IsSuccess { get; protected set; }
	public bool WasAborted { get; protected set; }
	
	/// <summary>
	/// An aborted request also ends up done, because the manager's abort path reports the abort as
	/// an error.
	/// </summary>
	public bool IsDone { get { return IsError || IsSuccess; } }
	
	public int InstanceID { get; protected set; }
	
	public int ResponseCode { get { return mResponseCode; } }
	
	public FDownloadRequest Download(string url, string destFilename)
	{
		FDownloadRequest request = new FDownloadRequest(url, destFilename);
		request.Start();
		return request;
	}
	
	protected int mLastDownloadedBytes = 0;
	protected int mResponseCode = -1;
	
	public FDownloadRequest(string url, string destFilename)
	{
		Url = url;
		DestFilename = destFilename;
		InstanceID = -1;
	}
	
	public int DownloadedBytes
	{
		get
		{ 
			if (InstanceID >= 0)
			{
				int num = FDownloadRequestManager.GetDownloadedBytes(this);
				// Once the manager has dropped its entry it returns -1, so the last cached count
				// is returned instead.
				if (num >= 0)
				{
					mLastDownloadedBytes = num;
					return num;
				}
			}
			
			return mLastDownloadedBytes;
		}
	}
	
	public void Start()
	{
		InstanceID = FDownloadRequestManager.StartRequest(this);
		if (InstanceID < 0)
			IsError = true;
	}
	
	public void Abort()
	{
		FDownloadRequestManager.AbortRequest(this);
		InstanceID = -1;
		WasAborted = true;
	}
	
	public void SetError(string msg)
	{
		IsError = true;
		ErrorMessage = msg;
	}
	
	public void SetSuccess()
	{
		IsSuccess = true;
	}
}
