/*
 * Writes text lines to one file, which is recreated empty on construction. Each line first passes
 * through a chain of handlers that may rewrite it, then is written and flushed. Once Close has
 * cleared the stream, Output does nothing.
 */
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Non-static so multiple users can log to a file, e.g. separate log for client and server
/// </summary>
public class FLogFile
{
	protected StreamWriter mStream;
	
	/// <summary>
	/// This lock is static, so Output is serialized across every FLogFile instance.
	/// </summary>
	protected static object mLock = new object();

	public delegate void UpdateLog(ref string text);
	protected List<UpdateLog> mUpdateLogHandlers = new List<UpdateLog>();

	public FLogFile(string filename)
	{
		string directory = Path.GetDirectoryName(filename);
		if(!string.IsNullOrEmpty(directory))
			Directory.CreateDirectory(directory);
		FileStream file = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
		mStream = new StreamWriter(file);
	}


	public string Filename
	{
		get
		{
			if(mStream == null)
				return null;
			FileStream file = mStream.BaseStream as FileStream;
			if(file == null)
				return null;
			return file.Name;
		}
	}


	public void Output(string text)
	{
		lock(mLock)
		{
			if(mStream != null)
			{
				UpdateLogMessage(ref text);
				mStream.WriteLine(text);
				mStream.Flush();
			}
		}
	}


	public void Close()
	{
		mStream.Close();
		mStream = null;
	}


	public void AddUpdateLogHandler(UpdateLog handler, bool endOfList)
	{
		// Handlers run in list order, so inserting at the front lets this handler see the text
		// before every handler already added.
		if(endOfList)
			mUpdateLogHandlers.Add(handler);
		else
			mUpdateLogHandlers.Insert(0, handler);
	}


	public void RemoveUpdateLogHandler(UpdateLog handler)
	{
		mUpdateLogHandlers.Remove(handler);
	}
	

	protected void UpdateLogMessage(ref string text)
	{
		foreach(UpdateLog handler in mUpdateLogHandlers)
			handler(ref text);
	}
}
