/*
 * Download handler for UnityWebRequest that writes received bytes straight to a file and reports
 * progress against the announced content length. Create prepares a per-thread 8192-byte buffer for
 * the base class. The constructor opens the file, and a failed open leaves the stream null, so
 * ReceiveData returns false and the download stops. CompleteContent or Dispose closes the stream.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class FDownloadHandlerFile : DownloadHandlerScript
{
    /// <summary>
    /// Per-thread, so every handler created on one thread shares this buffer.
    /// </summary>
    [ThreadStatic]
    protected static byte[] mReceiveBuffer;

    protected string mFilename;
    protected int mDownloadedBytes;
    protected FileStream mFileStream;
    protected int mContentLength;

    public int DownloadedBytes { get { return mDownloadedBytes; } }

    public static FDownloadHandlerFile Create(string filename)
    {
        if(mReceiveBuffer == null)
        {
            mReceiveBuffer = new byte[8192];
        }

        return new FDownloadHandlerFile(filename);
    }
    
    protected FDownloadHandlerFile(string filename) : base(mReceiveBuffer)
    {
        mFilename = filename;
        try
        {
            mFileStream = File.OpenWrite(filename);
            // File.OpenWrite doesn't truncate, so old content is removed here.
            mFileStream.SetLength(0);
        }
        catch(Exception)
        {
            mFileStream = null;
        }
    }

    protected override bool ReceiveData(byte[] data, int dataLength)
    {
        if(mFileStream == null)
        {
            return false;
        }

        mDownloadedBytes += dataLength;
        try
        {
            mFileStream.Write(data, 0, dataLength);           
        }
        catch(Exception)
        {
            return false;
        }

        return true;        
    }

    protected override void CompleteContent()
    {
        base.CompleteContent();

        if(mFileStream != null)
        {
            mFileStream.Close();
            mFileStream = null;
        }
    }
    
    /// <summary>
    /// Declared with new, so it runs only when called through an FDownloadHandlerFile reference;
    /// the stream is closed if CompleteContent hasn't already done so.
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
        if(mFileStream != null)
        {
            mFileStream.Dispose();
            mFileStream = null;
        }
    }

    protected override void ReceiveContentLength(int contentLength)
    {
        base.ReceiveContentLength(contentLength);

        mContentLength = contentLength;
    }

    /// <summary>
    /// 4096 of 16384 bytes gives 0.25; an unknown or zero length gives 0.
    /// </summary>
    protected override float GetProgress()
    {
        if(mContentLength <= 0)
        {
            return 0f;
        }

        return (float)mDownloadedBytes / (float)mContentLength;
    }
}
