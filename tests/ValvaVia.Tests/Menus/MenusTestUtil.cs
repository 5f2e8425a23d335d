using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Shared helpers of the menu-page tests: mouse clicks and drags on a node's screen position, key
/// presses, reads of protected fields, waiting for a page to come and go, and a log listener.
/// </summary>
public static class MenusTestUtil
{
	public static T Field<T>(object owner, string name)
	{
		for (Type type = owner is Type t ? t : owner.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
			if (field != null)
			{
				return (T)field.GetValue(owner is Type ? null : owner);
			}
		}
		throw new ArgumentException("No field " + name);
	}

	public static Vector3 ScreenPos(FNode node)
	{
		Vector2 screen = node.LocalToScreen(Vector2.zero);
		return new Vector3(screen.x, screen.y, 0f);
	}

	/// <summary>Runs frames until the node stops moving on screen (a page sliding in).</summary>
	public static Vector3 SettledPos(FNode node)
	{
		Vector3 pos = ScreenPos(node);
		for (int i = 0; i < 120; i++)
		{
			EngineLoop.Step();
			Vector3 now = ScreenPos(node);
			if (now == pos)
			{
				return now;
			}
			pos = now;
		}
		return pos;
	}

	/// <summary>Moves the mouse to the node's centre on screen and clicks the left button there.</summary>
	public static void Click(FNode node)
	{
		Assert.True(node.OnStage, node.Name + " is not on stage");
		Input.SimulateMousePosition(SettledPos(node));
		EngineLoop.Step(2);
		Input.SimulateClick(0);
		EngineLoop.Step(3);
	}

	/// <summary>Presses the left button on the node, moves the mouse by the offset (pixels) and releases.</summary>
	public static void Drag(FNode node, Vector2 by)
	{
		Vector3 start = SettledPos(node);
		Input.SimulateMousePosition(start);
		EngineLoop.Step(2);
		Input.SimulateMouseButtonDown(0);
		EngineLoop.Step(2);
		Input.SimulateMousePosition(start + new Vector3(by.x / 2, by.y / 2, 0));
		EngineLoop.Step(2);
		Input.SimulateMousePosition(start + new Vector3(by.x, by.y, 0));
		EngineLoop.Step(2);
		Input.SimulateMouseButtonUp(0);
		EngineLoop.Step(3);
	}

	public static void Press(KeyCode key)
	{
		Input.SimulateKeyPress(key);
		EngineLoop.Step(3);
	}

	public static bool WaitOnTop(FUIPage page, int frames = 120)
	{
		return EngineLoop.RunUntil(() => FApp.HUD.TopPage == page && page.OnStage && !page.IsTransitioning, frames);
	}

	public static bool WaitGone(FUIPage page, int frames = 240)
	{
		return EngineLoop.RunUntil(() => !FApp.HUD.PageOpen(page) && !page.OnStage, frames);
	}

	/// <summary>
	/// Cleanup for a test's finally: closes dialogs and presses Escape on the pages over the main
	/// menu until it is on top again. It does not assert (so the test's own failure stays the one
	/// reported); a test calls AssertMainMenuOnTop at the end of its own path.
	/// </summary>
	public static void BackToMainMenu()
	{
		EngineLoop.ClearQuitRequest();
		for (int i = 0; i < 10 && FApp.HUD.TopPage != FApp.HUD.PageMainMenu && FApp.HUD.TopPage != null; i++)
		{
			FApp.HUD.CloseOkDialogs();
			FUIPage top = FApp.HUD.TopPage;
			if (top == FApp.HUD.PageMainMenu || top == null) break;
			Futile.ClearFocusNode();
			Input.SimulateKeyPress(KeyCode.Escape);
			if (!EngineLoop.RunUntil(() => !FApp.HUD.PageOpen(top), 120)) FApp.HUD.RemovePage(top);
		}
		EngineLoop.Step(5);
	}

	public static void AssertMainMenuOnTop()
	{
		Assert.True(EngineLoop.RunUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMainMenu && FApp.HUD.PageStack.Count == 1, 300), "main menu not back on top: " + string.Join(",", FApp.HUD.PageStack.ConvertAll(p => p.Name)));
	}

	/// <summary>
	/// Runs frames until the condition holds, for work on other threads (the save files write on a
	/// thread of their own): a frame every millisecond, for at most the given seconds.
	/// </summary>
	public static bool WaitReal(Func<bool> condition, double seconds = 20)
	{
		System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
		while (!condition())
		{
			if (watch.Elapsed.TotalSeconds > seconds) return false;
			System.Threading.Thread.Sleep(1);
			EngineLoop.Step();
		}
		return true;
	}

	/// <summary>Runs frames until the player data has no save pending or running.</summary>
	public static void WaitPlayerDataSaved()
	{
		FPlayerData data = FApp.PlayerData;
		Assert.True(WaitReal(() => !data.NeedSave && !data.QueuedSave && !Field<FSaveFile>(data, "mSaveFile").SaveInProgess), "player data not saved");
	}

	/// <summary>Reads the stored profile the way the boot does, into a new FPlayerData.</summary>
	public static FPlayerData ReadStoredPlayerData()
	{
		WaitPlayerDataSaved();
		FPlayerData stored = new FPlayerData();
		stored.PreLoad();
		stored.Load();
		return stored;
	}

	/// <summary>Collects the log lines written while it is open.</summary>
	public sealed class LogCapture : IDisposable
	{
		public readonly List<string> Lines = new List<string>();

		public LogCapture()
		{
			Application.logMessageReceivedThreaded += OnLog;
		}

		void OnLog(string condition, string stackTrace, LogType type)
		{
			lock (Lines) Lines.Add("[" + type + "] " + condition);
		}

		public bool Has(string part)
		{
			lock (Lines) return Lines.Exists(l => l.Contains(part));
		}

		public void Dispose()
		{
			Application.logMessageReceivedThreaded -= OnLog;
		}
	}
}
