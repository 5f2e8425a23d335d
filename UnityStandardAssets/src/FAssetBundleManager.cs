/// <summary>
/// Downloads, verifies and loads the game's asset bundles, then serves assets and scenes from
/// Resources or from those bundles. Init reads a bundle list from XML and fills the static lookup
/// tables. It then repeats Preload(0) and Load(0) until phase 0 completes, waiting on RetryDownload
/// after each failure, and finally runs BackgroundDownload for the remaining phases. Preload hashes
/// local files to decide what must be fetched and adds their sizes to the byte counters. Load
/// fetches, hash-checks and loads each missing bundle, updating the same counters and mState. All
/// state is static; the component instance exists only to host the coroutines.
/// </summary>
public class FAssetBundleManager : UnityEngine.MonoBehaviour
{
	public enum States
	{
		NeedToDownload,
		Downloading,
		ErrorDownloading,
		DownloadComplete
	}

	/// <summary>
	/// Every argument after the event name is optional, so each call site fills only the fields
	/// that fit its event; for example "ABAutoRetry" is raised with the name alone.
	/// </summary>
	public delegate void LogAssetBundleEventDelegate(string clientActionName, int? phase = null, bool? isBackground = null, long? phaseBytes = null, double? elapsedSec = null, long? bytesDownloaded = null, double? transferRate = null, string bundleName = null, string bundleSha1String = null, long? bundleBytes = null, float? phasePercentComplete = null, string requestURL = null, int? requestResponseCode = null, string requestErrorMessage = null);

	/// <summary>
	/// Created by Init on a DontDestroyOnLoad object; every StartCoroutine call in the static
	/// methods goes through it, so Init must run before Preload, Load or BackgroundDownload.
	/// </summary>
	protected static FAssetBundleManager mInstance;

	/// <summary>
	/// Keyed by bundle Name; Init keeps the first entry for a repeated name and skips the later
	/// ones.
	/// </summary>
	public static System.Collections.Generic.Dictionary<string, FAssetBundleEntry> mBundleEntries;

	/// <summary>
	/// Handed to each LoadBundleFromLocalFile call, which fills it; GetAssetFromBundleOnly and
	/// GetAllFromBundleOnly read loaded bundles from it by lowercased asset path.
	/// </summary>
	public static System.Collections.Generic.Dictionary<string, UnityEngine.AssetBundle> mAssetPathToBundleMap;

	/// <summary>
	/// Stripped asset path (lowercase, "assets/" removed, no extension) to owning entry;
	/// UpdatePathToBundleMap rebuilds it from each entry's mStrippedNames.
	/// </summary>
	public static System.Collections.Generic.Dictionary<string, FAssetBundleEntry> mAssetPathToBundleEntry;

	/// <summary>
	/// Several lowercased spellings of a scene path, all mapping to the scene's file name, which
	/// GetCanonicalSceneName returns.
	/// </summary>
	public static System.Collections.Generic.Dictionary<string, string> mSceneNameMap;

	public static System.Collections.Generic.Dictionary<string, FAssetBundleEntry> mCanonicalSceneToBundle;

	protected static string mFilename;

	protected static bool mRetryDownload;

	protected static bool mUseStreamingAssets;

	/// <summary>
	/// The request in flight inside Load; BytesDownloaded adds its partial progress, and Load
	/// clears it once the request ends so those bytes are not counted twice.
	/// </summary>
	protected static FDownloadRequest mCurrentDownload;

	/// <summary>
	/// Bundle-name prefixes whose entries get DontPreload; empty unless FConfigCore.AbDelayLoad is
	/// set when Init runs.
	/// </summary>
	public static string[] AssetsToNotPreload;

	/// <summary>
	/// CanStartMap treats index i of this array as playable once mLoadPhase is above i;
	/// BackgroundDownload derives its phase list from the array's length.
	/// </summary>
	public static string[] FTUEMaps;

	protected static bool mBackgroundDownloadMode;

	/// <summary>
	/// Fraction of the bar already shown before the current attempt; BackgroundDownload raises it
	/// after a failure so the bar does not jump back when the counters reset.
	/// </summary>
	protected static float mBackgroundDownloadBaseProgress;

	/// <summary>
	/// Seconds to wait before a background retry; doubled after each failure while under 30 (1, 2,
	/// 4, 8, 16, 32) and reset to 1 by Load after any bundle downloads successfully.
	/// </summary>
	protected static float mDownloadRetryTimeout;

	/// <summary>
	/// Set by Load to the phase it is working on; -1 marks the last phase, and
	/// IsFinishedDownloading needs it together with DownloadComplete.
	/// </summary>
	protected static int mLoadPhase;

	/// <summary>
	/// Bytes that Preload found missing for each phase; GetPhaseDownloadedPercent sums these for
	/// phases 0 up to the requested one.
	/// </summary>
	protected static System.Collections.Generic.Dictionary<int, long> mBytesToDownloadPerPhase;

	public static System.Action<int> OnDownloadPhaseComplete;

	private static bool Android4x;

	protected static States mState;

	protected static bool mIntrospectingBundles;

	protected static long mBytesToDownload;

	protected static long mBytesDownloaded;

	protected static long mCurrentDownloadSize;

	protected static string mRootURL;

	public static LogAssetBundleEventDelegate OnLogAssetBundleEvent;

	public static States State
	{
		get
		{
			return mState;
		}
	}

	public static bool IsDownloading
	{
		get
		{
			if (mState == States.Downloading)
			{
				return !mBackgroundDownloadMode;
			}
			return false;
		}
	}

