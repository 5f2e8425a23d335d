/*
 * Connects FAssert's dialog hooks to functions in the native BXPCorePlugin library. Init must run
 * first: it places this class's methods in FAssert's handler fields. The exception and assert
 * paths convert both strings to Windows line endings before the native call. An exception dialog
 * that returns 0 sends a report, and after that no further exception dialogs are shown. The
 * comments dialog returns UTF-8 JSON whose values are base64-decoded into the out parameters.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

public class FAssertHandler
{
	/// <summary>
	/// Once set, each later ShowExceptionDialog call returns at once; assert and comments dialogs
	/// ignore this flag.
	/// </summary>
	public static bool SuppressDialog;

	[DllImport("BXPCorePlugin")]
	public static extern int BXP_Assert_ShowAssertDialog(string message, string callstack);

	[DllImport("BXPCorePlugin")]
	public static extern int BXP_Assert_ShowExceptionDialog(string message, string callstack);

	[DllImport("BXPCorePlugin")]
	public static extern System.IntPtr BXP_Assert_ShowCommentsDialog(string title, string defaultName, [MarshalAs(UnmanagedType.Bool)] bool canCancel);

	public static void Init()
	{
		// Both exception hooks get an overload of ShowExceptionDialog; the StackTrace one converts
		// the trace to a string and forwards it.
		FAssert.ShowExceptionDialogStackHandler = ShowExceptionDialog;
		FAssert.ShowExceptionDialogHandler = ShowExceptionDialog;
		FAssert.ShowAssertDialogHandler = ShowAssertDialog;
		FAssert.ShowCommentsDialogHandler = ShowCommentsDialog;
	}
	
	public static void ShowExceptionDialog(string message, System.Diagnostics.StackTrace callstack) { ShowExceptionDialog(message, callstack.ToString()); }
	public static void ShowExceptionDialog(string message, string callstackString) 
	{
		if (SuppressDialog)
		{
			return;
		}

		message = FCoreUtil.EnsureWindowsLineEndings(message);
		callstackString = FCoreUtil.EnsureWindowsLineEndings(callstackString);

		// Only a native return value of 0 sends a report; any other value sends nothing.
		if(BXP_Assert_ShowExceptionDialog(message, callstackString) == 0) {
			FAssert.SendReport(message, callstackString, true);
		}
		
		//only allow 1 exception dialog per session
		SuppressDialog = true;
	}

	public static int ShowAssertDialog(string message, string callstackString) 
	{
		message = FCoreUtil.EnsureWindowsLineEndings(message);
		callstackString = FCoreUtil.EnsureWindowsLineEndings(callstackString);
		
		return BXP_Assert_ShowAssertDialog(message, callstackString);
	}
	
	public static bool ShowCommentsDialog(string title, string defaultName, bool canCancel, out string name, out string comments)
	{
		// Outputs start empty, so they stay empty when the JSON does not parse into a dictionary.
		name = "";
		comments = "";

		System.IntPtr result = BXP_Assert_ShowCommentsDialog(title, defaultName, canCancel);
		string strResult = FCoreUtil.MarshalIntPtrToUTF8(result);

		// A null string means no result and gives false; any non-null string gives true, even if
		// parsing then fails.
		if (strResult == null)
		{
			return false;
		}

		var dict = JsonExtensions.dictionaryFromJson(strResult);
		
		if(dict != null)
		{
			name = FCoreUtil.DecodeBase64Utf8(dict.Get("name") as string);
			comments = FCoreUtil.DecodeBase64Utf8(dict.Get("comments") as string);
		}

		return true;
	}
}
