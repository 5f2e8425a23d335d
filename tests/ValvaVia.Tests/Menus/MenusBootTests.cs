using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PlatformTestUtil;

[Collection("Game")]
public class MenusBootTests
{
	// The loading screen's tips. The boot's FTipManager.Init read the shipped Tip.NNNN
	// strings (stopping at the first missing number); the loading screen draws a random one of
	// them, and every one can come up.
	[Fact]
	public void LoadingScreenTipsAreTheShippedTips()
	{
		string[] shipped = { FLoc.GetString("Tip.0000"), FLoc.GetString("Tip.0001") };
		Assert.All(shipped, s => Assert.False(string.IsNullOrEmpty(s)));
		Assert.Equal("", FLoc.GetString("Tip.0002"));

		FTip[] drawn = Enumerable.Range(0, 200).Select(_ => FTipManager.GetRandomTip()).ToArray();

		Assert.All(drawn, t => Assert.NotNull(t));
		Assert.Equal(shipped, drawn.Select(t => t.Details).Distinct().OrderBy(d => d == shipped[0] ? 0 : 1));
		Assert.Equal(new[] { "Tip.0000", "Tip.0001" }, drawn.Select(t => t.Name).Distinct().OrderBy(n => n));
	}

	// The loading screen. While the boot ran behind the licence check, the boot scene's
	// loading screen showed the init percentage rising and a shipped tip. When a listed bundle
	// fails to download during the boot, it shows the error and Retry, which asks for it again.
	[Fact]
	public void LoadingScreenShowsProgressTipAndDownloadRetry()
	{
		List<string> percents = new List<string>();
		foreach (string[] frame in GameFixture.LoadingScreenFrames)
		{
			if (percents.Count == 0 || percents[percents.Count - 1] != frame[0])
			{
				percents.Add(frame[0]);
			}
		}
		Assert.Equal("0%", percents.First());
		Assert.Equal("90%", percents.Last());
		Assert.True(percents.Count > 2, string.Join(",", percents));
		Assert.Equal(percents.OrderBy(p => int.Parse(p.TrimEnd('%'))), percents);
		string[] tips = GameFixture.LoadingScreenFrames.Select(f => f[1]).Where(t => t != "").Distinct().ToArray();
		Assert.NotEmpty(tips);
		Assert.All(tips, t => Assert.Contains(t, new[] { FLoc.GetString("Tip.0000"), FLoc.GetString("Tip.0001") }));

		// Back at FApp.Init's bundle download: init not complete, the HUD not up yet.
		FieldInfo hudInitialized = typeof(FHUD).GetField("mInitialized", BindingFlags.Instance | BindingFlags.NonPublic);
		SetStatic(typeof(FApp), "mInitComplete", false);
		hudInitialized.SetValue(FApp.HUD, false);
		FApp.NeedsBootstrap = true;
		FBootstrap bootstrap = Program.CreateBootstrap();
		try
		{
			using (BundleDownload download = new BundleDownload())
			{
				// Nothing served: the download fails.
				download.Start("PlatformTests/AssetBundles", null);
				Assert.True(StepUntil(() => bootstrap.ErrorPanel.activeInHierarchy), "no download error shown");
				Assert.True(bootstrap.LoadingCanvas.isActiveAndEnabled);
				Assert.Equal("Download failed.", bootstrap.ErrorText.text);
				Assert.Equal("Retry", bootstrap.ErrorButton.GetComponentInChildren<Text>().text);
				Assert.Single(download.Server.Requests);

				bootstrap.ErrorButton.onClick.Invoke();
				Assert.True(StepUntil(() => download.Server.Requests.Count == 2), "Retry sent no request");
				Assert.Equal(download.Server.Requests[0], download.Server.Requests[1]);
			}
		}
		finally
		{
			Object.Destroy(bootstrap.gameObject);
			EngineLoop.Step();
			SetStatic(typeof(FApp), "mInitComplete", true);
			hudInitialized.SetValue(FApp.HUD, true);
			FApp.NeedsBootstrap = false;
		}
	}
}
