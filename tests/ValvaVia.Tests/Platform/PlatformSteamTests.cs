using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using static PlatformTestUtil;

// The Steam start-up and licence check.
[Collection("Game")]
public class PlatformSteamTests
{
	/// <summary>
	/// FApp's platform step (forced Steam) finds no Steam: it logs the failure and asks the app to
	/// quit, before any Steam holder or user exists.
	/// </summary>
	[Fact]
	public void SteamLicenceCheckLogsFailureAndQuits()
	{
		IPlatform platformBefore = FApp.Platform;
		IPlatformAchievementManager achievementsBefore = FAchievementManager.PlatformManager;
		List<string> errors = new List<string>();
		Action<string, bool> onError = (text, unityLog) => errors.Add(text);
		FLog.ErrorEvent += onError;
		try
		{
			Assert.False(EngineLoop.QuitRequested);

			CallStatic(typeof(FApp), "PlatformSpecificInit");

			Assert.Contains(errors, e => e.StartsWith("Steam failure"));
			Assert.True(EngineLoop.QuitRequested);
			Assert.Null(GameObject.Find("SteamHolder"));
			Assert.Null(FApp.Platform.GetCurrentUserAsync().Result);
		}
		finally
		{
			FLog.ErrorEvent -= onError;
			FApp.Platform = platformBefore;
			FAchievementManager.PlatformManager = achievementsBefore;
			EngineLoop.ClearQuitRequest();
		}
		Assert.True(EngineLoop.RunUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMainMenu, 10));
	}
}

public class PlatformHostTests
{
	/// <summary>
	/// The built start (host) boots, stops at the Steam licence check with the failure in its
	/// output, and exits by itself with no exception: the game's log file is written and closed and
	/// no crash report is left.
	/// </summary>
	[Fact]
	public void HostStopsAtSteamLicenceCheck()
	{
		string hostDll = Path.Combine(AppContext.BaseDirectory, "ValvaVia.Host.dll");
		Assert.True(File.Exists(hostDll), "ValvaVia.Host.dll is not beside the tests (the test project references host/Host.csproj)");
		string dataPath = Path.Combine(Path.GetTempPath(), "valvavia-host-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		try
		{
			ProcessStartInfo start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
			start.ArgumentList.Add(hostDll);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			start.Environment["VALVAVIA_PERSISTENT_DATA_PATH"] = dataPath;
			start.Environment.Remove("VALVAVIA_RESOURCES");
			using (Process host = Process.Start(start))
			{
				Task<string> output = host.StandardOutput.ReadToEndAsync();
				Task<string> errorOutput = host.StandardError.ReadToEndAsync();
				bool exited = host.WaitForExit(60000);
				if (!exited)
				{
					host.Kill(true);
				}
				Assert.True(exited, "the host did not exit");
				Assert.Contains("Steam failure", output.Result + errorOutput.Result);
				Assert.DoesNotContain("[Exception]", output.Result + errorOutput.Result);
				Assert.Equal(0, host.ExitCode);
				Assert.Contains("Steam failure", File.ReadAllText(Path.Combine(dataPath, "Fate.txt")));
				Assert.False(File.Exists(Path.Combine(dataPath, "CrashReport.txt")), "the start left a crash report");
			}
		}
		finally
		{
			try { Directory.Delete(dataPath, true); } catch (IOException) { }
		}
	}
}
