// Stand-in for the Unity engine: Debug. Messages are written to standard output (prefixed by their
// kind when not a plain log) and raised on Application.logMessageReceived(Threaded).
using System;

namespace UnityEngine
{
	public class Debug
	{
		public static void Log(object message) { Application.Write(LogType.Log, ToText(message), ""); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Application.Write(LogType.Warning, ToText(message), ""); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Application.Write(LogType.Error, ToText(message), ""); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }

		public static void LogException(Exception exception)
		{
			Application.Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "");
		}

		static string ToText(object message) { return message == null ? "Null" : message.ToString(); }
	}
}
