// Stand-in for the Unity engine: Application, as a built desktop player.
// - persistentDataPath: $VALVAVIA_PERSISTENT_DATA_PATH if set, else ~/.local/share/ValvaVia
//   (under $XDG_DATA_HOME when set); created on first use.
// - dataPath: the folder of the binaries (so dataPath + "/Resources" is the copied Resources folder);
//   streamingAssetsPath: dataPath + "/StreamingAssets".
// - Quit() ends EngineLoop.Run after the current frame.
// - Debug messages are written to standard output and raised on logMessageReceived(Threaded);
//   logMessageReceived is raised on the frame's thread (messages from other threads wait for the next frame).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace UnityEngine
{
	public class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;

		static readonly object sLogLock = new object();
		static readonly List<KeyValuePair<string[], LogType>> sPendingLogs = new List<KeyValuePair<string[], LogType>>();
		internal static int sMainThreadId = Thread.CurrentThread.ManagedThreadId;

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
				if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}

		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;

		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
		}

		public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("VALVAVIA_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
					if (string.IsNullOrEmpty(dataHome))
						dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
					path = Path.Combine(dataHome, "ValvaVia");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void Quit() { EngineLoop.sQuitRequested = true; }

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		internal static void Write(LogType type, string message, string stackTrace)
		{
			string prefix = type == LogType.Log ? "" : "[" + type + "] ";
			string text = prefix + message;
			if (!string.IsNullOrEmpty(stackTrace)) text += Environment.NewLine + stackTrace;
			lock (sLogLock) Console.Out.WriteLine(text);
			LogCallback threaded = logMessageReceivedThreaded;
			if (threaded != null) threaded(message, stackTrace, type);
			if (Thread.CurrentThread.ManagedThreadId == sMainThreadId)
			{
				LogCallback cb = logMessageReceived;
				if (cb != null) cb(message, stackTrace, type);
			}
			else
			{
				lock (sPendingLogs) sPendingLogs.Add(new KeyValuePair<string[], LogType>(new[] { message, stackTrace }, type));
			}
		}

		// Delivers the messages logged from other threads; called by EngineLoop at each frame.
		internal static void FlushThreadedLogs()
		{
			KeyValuePair<string[], LogType>[] pending;
			lock (sPendingLogs)
			{
				if (sPendingLogs.Count == 0) return;
				pending = sPendingLogs.ToArray();
				sPendingLogs.Clear();
			}
			LogCallback cb = logMessageReceived;
			if (cb == null) return;
			foreach (KeyValuePair<string[], LogType> p in pending) cb(p.Key[0], p.Key[1], p.Value);
		}
	}
}