	/// <summary>
	/// Also true while waiting in NeedToDownload, because BackgroundDownload resets the state to
	/// NeedToDownload before each phase and after each retry.
	/// </summary>
	public static bool IsBackgroundDownloading
	{
		get
		{
			if (mState == States.Downloading && mBackgroundDownloadMode)
			{
				return true;
			}
			if (mState == States.NeedToDownload && mBackgroundDownloadMode)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// DownloadComplete alone is not enough, since Load sets it after every phase; only completion
	/// of phase -1 counts as finished.
	/// </summary>
	public static bool IsFinishedDownloading
	{
		get
		{
			if (mState == States.DownloadComplete)
			{
				return mLoadPhase == -1;
			}
			return false;
		}
	}

	public static bool IsDownloadError
	{
		get
		{
			return mState == States.ErrorDownloading;
		}
	}

	public static bool IntrospectingBundles
	{
		get
		{
			return mIntrospectingBundles;
		}
	}

	/// <summary>
	/// A zero total reads as 100%, so an empty download or the time before Preload counts anything
	/// shows as done.
	/// </summary>
	public static float DownloadPercent
	{
		get
		{
			if (BytesToDownload == 0L)
			{
				return 1f;
			}
			return (float)BytesDownloaded / (float)BytesToDownload;
		}
	}

	/// <summary>
	/// Maps DownloadPercent into the part of the bar not yet covered; with a base of 0.4 and
	/// DownloadPercent 0.5 the result is 0.4 + 0.6 × 0.5 = 0.7.
	/// </summary>
	public static float BackgroundDownloadPercent
	{
		get
		{
			return mBackgroundDownloadBaseProgress + (1f - mBackgroundDownloadBaseProgress) * DownloadPercent;
		}
	}

	public static long BytesToDownload
	{
		get
		{
			return mBytesToDownload;
		}
	}

	public static long BytesDownloaded
	{
		get
		{
			long total = mBytesDownloaded;
			// Partial bytes of the running request are added only while it reports a non-negative
			// InstanceID.
			if (mCurrentDownload != null && mCurrentDownload.InstanceID >= 0)
			{
				total += mCurrentDownload.DownloadedBytes;
			}
			return total;
		}
	}

	public static long CurrentDownloadSize
	{
		get
		{
			return mCurrentDownloadSize;
		}
	}

	/// <summary>
	/// Fills every table with an empty collection so lookups work before Init; the state starts at
	/// NeedToDownload.
	/// </summary>
	static FAssetBundleManager()
	{
		mBundleEntries = new System.Collections.Generic.Dictionary<string, FAssetBundleEntry>();
		mAssetPathToBundleMap = new System.Collections.Generic.Dictionary<string, UnityEngine.AssetBundle>();
		mAssetPathToBundleEntry = new System.Collections.Generic.Dictionary<string, FAssetBundleEntry>();
		mSceneNameMap = new System.Collections.Generic.Dictionary<string, string>();
		mCanonicalSceneToBundle = new System.Collections.Generic.Dictionary<string, FAssetBundleEntry>();
		AssetsToNotPreload = new string[0];
		FTUEMaps = new string[3] { "MapStoryFTUE001", "MapStoryFTUE002", "MapStoryFTUE003" };
		mBytesToDownloadPerPhase = new System.Collections.Generic.Dictionary<int, long>();
		Android4x = false;
		mState = States.NeedToDownload;
		OnLogAssetBundleEvent = null;
	}

	/// <summary>
	/// Coroutine; the caller must run it through StartCoroutine. It ends after phase 0 when
	/// background downloads are on, or after all phases when they are off.
	/// </summary>
	public static System.Collections.IEnumerator Init(string filename, LogAssetBundleEventDelegate onLogAssetBundleEvent)
	{
		mBackgroundDownloadMode = false;
		if (FConfigCore.AbDelayLoad)
		{
			AssetsToNotPreload = new string[4] { "prefabs/units/", "phase02/prefabs/units/", "scenes", "fx" };
		}
		Android4x = IsAndroid4x();
		// Static methods cannot start coroutines themselves, so a persistent GameObject carries a
		// component to host them across scene loads.
		UnityEngine.GameObject gameObject = new UnityEngine.GameObject("zzzAssetBundleManager");
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
		mInstance = gameObject.AddComponent<FAssetBundleManager>();
		mFilename = filename;
		OnLogAssetBundleEvent = onLogAssetBundleEvent;
		// The root URL is taken from the text resource, falls back to a built-in default, and is
		// then overridden by FConfigCore.AssetBundleRootURL when that is non-empty.
		UnityEngine.TextAsset textAsset = (UnityEngine.TextAsset)UnityEngine.Resources.Load("Data/AssetBundleRootURL", typeof(UnityEngine.TextAsset));
		if (textAsset != null)
		{
			mRootURL = textAsset.text.Trim();
		}
		else
		{
			mRootURL = "http://localhost:7888/";
		}
		if (!string.IsNullOrEmpty(FConfigCore.AssetBundleRootURL))
		{
			mRootURL = FConfigCore.AssetBundleRootURL;
		}
		System.Xml.XmlElement bundlesXmlElement = FUtil.LoadXmlAsset(mFilename);
		// Without a bundle list nothing can be downloaded, so the manager goes straight to the
		// finished state (DownloadComplete with phase -1), and every map passes CanStartMap.
		if (bundlesXmlElement == null)
		{
			mState = States.DownloadComplete;
			mLoadPhase = -1;
			yield break;
		}
		if (FConfigCore.IgnoreStreamingAssetBundles)
		{
			mUseStreamingAssets = false;
		}
		else
		{
			mUseStreamingAssets = bundlesXmlElement.GetAttrib("UseStreamingAssets", mUseStreamingAssets);
		}
		foreach (System.Xml.XmlElement bundleElement in bundlesXmlElement.Elements())
		{
			FAssetBundleEntry fAssetBundleEntry = new FAssetBundleEntry();
			fAssetBundleEntry.Name = bundleElement.GetAttrib("Name");
			// Entries with no name, a name already seen, a missing or unparseable SHA1, or a
			// missing or negative Size are dropped without any error.
			if (string.IsNullOrEmpty(fAssetBundleEntry.Name) || mBundleEntries.Get(fAssetBundleEntry.Name) != null)
			{
				continue;
			}
			string sha1Text = bundleElement.GetAttrib("SHA1");
			if (string.IsNullOrEmpty(sha1Text))
			{
				continue;
			}
			fAssetBundleEntry.Sha1 = FCoreUtil.BytesFromHexString(sha1Text);
			if (fAssetBundleEntry.Sha1 == null)
			{
				continue;
			}
			fAssetBundleEntry.FileSize = bundleElement.GetAttrib("Size", -1L);
			if (fAssetBundleEntry.FileSize < 0)
			{
				continue;
			}
			// Entries without a Phase attribute get -1 and are handled in the final background
			// phase.
			fAssetBundleEntry.Phase = bundleElement.GetAttrib("Phase", -1);
			fAssetBundleEntry.AlwaysStream = bundleElement.GetAttrib("AlwaysStream", false);
			fAssetBundleEntry.LocalFilename = System.IO.Path.Combine(FUtil.PersistentDataPath, "AssetBundleCache/" + fAssetBundleEntry.Name);
			// The hash is part of the path, so every bundle hash gets its own URL.
			fAssetBundleEntry.Url = mRootURL + GetPlatformString() + "/" + fAssetBundleEntry.Sha1String + "/" + fAssetBundleEntry.Name;
			mBundleEntries[fAssetBundleEntry.Name] = fAssetBundleEntry;
			for (int i = 0; i < AssetsToNotPreload.Length; i++)
			{
				if (fAssetBundleEntry.Name.StartsWith(AssetsToNotPreload[i]))
				{
					fAssetBundleEntry.DontPreload = true;
				}
			}
			foreach (System.Xml.XmlElement assetElement in bundleElement.Elements())
			{
				string assetPath = assetElement.GetAttrib("p");
				// Scene assets get three lookup keys in mSceneNameMap: the lowercased full path, a
				// lowercased form without extension passed through RemovePrefix("assets/"), and
				// the last segment of that form. For "Assets/Levels/Cave.unity" the first key is
				// "assets/levels/cave.unity", and every key maps to "Cave".
				if (assetPath.EndsWith(".unity"))
				{
					string scenePath = assetPath;
					string sceneName = System.IO.Path.GetFileNameWithoutExtension(scenePath);
					mSceneNameMap[scenePath.ToLowerInvariant()] = sceneName;
					string strippedScenePath = System.IO.Path.ChangeExtension(scenePath.ToLowerInvariant(), null).RemovePrefix("assets/");
					mSceneNameMap[strippedScenePath] = sceneName;
					string shortSceneName = System.IO.Path.GetFileName(strippedScenePath);
					// The short key is kept for the first scene that claims it, whereas the longer
					// keys are overwritten by later entries.
					if (mSceneNameMap.Get(shortSceneName) == null)
					{
						mSceneNameMap[shortSceneName] = sceneName;
					}
					mCanonicalSceneToBundle[sceneName] = fAssetBundleEntry;
				}
				// Builds the stripped key used by the asset lookups: "Assets/Prefabs/Hero.prefab"
				// becomes "prefabs/hero". Replace removes "assets/" wherever it occurs, not only
				// at the start.
				assetPath = assetPath.ToLower();
				assetPath = assetPath.Replace("assets/", "");
				assetPath = System.IO.Path.ChangeExtension(assetPath, null);
				fAssetBundleEntry.mStrippedNames.Add(assetPath);
				mAssetPathToBundleEntry[assetPath] = fAssetBundleEntry;
			}
		}
		// Retry loop for the first phase: the counters are reset, everything is hashed and fetched
		// again, and after a failure the loop waits until RetryDownload sets mRetryDownload.
		while (mState != States.DownloadComplete)
		{
			mBytesDownloaded = 0L;
			mBytesToDownload = 0L;
			yield return mInstance.StartCoroutine(Preload(0));
			yield return mInstance.StartCoroutine(Load(0));
			while (mState != States.DownloadComplete && !mRetryDownload)
			{
				yield return null;
			}
			if (mState != States.DownloadComplete && mRetryDownload)
			{
				OnLogAssetBundleEvent?.Invoke("ABAutoRetry");
			}
			mRetryDownload = false;
		}
		// When background downloads are on, the remaining phases run detached and Init returns
		// now; otherwise Init waits for all of them.
		if (FConfigCore.BackgroundDownloads)
		{
			mInstance.StartCoroutine(BackgroundDownload());
		}
		else
		{
			yield return mInstance.StartCoroutine(BackgroundDownload());
		}
	}

	/// <summary>
	/// For example, with mLoadPhase at 2 only the first two FTUE maps pass; a negative phase allows
	/// all three FTUE maps, and a finished download allows any map.
	/// </summary>
	public static bool CanStartMap(string mapName)
	{
		if (IsFinishedDownloading)
		{
			return true;
		}
		int mapCount = mLoadPhase;
		if (mapCount < 0)
		{
			mapCount = FTUEMaps.Length;
		}
		for (int i = 0; i < mapCount; i++)
		{
			if (mapName == FTUEMaps[i])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Negative phases report the overall background bar, and earlier phases report 100%. For the
	/// current phase the downloaded bytes are divided by the bytes counted for phases 0 through
	/// this phase, and the result is capped at 0.99. A zero total gives NaN or infinity, and both
	/// also come out as 0.99.
	/// </summary>
	public static float GetPhaseDownloadedPercent(int phase)
	{
		if (phase < 0)
		{
			return BackgroundDownloadPercent;
		}
		if (phase < mLoadPhase)
		{
			return 1f;
		}
		if (mLoadPhase < 0)
		{
			return 1f;
		}
		long totalBytes = 0L;
		foreach (System.Collections.Generic.KeyValuePair<int, long> item in mBytesToDownloadPerPhase)
		{
			if (item.Key >= 0 && item.Key <= phase)
			{
				totalBytes += item.Value;
			}
		}
		float percent = (float)mBytesDownloaded / (float)totalBytes;
		return (!(percent < 0.99f)) ? 0.99f : percent;
	}

	/// <summary>
	/// Negative phases report the running overall total, and phases never preloaded report 0.
	/// </summary>
	public static long GetPhaseBytesToDownload(int phase)
	{
		if (phase < 0)
		{
			return BytesToDownload;
		}
		if (!mBytesToDownloadPerPhase.TryGetValue(phase, out var value))
		{
			value = 0L;
		}
		return value;
	}

	/// <summary>
	/// Works through phases 1 up to FTUEMaps.Length-1 and then -1; with three FTUE maps that is 1,
	/// 2, -1. Each pass first preloads every remaining phase to size the work, then loads them in
	/// order. On a failure it backs off and starts a new pass with the phases not yet done.
	/// </summary>
	public static System.Collections.IEnumerator BackgroundDownload()
	{
		mBackgroundDownloadMode = true;
		mState = States.NeedToDownload;
		mBackgroundDownloadBaseProgress = 0f;
		mBytesToDownloadPerPhase.Clear();
		mDownloadRetryTimeout = 1f;
		System.Collections.Generic.List<int> remainingPhases = new System.Collections.Generic.List<int>();
		for (int i = 1; i < FTUEMaps.Length; i++)
		{
			remainingPhases.Add(i);
		}
		remainingPhases.Add(-1);
		while (!IsFinishedDownloading)
		{
			System.Collections.Generic.List<int> workingPhases = new System.Collections.Generic.List<int>(remainingPhases);
			mBytesDownloaded = 0L;
			// Holding the total at 1 while preloading keeps DownloadPercent from reporting 100%
			// before any sizes are counted; the extra byte is removed once introspection ends.
			mBytesToDownload = 1L;
			mIntrospectingBundles = true;
			for (int k = 0; k < workingPhases.Count; k++)
			{
				yield return mInstance.StartCoroutine(Preload(workingPhases[k]));
			}
			mIntrospectingBundles = false;
			mBytesToDownload--;
			for (int j = 0; j < workingPhases.Count; j++)
			{
				// Load leaves DownloadComplete after each phase, so the state is reset first;
				// otherwise IsDownloading-style checks would treat the next phase as done.
				mState = States.NeedToDownload;
				yield return mInstance.StartCoroutine(Load(workingPhases[j]));
				if (IsDownloadError)
				{
					mBackgroundDownloadBaseProgress = BackgroundDownloadPercent;
					if (OnLogAssetBundleEvent != null)
					{
						int failedPhase = workingPhases[j];
						OnLogAssetBundleEvent("ABManualRetry", failedPhase, mBackgroundDownloadMode, GetPhaseBytesToDownload(failedPhase), null, mBytesDownloaded, null, null, null, null, GetPhaseDownloadedPercent(failedPhase));
					}
					yield return new UnityEngine.WaitForSecondsRealtime(mDownloadRetryTimeout);
					if (mDownloadRetryTimeout < 30f)
					{
						mDownloadRetryTimeout *= 2f;
					}
					break;
				}
				OnDownloadPhaseComplete?.Invoke(workingPhases[j]);
				// Phases finish in list order, so the completed phase is always at index 0;
				// removing it leaves only unfinished phases for the next pass.
				remainingPhases.RemoveAt(0);
			}
		}
	}

	/// <summary>
	/// Runs LoadExistingHashIfPossible for each entry of the phase on the work queue rather than on
	/// the main thread, and resumes when that work ends.
	/// </summary>
	public static System.Collections.IEnumerator GetExistingHashes(int phase)
	{
		yield return new FWaitForWorkQueueItem(delegate
		{
			foreach (FAssetBundleEntry value in mBundleEntries.Values)
			{
				if (value.Phase == phase)
				{
					value.LoadExistingHashIfPossible();
				}
			}
		});
	}

	/// <summary>
	/// Decides for each entry whether it can be used locally or must be downloaded. Its byte count
	/// goes to the overall total and to mBytesToDownloadPerPhase[phase], and any missing bundle
	/// sets the state to Downloading. Without FConfigCore.BackgroundDownloads there is no phase
	/// filter, so every entry is checked.
	/// </summary>
	public static System.Collections.IEnumerator Preload(int phase)
	{
		System.DateTime startTimeUTC = System.DateTime.UtcNow;
		OnLogAssetBundleEvent?.Invoke("ABPreloadBegin", phase, mBackgroundDownloadMode);
		if (!mUseStreamingAssets)
		{
			yield return mInstance.StartCoroutine(GetExistingHashes(phase));
		}
		long phaseBytes = 0L;
		System.DateTime frameStartTime = System.DateTime.UtcNow;
		// Budget of 1/60 s; once a frame's share of work passes it, the loop yields so hashing
		// many bundles does not freeze rendering.
		float timePerFrame = 0.016666668f;
		foreach (FAssetBundleEntry entry in mBundleEntries.Values)
		{
			if (FConfigCore.BackgroundDownloads && entry.Phase != phase)
			{
				continue;
			}
			System.TimeSpan timeSpan = System.DateTime.UtcNow - frameStartTime;
			if (timeSpan.TotalSeconds > (double)timePerFrame)
			{
				yield return null;
				frameStartTime = System.DateTime.UtcNow;
			}
			byte[] newHash = entry.ExistingFileSha1;
			// Entries whose bundle is already loaded cost nothing and are skipped.
			if (!(entry.Bundle != null))
			{
				bool loadedFromStreamingAssets = false;
				bool isSame = false;
				if (mUseStreamingAssets || entry.AlwaysStream)
				{
					string streamingPath = UnityEngine.Application.streamingAssetsPath + "/AssetBundles/" + entry.Name;
					string localFilename = entry.LocalFilename;
					// LoadBundleFromLocalFile reads entry.LocalFilename, so the streaming path is
					// swapped in for the attempt and the cache path is put back if it fails.
					entry.LocalFilename = streamingPath;
					if (entry.LoadBundleFromLocalFile(mAssetPathToBundleMap, mSceneNameMap, forceLoad: true, allowCache: false, localFilename))
					{
						loadedFromStreamingAssets = true;
						isSame = true;
					}
					else
					{
						entry.LocalFilename = localFilename;
					}
				}
				if (!loadedFromStreamingAssets)
				{
					if (newHash == null)
					{
						try
						{
							newHash = FCoreUtil.SHA1HashFile(entry.LocalFilename);
						}
						catch (System.Exception ex)
						{
							// A missing file or directory leaves the hash null, so the bundle
							// counts as needing a download; any other read error skips the entry
							// for this pass.
							if (!(ex is System.IO.FileNotFoundException) && !(ex is System.IO.DirectoryNotFoundException))
							{
								continue;
							}
						}
					}
					isSame = ((newHash != null) ? FCoreUtil.CompareByteArrays(entry.Sha1, newHash) : false);
				}
				if (!isSame)
				{
					mBytesToDownload += entry.FileSize;
					phaseBytes += entry.FileSize;
					mState = States.Downloading;
					// The saved hash no longer matches, so it is deleted to stop it from being
					// taken as proof of a good file later.
					if (System.IO.File.Exists(entry.HashFilename))
					{
						try
						{
							System.IO.File.Delete(entry.HashFilename);
						}
						catch (System.Exception)
						{
						}
					}
				}
				else
				{
					if (loadedFromStreamingAssets)
					{
						continue;
					}
					// In the final phase, verified bundles are only flagged DelayLoading unless
					// PreloadAllBundles is set; LoadDelayLoadingAssetBundles loads them later.
					if (phase == -1 && !FConfigCore.PreloadAllBundles)
					{
						entry.DelayLoading = true;
						continue;
					}
					if (FConfigCore.QueuePreloadAssetBundle)
					{
						FAssetPreloader.QueuePreloadAssetBundle(entry);
						// Polls the preloader every 0.1 s and resumes only when its queue is
						// empty, so queued bundles load one batch at a time.
						while (FAssetPreloader.GetQueueLength() > 0)
						{
							yield return new UnityEngine.WaitForSeconds(0.1f);
							FAssetPreloader.UpdateQueue();
						}
					}
					else if (entry.LoadBundleFromLocalFile(mAssetPathToBundleMap, mSceneNameMap, forceLoad: false, allowCache: false, ""))
					{
						continue;
					}
				}
			}
		}
		if (mBytesToDownloadPerPhase.ContainsKey(phase))
		{
			mBytesToDownloadPerPhase[phase] = phaseBytes;
		}
		else
		{
			mBytesToDownloadPerPhase.Add(phase, phaseBytes);
		}
		System.DateTime utcNow = System.DateTime.UtcNow;
		if (OnLogAssetBundleEvent != null)
		{
			System.TimeSpan timeSpan2 = utcNow - startTimeUTC;
			double elapsedSec = System.Math.Max(0.0, timeSpan2.TotalSeconds);
			OnLogAssetBundleEvent("ABPreloadEnd", phase, mBackgroundDownloadMode, phaseBytes, elapsedSec);
		}
	}

	/// <summary>
	/// Downloads every entry still missing (filtered by phase when background downloads are on) one
	/// at a time, hash-checks and loads it. It sets DownloadComplete when all succeed. On the first
	/// failure it sets ErrorDownloading and returns, and later entries are left for the retry.
	/// </summary>
	public static System.Collections.IEnumerator Load(int phase)
	{
		System.DateTime logRegionStartTimeUTC = System.DateTime.UtcNow;
		if (OnLogAssetBundleEvent != null)
		{
			if (!mBytesToDownloadPerPhase.TryGetValue(phase, out var phaseBytes))
			{
				phaseBytes = 0L;
			}
			OnLogAssetBundleEvent("ABLoadBegin", phase, mBackgroundDownloadMode, phaseBytes, null, mBytesDownloaded, null, null, null, null, GetPhaseDownloadedPercent(phase));
		}
		mLoadPhase = phase;
		foreach (FAssetBundleEntry entry in mBundleEntries.Values)
		{
			if (entry.Bundle != null || entry.FileDownloaded)
			{
				continue;
			}
			// A bundle that was delayed but whose saved hash was found this session is already on
			// disk, so it is marked downloaded without fetching it.
			if (entry.DelayLoading && entry.ExistingHashFoundThisSession)
			{
				entry.FileDownloaded = true;
				continue;
			}
			if (FConfigCore.BackgroundDownloads && entry.Phase != phase)
			{
				continue;
			}
			if (entry.mBundleRequest != null)
			{
				continue;
			}
			string directoryName = System.IO.Path.GetDirectoryName(entry.LocalFilename);
			try
			{
				// Walks up the cache folder's parents and deletes any plain file sitting where a
				// directory is needed, since CreateDirectory cannot create a folder over a file;
				// errors here are ignored and show up later as a failed download.
				for (string path = directoryName; !string.IsNullOrEmpty(path); path = System.IO.Path.GetDirectoryName(path))
				{
					if (System.IO.File.Exists(path))
					{
						System.IO.File.Delete(path);
					}
				}
				System.IO.Directory.CreateDirectory(directoryName);
			}
			catch (System.Exception)
			{
			}
			System.DateTime bundleStartDownloadTimeUTC = System.DateTime.UtcNow;
			if (Android4x)
			{
				entry.Url = entry.Url.Replace("https:", "http:");
			}
			FDownloadRequest request = new FDownloadRequest(entry.Url, entry.LocalFilename);
			if (OnLogAssetBundleEvent != null)
			{
				OnLogAssetBundleEvent("ABDownloadRequestStart", phase, mBackgroundDownloadMode, GetPhaseBytesToDownload(phase), null, null, null, entry.Name, entry.Sha1String, entry.FileSize, GetPhaseDownloadedPercent(phase), request.Url);
			}
			request.Start();
			mCurrentDownloadSize = 0L;
			mCurrentDownload = request;
			mCurrentDownloadSize = entry.FileSize;
			System.DateTime progressCheckTimeUTC = System.DateTime.UtcNow;
			int lastDownloadedBytes = 0;
			int stalledSeconds = 0;
			while (!request.IsDone)
			{
				if (request.WasAborted)
				{
					request.SetError("Request was aborted but didn't get marked as such");
					break;
				}
				System.TimeSpan timeSpan = System.DateTime.UtcNow - progressCheckTimeUTC;
				// Checks progress once per second of wall time. The check time advances by exactly
				// one second, so after a long frame the missed seconds are caught up on the
				// following frames.
				if (timeSpan.TotalSeconds > 1.0)
				{
					progressCheckTimeUTC = progressCheckTimeUTC.AddSeconds(1.0);
					if (lastDownloadedBytes == request.DownloadedBytes)
					{
						stalledSeconds++;
					}
					else
					{
						stalledSeconds = 0;
					}
					lastDownloadedBytes = request.DownloadedBytes;
					// stalledSeconds counts consecutive checks with no new bytes; with a timeout
					// of 10, ten silent seconds in a row abort the request, which then ends as an
					// error.
					if (stalledSeconds >= FConfigCore.BundleDownloadTimeout)
					{
						request.Abort();
					}
				}
				yield return null;
			}
			bool success = !request.IsError;
			long downloadedBytes = 0L;
			string hashText = "(null)";
			if (success)
			{
				// Counts the expected FileSize, not the bytes received, and clears
				// mCurrentDownload first so BytesDownloaded does not add the same bytes twice.
				mBytesDownloaded += mCurrentDownloadSize;
				downloadedBytes = mCurrentDownloadSize;
				mCurrentDownload = null;
				byte[] newHash = null;
				System.Exception hashError = null;
				// The file is hashed on the work queue; the coroutine resumes once the hash or its
				// exception is set.
				yield return new FWaitForWorkQueueItem(delegate
				{
					try
					{
						newHash = FCoreUtil.SHA1HashFile(entry.LocalFilename);
					}
					catch (System.Exception ex)
					{
						hashError = ex;
					}
				});
				// A hash error other than a missing file skips to the next entry without loading
				// this one or flagging an error.
				if (hashError != null && !(hashError is System.IO.FileNotFoundException) && !(hashError is System.IO.DirectoryNotFoundException))
				{
					continue;
				}
				hashText = FCoreUtil.HexString(newHash);
				// A missing file or a hash that differs from the listed SHA1 fails the download
				// even though the transfer itself succeeded.
				if (newHash == null || !FCoreUtil.CompareByteArrays(entry.Sha1, newHash))
				{
					success = false;
				}
			}
			System.DateTime utcNow = System.DateTime.UtcNow;
			long currentDownloadSize = mCurrentDownloadSize;
			mCurrentDownload = null;
			mCurrentDownloadSize = 0L;
			System.TimeSpan timeSpan2 = utcNow - bundleStartDownloadTimeUTC;
			double elapsedSec = System.Math.Max(0.0, timeSpan2.TotalSeconds);
			double transferRate = 0.0;
			if (elapsedSec > 0.0)
			{
				// Uses the expected size even for failed transfers; 4,000,000 bytes over 2 s gives
				// 2,000,000 bytes per second.
				transferRate = (double)currentDownloadSize / elapsedSec;
			}
			if (success)
			{
				if (OnLogAssetBundleEvent != null)
				{
					OnLogAssetBundleEvent("ABDownloadRequestIsDone", phase, mBackgroundDownloadMode, GetPhaseBytesToDownload(phase), elapsedSec, mBytesDownloaded, transferRate, entry.Name, hashText, entry.FileSize, GetPhaseDownloadedPercent(phase), request.Url, request.ResponseCode, request.ErrorMessage);
				}
				success = entry.LoadBundleFromLocalFile(mAssetPathToBundleMap, mSceneNameMap, forceLoad: false, allowCache: false, "");
				mDownloadRetryTimeout = 1f;
				if (success)
				{
					// Writes the expected hash to HashFilename only after the bundle has loaded;
					// Preload deletes this file when the hashes no longer match.
					System.IO.File.WriteAllBytes(entry.HashFilename, entry.Sha1);
				}
			}
			if (!success)
			{
				// Undoes the bytes counted above; downloadedBytes stays 0 when the request itself
				// failed, so nothing is subtracted then.
				mBytesDownloaded -= downloadedBytes;
				mState = States.ErrorDownloading;
				if (OnLogAssetBundleEvent != null)
				{
					OnLogAssetBundleEvent("ABDownloadError", phase, mBackgroundDownloadMode, GetPhaseBytesToDownload(phase), elapsedSec, mBytesDownloaded, transferRate, entry.Name, hashText, entry.FileSize, GetPhaseDownloadedPercent(phase), request.Url, request.ResponseCode, request.ErrorMessage);
				}
				// Stops at the first failure; Init or BackgroundDownload decides when to run the
				// phase again.
				yield break;
			}
		}
		// Reached only when every entry of the phase is loaded or skipped; mLoadPhase still holds
		// this phase, so -1 here also makes IsFinishedDownloading true.
		mState = States.DownloadComplete;
		System.DateTime utcNow2 = System.DateTime.UtcNow;
		if (OnLogAssetBundleEvent != null)
		{
			if (!mBytesToDownloadPerPhase.TryGetValue(phase, out var totalPhaseBytes))
			{
				totalPhaseBytes = 0L;
			}
			System.TimeSpan timeSpan3 = utcNow2 - logRegionStartTimeUTC;
			double totalElapsedSec = System.Math.Max(0.0, timeSpan3.TotalSeconds);
			double averageRate = 0.0;
			if (totalElapsedSec > 0.0)
			{
				// Average over the whole phase, using the running total of downloaded bytes rather
				// than only this phase's bytes.
				averageRate = (double)mBytesDownloaded / totalElapsedSec;
			}
			OnLogAssetBundleEvent("ABLoadEnd", phase, mBackgroundDownloadMode, totalPhaseBytes, totalElapsedSec, mBytesDownloaded, averageRate, null, null, null, GetPhaseDownloadedPercent(phase));
		}
	}

	public static void RegisterAsyncBundle(FAssetBundleEntry entry)
	{
		if (entry != null)
		{
			entry.LoadBundleFromLocalFile(mAssetPathToBundleMap, mSceneNameMap, forceLoad: false, allowCache: false, "");
		}
	}

	public static bool IsAndroid4x()
	{
		return false;
	}

	public static void RetryDownload()
	{
		mRetryDownload = true;
	}

	public static UnityEngine.AssetBundle GetBundle(string bundleName)
	{
		FAssetBundleEntry fAssetBundleEntry = mBundleEntries.Get(bundleName);
		if (fAssetBundleEntry == null)
		{
			return null;
		}
		return fAssetBundleEntry.Bundle;
	}

	public static string GetPlatformString()
	{
		return "StandaloneWindows64";
	}

	/// <summary>
	/// Looks in three places in turn: the JIT preload cache, Resources, then the bundles. When JIT
	/// preload is on, a hit from Resources or a bundle is registered with the preloader for later
	/// calls.
	/// </summary>
	public static T Get<T>(string assetPath) where T : UnityEngine.Object
	{
		if (FConfigCore.AssetJITPreload)
		{
			T preloadedAsset = FAssetPreloader.GetPreloadedAsset(assetPath) as T;
			if (preloadedAsset != null)
			{
				return preloadedAsset;
			}
		}
		T val = UnityEngine.Resources.Load<T>(assetPath);
		if (val != null)
		{
			if (FConfigCore.AssetJITPreload)
			{
				FAssetPreloader.RegisterLoaded(assetPath, val, preloaded: false);
			}
			return val;
		}
		T assetFromBundleOnly = GetAssetFromBundleOnly<T>(assetPath);
		if (FConfigCore.AssetJITPreload && assetFromBundleOnly != null)
		{
			FAssetPreloader.RegisterLoaded(assetPath, assetFromBundleOnly, preloaded: false);
		}
		return assetFromBundleOnly;
	}

	public static FAssetLoadResultUnion GetAsync<T>(string assetPath) where T : UnityEngine.Object
	{
		FAssetLoadResultUnion fAssetLoadResultUnion = new FAssetLoadResultUnion();
		if (FConfigCore.AssetJITPreload)
		{
			FAssetLoadResultUnion preloadedAssetAsync = FAssetPreloader.GetPreloadedAssetAsync(assetPath);
			if (preloadedAssetAsync != null)
			{
				return preloadedAssetAsync;
			}
		}
		string key = assetPath.ToLowerInvariant();
		// Resources is tried when no bundles are known or none of them holds this path; otherwise
		// the asset goes straight to the bundle lookup.
		if (mAssetPathToBundleEntry.Count == 0 || !mAssetPathToBundleEntry.ContainsKey(key))
		{
			fAssetLoadResultUnion.mResourceRequest = UnityEngine.Resources.LoadAsync<T>(assetPath);
			// A request still loading, or one that finished with an asset, is returned; only a
			// finished request with no asset falls through to the bundle lookup.
			if (fAssetLoadResultUnion.mResourceRequest != null && (!fAssetLoadResultUnion.mResourceRequest.isDone || fAssetLoadResultUnion.mResourceRequest.asset != null))
			{
				return fAssetLoadResultUnion;
			}
		}
		fAssetLoadResultUnion = GetAssetFromBundleOnlyAsync<T>(assetPath);
		return fAssetLoadResultUnion;
	}

	public static void BundleStatus(string search = "")
	{
		foreach (System.Collections.Generic.KeyValuePair<string, FAssetBundleEntry> mBundleEntry in mBundleEntries)
		{
			FAssetBundleEntry value = mBundleEntry.Value;
			if (value != null)
			{
				UnityEngine.AssetBundle bundle = value.Bundle;
				if (bundle != null)
				{
					string name = bundle.name;
					if (search != "")
					{
						name.Contains(search);
					}
				}
			}
		}
	}

	/// <summary>
	/// An empty search unloads every loaded bundle; otherwise only bundles whose name contains the
	/// text. The path map is rebuilt afterwards.
	/// </summary>
	public static void UnloadAssetBundles(string search = "")
	{
		if (!FConfigCore.AssetBundleUnloading)
		{
			return;
		}
		foreach (System.Collections.Generic.KeyValuePair<string, FAssetBundleEntry> mBundleEntry in mBundleEntries)
		{
			FAssetBundleEntry value = mBundleEntry.Value;
			if (value == null)
			{
				continue;
			}
			UnityEngine.AssetBundle bundle = value.Bundle;
			if (bundle != null)
			{
				string name = bundle.name;
				if (!(search != "") || name.Contains(search))
				{
					UnloadAssetBundle(value);
				}
			}
		}
		UpdatePathToBundleMap();
	}

	private static void UnloadAssetBundle(FAssetBundleEntry entry, bool unloadAllRelatedObjectes = false)
	{
		if (!FConfigCore.AssetBundleUnloading)
		{
			return;
		}
		if (entry != null && !entry.Unloaded)
		{
			UnityEngine.AssetBundle bundle = entry.Bundle;
			// Unloaded is set before the call, so a second request for the same entry is ignored.
			// With the default false, Unity keeps objects already loaded from the bundle.
			entry.Unloaded = true;
			bundle.Unload(unloadAllRelatedObjectes);
		}
	}

	/// <summary>
	/// Loads bundles that Preload left as DelayLoading and that have no bundle yet, skipping any
	/// whose name contains a non-empty string from excludeList, and clears their flag.
	/// </summary>
	public static void LoadDelayLoadingAssetBundles(System.Collections.Generic.List<string> excludeList = null)
	{
		if (!FConfigCore.AssetBundleUnloading)
		{
			return;
		}
		foreach (System.Collections.Generic.KeyValuePair<string, FAssetBundleEntry> mBundleEntry in mBundleEntries)
		{
			FAssetBundleEntry value = mBundleEntry.Value;
			if (value == null || !value.DelayLoading || !(value.Bundle == null))
			{
				continue;
			}
			string name = value.Name;
			if (excludeList != null)
			{
				bool excluded = false;
				for (int i = 0; i < excludeList.Count; i++)
				{
					string exclude = excludeList[i];
					if (!(exclude == "") && name.Contains(exclude))
					{
						excluded = true;
						break;
					}
				}
				if (excluded)
				{
					continue;
				}
			}
			value.LoadBundleFromLocalFile(mAssetPathToBundleMap, mSceneNameMap, forceLoad: false, allowCache: true, "");
			value.DelayLoading = false;
		}
		UpdatePathToBundleMap();
	}

	/// <summary>
	/// When two entries list the same stripped path, the entry enumerated later wins, matching what
	/// Init does when it builds the table.
	/// </summary>
	private static void UpdatePathToBundleMap()
	{
		mAssetPathToBundleEntry.Clear();
		foreach (System.Collections.Generic.KeyValuePair<string, FAssetBundleEntry> mBundleEntry in mBundleEntries)
		{
			FAssetBundleEntry value = mBundleEntry.Value;
			if (value != null)
			{
				for (int i = 0; i < value.mStrippedNames.Count; i++)
				{
					mAssetPathToBundleEntry[value.mStrippedNames[i]] = value;
				}
			}
		}
	}

	public static void UnloadBundleByPath(string assetPath, bool unloadAllRelatedObjectes = false)
	{
		// An empty table is rebuilt before the lookup, so this works right after a Clear.
		if (mAssetPathToBundleEntry.Count == 0)
		{
			UpdatePathToBundleMap();
		}
		string key = assetPath.ToLowerInvariant();
		FAssetBundleEntry fAssetBundleEntry = mAssetPathToBundleEntry.Get(key);
		if (fAssetBundleEntry != null && !fAssetBundleEntry.Unloaded)
		{
			UnloadAssetBundle(fAssetBundleEntry, unloadAllRelatedObjectes);
			// Two collections run either as one queued double collect or right away, so memory
			// held by the unloaded bundle is freed.
			if (FConfigCore.GCFix1)
			{
				Futile.QueueGCCollect(doubleCollect: true, 10f);
				return;
			}
			FUtil.GCCollect();
			FUtil.GCCollect();
		}
	}

	/// <summary>
	/// Unknown paths return false, as do entries whose file Load has not yet fetched or marked.
	/// </summary>
	public static bool IsAssetDownloaded(string assetPath)
	{
		string key = assetPath.ToLowerInvariant();
		FAssetBundleEntry fAssetBundleEntry = mAssetPathToBundleEntry.Get(key);
		if (fAssetBundleEntry != null && fAssetBundleEntry.FileDownloaded)
		{
			return true;
		}
		return false;
	}

	public static T GetAssetFromBundleOnly<T>(string assetPath) where T : UnityEngine.Object
	{
		string key = assetPath.ToLowerInvariant();
		// When unloading is enabled, an unloaded bundle is reloaded from disk before the lookup;
		// if its file was never downloaded the asset is unavailable and null is returned.
		if (FConfigCore.AssetBundleUnloading)
		{
			FAssetBundleEntry fAssetBundleEntry = mAssetPathToBundleEntry.Get(key);
			if (fAssetBundleEntry != null && fAssetBundleEntry.Unloaded)
			{
				if (!fAssetBundleEntry.FileDownloaded)
				{
					return null;
				}
				if (fAssetBundleEntry.LoadBundleFromLocalFile(mAssetPathToBundleMap, mSceneNameMap, forceLoad: true, allowCache: true, ""))
				{
					UpdatePathToBundleMap();
				}
			}
		}
		UnityEngine.AssetBundle assetBundle = mAssetPathToBundleMap.Get(key);
		if (assetBundle == null)
		{
			return null;
		}
		// Assets are looked up in the bundle by bare file name, so "ui/icons/coin" loads "coin".
		string assetName = System.IO.Path.GetFileNameWithoutExtension(key);
		return assetBundle.LoadAsset<T>(assetName);
	}

	public static FAssetLoadResultUnion GetAssetFromBundleOnlyAsync<T>(string assetPath) where T : UnityEngine.Object
	{
		string key = assetPath.ToLowerInvariant();
		if (FConfigCore.AssetBundleUnloading)
		{
			FAssetBundleEntry fAssetBundleEntry = mAssetPathToBundleEntry.Get(key);
			if (fAssetBundleEntry != null && fAssetBundleEntry.Unloaded)
			{
				if (!fAssetBundleEntry.FileDownloaded)
				{
					return null;
				}
				// The first call for an unloaded bundle only starts loading it in the background
				// and returns that request with no asset. Callers call again after it completes,
				// and that call reaches the synchronous load below.
				if (fAssetBundleEntry.mBundleRequest == null)
				{
					UnityEngine.AssetBundleCreateRequest value = fAssetBundleEntry.PreLoadBundleFromLocalFileAsync();
					return new FAssetLoadResultUnion
					{
						mAssetBundleCreateRequest = value
					};
				}
				if (fAssetBundleEntry.LoadBundleFromLocalFile(mAssetPathToBundleMap, mSceneNameMap, forceLoad: true, allowCache: true, ""))
				{
					UpdatePathToBundleMap();
				}
			}
		}
		UnityEngine.AssetBundle assetBundle = mAssetPathToBundleMap.Get(key);
		if (assetBundle == null)
		{
			return null;
		}
		string assetName = System.IO.Path.GetFileNameWithoutExtension(key);
		return new FAssetLoadResultUnion
		{
			mAssetBundleRequest = assetBundle.LoadAssetAsync<T>(assetName)
		};
	}

	public static System.Collections.Generic.List<T> GetAll<T>(string assetPath) where T : UnityEngine.Object
	{
		System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>();
		T[] array = UnityEngine.Resources.LoadAll<T>(assetPath);
		list.AddRange(array);
		GetAllFromBundleOnly(assetPath.ToLowerInvariant(), list);
		return list;
	}

	protected static void GetAllFromBundleOnly<T>(string assetPathLower, System.Collections.Generic.List<T> resultList) where T : UnityEngine.Object
	{
		foreach (System.Collections.Generic.KeyValuePair<string, UnityEngine.AssetBundle> mAssetPathToBundle in mAssetPathToBundleMap)
		{
			// Plain prefix match on the lowercased key, so "ui/icon" also collects assets under
			// "ui/icons/".
			if (mAssetPathToBundle.Key.StartsWith(assetPathLower))
			{
				T assetFromBundleOnly = GetAssetFromBundleOnly<T>(mAssetPathToBundle.Key);
				if (assetFromBundleOnly != null)
				{
					resultList.Add(assetFromBundleOnly);
				}
			}
		}
	}

	/// <summary>
	/// Keys are the spellings recorded by Init; a name not listed falls back to its file name
	/// without extension, so "Levels/Cave.unity" becomes "Cave".
	/// </summary>
	public static string GetCanonicalSceneName(string sceneName)
	{
		string canonicalName = mSceneNameMap.Get(sceneName.ToLowerInvariant());
		if (canonicalName != null)
		{
			return canonicalName;
		}
		return System.IO.Path.GetFileNameWithoutExtension(sceneName);
	}

	public static UnityEngine.AsyncOperation LoadSceneAsync(string sceneName, UnityEngine.SceneManagement.LoadSceneMode mode = UnityEngine.SceneManagement.LoadSceneMode.Single)
	{
		string canonicalSceneName = GetCanonicalSceneName(sceneName);
		return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(canonicalSceneName, mode);
	}

	public static FAssetBundleEntry GetBundleForScene(string sceneName)
	{
		string key = GetCanonicalSceneName(sceneName);
		if (!key.Valid())
		{
			return null;
		}
		if (mCanonicalSceneToBundle.TryGetValue(key, out var value))
		{
			return value;
		}
		return null;
	}

	public static void LoadScene(string sceneName, UnityEngine.SceneManagement.LoadSceneMode mode = UnityEngine.SceneManagement.LoadSceneMode.Single)
	{
		string canonicalSceneName = GetCanonicalSceneName(sceneName);
		UnityEngine.SceneManagement.SceneManager.LoadScene(canonicalSceneName, mode);
	}
}
