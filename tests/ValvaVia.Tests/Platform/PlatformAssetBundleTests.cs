using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static PlatformTestUtil;

// Downloading asset bundles.
[Collection("Game")]
public class PlatformAssetBundleTests
{
	const string cList = "PlatformTests/AssetBundles";
	const string cSha1 = "3c5d162625021ddaa52dfef6b09f92ba052477ba";
	const string cBundleUrlPath = "/StandaloneWindows64/" + cSha1 + "/platformtestbundle";

	/// <summary>
	/// The manager downloads the listed bundle from the configured root URL; the download checks
	/// out and the bundle opens, so the manager keeps it, marks the cached copy verified and finishes
	/// its download phases.
	/// </summary>
	[Fact]
	public void ListedBundleDownloadsAndOpens()
	{
		List<string> events = new List<string>();
		using (BundleDownload download = new BundleDownload())
		{
			download.Server.Serve(cBundleUrlPath, File.ReadAllBytes(Path.Combine(Folder, "Data", "platformtestbundle")));
			download.Start(cList, (name, phase, isBackground, phaseBytes, elapsedSec, bytesDownloaded, transferRate, bundleName, bundleSha1String, bundleBytes, phasePercentComplete, requestURL, requestResponseCode, requestErrorMessage) => events.Add(name));

			Assert.True(StepUntil(() => FAssetBundleManager.IsFinishedDownloading), "download did not finish: " + string.Join(",", events));
			Assert.Contains("ABDownloadRequestIsDone", events);
			Assert.DoesNotContain("ABDownloadError", events);
			Assert.Equal(new[] { cBundleUrlPath.ToLowerInvariant() }, download.Server.Requests.Select(r => r.ToLowerInvariant()));
			Assert.NotNull(FAssetBundleManager.GetBundle("platformtestbundle"));
			Assert.Equal(FCoreUtil.BytesFromHexString(cSha1), File.ReadAllBytes(Path.Combine(download.Cache, "platformtestbundle.hash")));
		}
	}
}
