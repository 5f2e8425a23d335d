/*
 * Writes log messages to a file on a background thread. FinalLog, FinalWarning and FinalError may
 * send a handler-rewritten copy to the Unity console, raise the matching event with the original
 * text, then queue the text for the worker. Init builds the file path under the persistent data
 * path and starts the worker thread that drains the queue. That worker opens the file, rotates
 * older copies into numbered backups and empties the file before writing. Shutdown clears the run
 * flag, wakes the worker and waits for it to close the file.
 */
using FileMode = System.IO.FileMode;
using FileAccess = System.IO.FileAccess;
using FileShare = System.IO.FileShare;
using Path = System.IO.Path;
using File = System.IO.File;
using StreamWriter = System.IO.StreamWriter;
using Thread = System.Threading.Thread;
using ThreadState = System.Threading.ThreadState;
using ThreadStart = System.Threading.ThreadStart;
using Monitor = System.Threading.Monitor;
using UnityEngine;
using System.IO;
using UObject = UnityEngine.Object;
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Debug = UnityEngine.Debug;

/// <summary>
/// FLog
/// 
/// Description
/// Writes log messages to a log file on a worker thread.
/// </summary>
public class FLog
{
	/// <summary>
	/// Handlers may replace the text through the ref parameter; forUnityConsole is true for the
	/// console copy and false for the file copy.
	/// </summary>
	public delegate void UpdateLog(ref string text, bool forUnityConsole);

	/// <summary>
	/// Handlers run in list order, so each one sees the text as the previous handler left it.
	/// </summary>
	protected static List<UpdateLog> mUpdateLogHandlers = new List<UpdateLog>();

	protected static string mFilename;      				// Name of log file
	protected static string mFilenameWithoutExtension;  	// Name of log file with extension removed.
	protected static string mExtension;     				// Filetype extension, e.g. "txt".

	public static event Action<string, bool> OutputEvent;
	public static event Action<string, bool> WarningEvent;
	public static event Action<string, bool> ErrorEvent;
	
	/// <summary>
	/// Backups are numbered 1 to this count, with _old1 holding the most recent previous log.
	/// </summary>
	protected static int mKeepOldCount;		// The number of log files to keep
	
	/// <summary>
	/// Example: stem "/data/game", extension "txt" and revision 2 give "/data/game_old2.txt".
	/// </summary>
	public static string GetOldFilename(int revisionNumber)
	{
		return mFilenameWithoutExtension + "_old" + revisionNumber + "." + mExtension;
	}
	
	/// <summary>
	/// Adds the current log path and every backup path from 1 to mKeepOldCount, whether or not
	/// those files exist yet.
	/// </summary>
	public static void AddFilenameList(List<string> files)
	{
		files.Add(LogFileName);
		for (int i = 1; i <= mKeepOldCount; i++)
		{
			files.Add(GetOldFilename(i));
		}
	}

	/// <summary>
	/// Example: name "game.txt" gives mExtension "txt" and a stem ending in "game", which
	/// GetOldFilename and the worker's retry names build on.
	/// </summary>
	public static void Init(string name, int keepOldCount = 3)
	{
		mKeepOldCount = keepOldCount;
		
		mFilename = Path.Combine(FUtil.PersistentDataPath, name);
		
		// Find the last dot, if any
		int lastDot = mFilename.LastIndexOf(".");
		if (lastDot >= 0)
		{
			mFilenameWithoutExtension = mFilename.Substring(0, lastDot);
			mExtension = mFilename.Substring(lastDot + 1);
		}
		else
		{
			mFilenameWithoutExtension = mFilename;
			mExtension = "";
		}
		
		mWorkerThread = new Thread(ThreadWorker);
		mWorkerThread.Start();
	}

	public static string LogFileName
	{
		get { return mFilename; }
	}

	/// <summary>
	/// Passing false puts the handler first, so it runs before every handler added earlier.
	/// </summary>
	public static void AddUpdateLogHandler(UpdateLog handler, bool endOfList)
	{
		if (endOfList)
		{
			mUpdateLogHandlers.Add(handler);
		}
		else
		{
			mUpdateLogHandlers.Insert(0, handler);
		}
	}

