using System;
using System.Diagnostics;

/// <summary>
/// Hooks for assert and exception reporting. The dialogs are shown by handlers a platform layer
/// installs (FAssertHandler.Init); without a handler no dialog is shown. Reports go to whoever
/// listens on SendReportEvent.
/// </summary>
public static class FAssert
{
	public delegate bool ShowCommentsDialogDelegate(string title, string defaultName, bool canCancel, out string name, out string comments);

	public static Action<string, StackTrace> ShowExceptionDialogStackHandler;
	public static Action<string, string> ShowExceptionDialogHandler;
	public static Func<string, string, int> ShowAssertDialogHandler;
	public static ShowCommentsDialogDelegate ShowCommentsDialogHandler;

	// message, callstack, isException
	public static event Action<string, string, bool> SendReportEvent;

	public static void ShowExceptionDialog(string message, string callstack)
	{
		if (ShowExceptionDialogHandler != null)
		{
			ShowExceptionDialogHandler(message, callstack);
		}
	}

	/// <summary>
	/// False with empty name and comments when no handler is installed.
	/// </summary>
	public static bool ShowCommentsDialog(string title, string defaultName, bool canCancel, out string name, out string comments)
	{
		if (ShowCommentsDialogHandler != null)
		{
			return ShowCommentsDialogHandler(title, defaultName, canCancel, out name, out comments);
		}
		name = "";
		comments = "";
		return false;
	}

	public static void SendReport(string message, string callstack, bool isException)
	{
		if (SendReportEvent != null)
		{
			SendReportEvent(message, callstack, isException);
		}
	}
}
