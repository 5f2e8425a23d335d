using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static PlatformTestUtil;

// Job 71: downloading asset bundles.
[Collection("Game")]
public class PlatformAssetBundleTests
{
	const string cList = "PlatformTests/AssetBundles";
	const string cBundleUrlPath = "/StandaloneWindows64/3c5d162625021ddaa52dfef6b09f92ba052477ba/platformtestbundle";

	/// <summary>
	/// The manager downloads the listed bundle from the configured root URL; the download checks
	/// out but the bundle does not load (the engine stand-in loads none), so the manager ends in
	/// its error state. RetryDownload starts the download again, which fails the same way.
	/// </summary>
	[Fact]
	public void BundleThatDoesNotLoadEndsInErrorAndRetryDownloadsAgain()
	{
		FieldInfo[] fields = typeof(FAssetBundleManager).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		Dictionary<FieldInfo, object> before = fields.ToDictionary(f => f, f => f.GetValue(null));
		Dictionary<FieldInfo, Hashtable> tablesBefore = fields.Where(f => f.GetValue(null) is IDictionary).ToDictionary(f => f, f => new Hashtable((IDictionary)f.GetValue(null)));
		string rootUrlBefore = FConfigCore.AssetBundleRootURL;
		string cache = Path.Combine(FUtil.PersistentDataPath, "AssetBundleCache");
		List<string> events = new List<string>();
		GameObject runner = new GameObject("PlatformTestBundleRunner");
		using (LoopbackHttpServer server = new LoopbackHttpServer())
		{
			try
			{
				server.Serve(cBundleUrlPath, File.ReadAllBytes(Path.Combine(Folder, "Data", "platformtestbundle")));
				FConfigCore.AssetBundleRootURL = server.RootUrl;
				FAssetBundleManager.LogAssetBundleEventDelegate log = (name, phase, isBackground, phaseBytes, elapsedSec, bytesDownloaded, transferRate, bundleName, bundleSha1String, bundleBytes, phasePercentComplete, requestURL, requestResponseCode, requestErrorMessage) => events.Add(name);
				// The manager's state at the game's start, before its one Init.
				SetStatic(typeof(FAssetBundleManager), "mState", FAssetBundleManager.States.NeedToDownload);
				SetStatic(typeof(FAssetBundleManager), "mLoadPhase", 0);
				runner.AddComponent<GameFixture.Runner>().StartCoroutine(FAssetBundleManager.Init(cList, log));

				Assert.True(StepUntil(() => events.Contains("ABDownloadError")), "no download error: " + string.Join(",", events));
				Assert.True(FAssetBundleManager.IsDownloadError);
				Assert.Contains("ABDownloadRequestIsDone", events);
				Assert.Equal(new[] { cBundleUrlPath.ToLowerInvariant() }, server.Requests.Select(r => r.ToLowerInvariant()));
				Assert.True(File.Exists(Path.Combine(cache, "platformtestbundle")));

				FAssetBundleManager.RetryDownload();
				Assert.True(StepUntil(() => events.Count(e => e == "ABDownloadError") == 2), "no second download: " + string.Join(",", events));
				Assert.Equal(2, server.Requests.Count);
				Assert.True(FAssetBundleManager.IsDownloadError);
				Assert.False(FAssetBundleManager.IsFinishedDownloading);
			}
			finally
			{
				UnityEngine.Object.Destroy(runner);
				UnityEngine.Object.Destroy(((FAssetBundleManager)GetStatic(typeof(FAssetBundleManager), "mInstance")).gameObject);
				EngineLoop.Step();
				foreach (FieldInfo field in fields)
				{
					IDictionary table = before[field] as IDictionary;
					if (table != null)
					{
						table.Clear();
						foreach (DictionaryEntry entry in tablesBefore[field])
						{
							table.Add(entry.Key, entry.Value);
						}
					}
					else if (!field.IsInitOnly && !field.IsLiteral)
					{
						field.SetValue(null, before[field]);
					}
				}
				FConfigCore.AssetBundleRootURL = rootUrlBefore;
				try { Directory.Delete(cache, true); } catch (IOException) { }
			}
		}
	}
}