	public static void RemoveUpdateLogHandler(UpdateLog handler)
	{
		mUpdateLogHandlers.Remove(handler);
	}

	protected static void UpdateLogMessage(ref string text, bool forUnityConsole)
	{
		foreach (UpdateLog handler in mUpdateLogHandlers)
		{
			handler(ref text, forUnityConsole);
		}
	}

	// Conditional on an undefined symbol, so the compiler strips calls to these methods.
	[Conditional("FALSE")]
	public static void Log(string text, bool unityLog = false, UObject obj = null)
	{
		FinalLog(text, unityLog, obj);
	}

	[Conditional("FALSE")]
	public static void Warning(string text, bool unityLog = false, UObject obj = null)
	{
		FinalWarning(text, unityLog, obj);
	}

	[Conditional("FALSE")]
	public static void Error(string text, bool unityLog = false, UObject obj = null)
	{
		FinalError(text, unityLog, obj);
	}

	[Conditional("FALSE")]
	public static void UnityLog(string text, UObject obj = null)
	{
	}

	[Conditional("FALSE")]
	public static void UnityWarning(string text, UObject obj = null)
	{
	}

	[Conditional("FALSE")]
	public static void UnityError(string text, UObject obj = null)
	{
	}

	// Records each key once; repeated keys are ignored.
	private static Dictionary<string, int> sKeyLimitedErrors = new Dictionary<string, int>();
	[Conditional("FALSE")]
	public static void KeyLimitedUnityError(string text, string key, bool alwaysWriteToFile = true, UObject obj = null)
	{
		if (sKeyLimitedErrors.ContainsKey(key))
		{
			return;
		}

		sKeyLimitedErrors[key] = 1;
	}

	/// <summary>
	/// ForceUnityLog overrides the caller's choice. The console gets a copy rewritten with
	/// forUnityConsole true, the event gets the unmodified text, and Output rewrites its own copy
	/// for the file.
	/// </summary>
	public static void FinalLog(string text, bool unityLog = false, UObject obj = null)
	{
		if (FConfigCore.ForceUnityLog)
		{
			unityLog = true;
		}

		if (unityLog)
		{
			string tempText = text;
			UpdateLogMessage(ref tempText, true);
			// Set only around the Debug call; because the field is thread-static,
			// PerformingUnityOutput reads true only on this thread during that call.
			mPerformingUnityOutput = true;
			Debug.Log(tempText, obj);
			mPerformingUnityOutput = false;
		}

		if (OutputEvent != null)
			OutputEvent(text, unityLog);

		Output(text);
	}

	public static void FinalWarning(string text, bool unityLog = false, UObject obj = null)
	{
		if (FConfigCore.ForceUnityLog)
		{
			unityLog = true;
		}

		if (unityLog)
		{
			string tempText = text;
			UpdateLogMessage(ref tempText, true);
			mPerformingUnityOutput = true;
			Debug.LogWarning(tempText, obj);
			mPerformingUnityOutput = false;
		}

		if (WarningEvent != null)
			WarningEvent(text, unityLog);
	
		Output(text);
	}

	public static void FinalError(string text, bool unityLog = false, UObject obj = null)
	{
		if (FConfigCore.ForceUnityLog)
		{
			unityLog = true;
		}

		if (unityLog)
		{
			string tempText = text;
			UpdateLogMessage(ref tempText, true);
			mPerformingUnityOutput = true;
			Debug.LogError(tempText, obj);
			mPerformingUnityOutput = false;
		}

		if (ErrorEvent != null)
			ErrorEvent(text, unityLog);

		Output(text);
	}
	
	public static void FinalUnityLog(string text, UObject obj = null)
	{
		FinalLog(text, true, obj);
	}
	
	public static void FinalUnityWarning(string text, UObject obj = null)
	{
		FinalWarning(text, true, obj);
	}
	
	public static void FinalUnityError(string text, UObject obj = null)
	{
		FinalError(text, true, obj);
	}

	/// <summary>
	/// The rewrite happens before the lock is taken; Pulse wakes the worker if it is blocked in
	/// Monitor.Wait on this queue.
	/// </summary>
	protected static void Output(string text)
	{
		UpdateLogMessage(ref text, false);
		lock(mLogQueue)
		{
			mLogQueue.Add(text);
			Monitor.Pulse(mLogQueue);
		}
	}
	
	/// <summary>
	/// The flag is cleared before the pulse so the woken worker's wait loop ends. Join blocks until
	/// the file is closed, so this must follow Init, which creates mWorkerThread.
	/// </summary>
	public static void Shutdown()
	{
		mWorkerShouldRun = false;
		lock(mLogQueue)
		{
			Monitor.Pulse(mLogQueue);
		}
		mWorkerThread.Join();
	}
	
	protected static bool mWorkerShouldRun = true;

	/// <summary>
	/// The queue is shared with the worker thread and is also the lock object for every access to
	/// it.
	/// </summary>
	protected static List<string> mLogQueue = new List<string>();

	public static void ThreadWorker()
	{
		Stream fs = null;
		string baseNameNoExt = mFilenameWithoutExtension;

		// Attempt 0 uses the name as given, and attempt n appends the letter 'A'+n. For example,
		// with stem "log" and extension "txt", attempt 1 opens "logB.txt". After ten failures fs
		// stays null.
		for (int nameTestCount = 0; nameTestCount < 10; nameTestCount++)
		{
			if (nameTestCount > 0)
			{
				char letter = (char) ('A' + nameTestCount);
				mFilenameWithoutExtension = baseNameNoExt + letter;
				mFilename = mFilenameWithoutExtension + "." + mExtension;
			}
			
			try
			{
				fs = FDebugOutputStream.CreateReadWrite(mFilename);
			}
			catch (Exception /*exc*/)
			{
				mFilename = "";
				mFilenameWithoutExtension = "";
				continue;
			}
			
			break;
		}

		StreamWriter writer = null;
		if (fs != null)
		{
			// The shift runs from the highest number down so each backup is copied before it is
			// overwritten. With a count of 3: _old2 goes to _old3, _old1 goes to _old2, and then
			// the opened file goes to _old1.
			for (int i = mKeepOldCount; i >= 2; i--)
			{
				string oldFile = GetOldFilename(i - 1);
				if (File.Exists(oldFile))
				{
					try
					{
						FDebugOutputStream.BackupFile(oldFile, GetOldFilename(i));
					}
					catch (Exception /*ex*/)
					{
					}
				}
			}

			if (mKeepOldCount >= 1)
			{
				try
				{
					FDebugOutputStream.BackupFile(mFilename, GetOldFilename(1));
				}
				catch (Exception /*ex*/)
				{
				}
			}

			writer = new StreamWriter(fs);
			
			// Truncating comes after the backup so the previous run's contents survive in _old1.
			fs.SetLength(0);
			fs.Flush();
			
			UnityEngine.Debug.Log("Logfile is located at: " + mFilename);
		}

		while (mWorkerShouldRun)
		{
			// If a producer holds the lock, TryEnter fails and the outer loop tries again.
			if (Monitor.TryEnter(mLogQueue))
			{
				try
				{
					// Wait releases the lock while the queue is empty and reacquires it on a pulse
					// from Output or Shutdown.
					while (mLogQueue.Count <= 0 && mWorkerShouldRun)
						Monitor.Wait(mLogQueue);
				
					// Print the text and dump it
					if (writer != null)
					{
						// The whole batch is written under the lock. When no file was opened, the
						// batch is still cleared, so those messages are dropped.
						for (int i = 0; i < mLogQueue.Count; i++)
						{
							writer.WriteLine(mLogQueue[i]);
						}
						writer.Flush();
					}
				
					// Clear queue
					mLogQueue.Clear();
				}
				finally
				{
					// The finally block releases the lock even if a write throws.
					Monitor.Exit(mLogQueue);
				}
			}
		}

		if (writer != null)
		{
			UnityEngine.Debug.Log("Closing log file.");
			writer.Close();
			writer = null;
		}
		else
		{
			UnityEngine.Debug.Log("Log thread shutting down, but we never opened log file successfully.");
		}
	}

	protected static Thread mWorkerThread;

	[ThreadStatic] protected static bool mPerformingUnityOutput = false;

	public static bool PerformingUnityOutput
	{
		get { return mPerformingUnityOutput; }
	}
}
