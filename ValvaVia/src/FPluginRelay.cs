using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using UnityEngine;


/// <summary>
/// Single persistent relay object that receives Unity lifecycle callbacks and platform plugin
/// messages by name, and runs the coroutines for screenshots and bug reports.
/// </summary>
public class FPluginRelay : MonoBehaviour 
{
	public static FPluginRelay Instance;
	
	public static bool AppHasFocus { get; protected set; }
	public static bool IsAppShuttingDown { get; protected set; }
	public static bool IsTakingScreenshot { get; protected set; }                                          //  This flag was added because screenshots were being taken in such a way as to cause memory access errors in rendering code
																										   //  The flag keeps track of whether or not a screenshot is in progress, and ensures the app is fully re-enabled before taking a new one

	public static bool ScreenshotShowUI { get; protected set; }

	protected bool                      mReadyForURLs = false;
	protected List<string>              mPendingURLs = new List<string>();

	public bool                         BadHashHackFlag = false;
	
	
	//  
	public static void Init()
	{
		IsTakingScreenshot = false;
		ScreenshotShowUI = false;

		// Outside play mode no relay is created, so Instance stays null and every static entry
		// point that starts a coroutine through it would throw.
		if (Application.isPlaying)
		{
			GameObject o = new GameObject("zPluginRelay");
			DontDestroyOnLoad(o);
			Instance = o.AddComponent<FPluginRelay>();
			// Subscribes the instance method, so a bad-hash event only raises BadHashHackFlag on
			// this relay and nothing here clears it again.
			FSaveFile.BadHashEvent += Instance.BadHashEvent;
		}
	}

	public void BadHashEvent()
	{
		BadHashHackFlag = true;
	}
	
   
    protected static bool mNeedsLandscapeReverseHack = false;


	//
	public void Update()
	{
		if (FApp.Instance != null && FApp.PlayerData != null)
		{
			// Autosave runs from this relay's Update, so a queued or needed save is written on the
			// next frame once both FApp and PlayerData exist.
			if (FApp.PlayerData.NeedSave || FApp.PlayerData.QueuedSave)
			{
				FApp.PlayerData.RealSave(null, false);
			}
		}

        if (AppHasFocus)
		{
			// Cursor limits are resynced every frame only while focused, and once more whenever
			// focus returns.
			FApp.SyncCursorLimits();
		}
    }


    // When on a device, this is called usually on home button press, etc
	// When in editor, it seems that all code is constantly 'playing' (even if the window loses focus), so this never gets called.
	public void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			FApp.WillResignActive();
		}
	    else
	    {
			FApp.DidBecomeActive();
	    }
	}


	// OnApplicationPause is never triggered when in the editor, instead we have to listen for the focus concerns.  :-(
	// Sadly we cannot consistently rely on pause being called even on device because some games, like Unity IAP trigger a pause sometimes all by itself.
	public void OnApplicationFocus(bool focus)
	{
		// Focus is tracked separately from pause because pause is not raised in the editor and can
		// also be raised by other plugins on device.
		AppHasFocus = focus;
		
		if (focus)
		{
			FApp.SyncCursorLimits();
		}
	}


    // Called back when we ping the little server, because it has news
	public void NewsUpdated(string newsJSON)
	{
	}

	// Called back when the app config is updated
	public void FAppConfigSaved(string unused)
	{
		FApp.ConfigSaved();
	}

	
	// This is called directly from a plugin which is receiving messages from the platform (like from an iOS Delegate override)
	public void HandleCustomURL(string url)
	{
		// Not ready to handle 
		if (!mReadyForURLs)
		{
			// Links arriving before AppInitComplete are queued in arrival order and replayed
			// there, so startup links are not lost.
			mPendingURLs.Add(url);
			return;
		}

		// check to see if it's one of our internally formatted URIs which we concocted....
		string xform = null;
		if (url.StartsWith("fate://"))
		{
			xform = FCoreUtil.TrimPrefix(url, "fate://");
		}
		// or it's one of our normally-formatted URLs
		else if (url.StartsWith("http://fateapp.example/"))
		{
			xform = FCoreUtil.TrimPrefix(url, "http://fateapp.example/");
		}
		
		// Built from the full url, so a string that is not an absolute URI throws here even when a
		// prefix already matched.
		Uri uri = new Uri(url);
		// Only links matching neither prefix reach this branch; prefixed links are trimmed and
		// then go no further in this method.
		if (xform == null)
		{
			// facebook meta links come directly to us like normal links
			if (Regex.Match(uri.Host, @"^*\.facebook.com$").Success && Regex.Match(uri.AbsolutePath, @"^/[^/]+/cavemaniagame[/?]?").Success)
			{
				HandleGameUri(uri);
				return;
			}

			// Might want to handle other links here?  just pass-through for now...
			Application.OpenURL(url);
		}
	}
	
	protected static void HandleGameUri(Uri uri)
	{
	}
	
	// Called when a bug report is desired to be sent.  Does a screenshot, then optionally gets comments, etc.
	public static void ReportBug()
	{
		if (FApp.HUD.PageBugReport != null)
		{
			// The first press only shows the bug report page; the report itself is sent only when
			// the page is already on stage or missing.
			if (!FApp.HUD.PageBugReport.OnStage)
			{
				FApp.HUD.PushPage(FApp.HUD.PageBugReport, true, false);
				return;
			}
		}
		Instance.StartCoroutine(Instance.DoReportBug("", ""));
	}
	
	//
	public static void ReportBug(string reporterName, string comments)
	{
		Instance.StartCoroutine(Instance.DoReportBug(reporterName, comments));
	}

	public static string GetScreenshotName(bool jpg)
	{
		// The timestamp goes down to milliseconds so two captures in quick succession, like the
		// with and without UI pair, get different names.
		string screenshotName = Path.Combine(FUtil.PersistentDataPath, "Screenshot " + DateTime.Now.ToString("yyyy-dd-M.HH-mm-ss.fff"));
		if (jpg)
			screenshotName += ".jpg";
		else
			screenshotName += ".png";
		
		return screenshotName;
	}
	
	//
	public static void TakeScreenshot(string path, bool jpg, bool pixelPerfect, bool bigPixelPerfect, bool showUI, bool showPause)
	{
		Instance.StartCoroutine(Instance.TakeScreenshotInternal(path, jpg, pixelPerfect, bigPixelPerfect, showUI, showPause));
	}

	//
	public static void TakeScreenshotWithAndWithoutUI(bool jpg, bool pixelPerfect, bool bigPixelPerfect, bool showPause)
	{
		Instance.StartCoroutine(Instance.TakeScreenshotWithAndWithoutUIInternal(jpg, pixelPerfect, bigPixelPerfect, showPause));
	}

	//
	public IEnumerator TakeScreenshotWithAndWithoutUIInternal(bool jpg, bool pixelPerfect, bool bigPixelPerfect, bool showPause)
	{
		// Run one after the other because a second capture is skipped entirely while
		// IsTakingScreenshot is still set.
		yield return StartCoroutine(TakeScreenshotInternal(GetScreenshotName(jpg), jpg, pixelPerfect, bigPixelPerfect, true, showPause));
		yield return StartCoroutine(TakeScreenshotInternal(GetScreenshotName(jpg), jpg, pixelPerfect, bigPixelPerfect, false, showPause));
	}
	
	//
	public static void DisableUI(float time)
	{
		Instance.StartCoroutine(Instance.DisableUIInternal(time));
	}
	
	//
	public IEnumerator DisableUIInternal(float time)
	{
		yield return new WaitForEndOfFrame();
	}

	//  Internal implementation of taking the screenshot - this is a coroutine, as it needs to wait for rendering to complete
	public IEnumerator TakeScreenshotInternal(string path, bool jpg, bool pixelPerfect, bool bigPixelPerfect, bool showUI, bool showPause)
	{
		// A request that arrives during another capture is dropped, not queued, and its file is
		// never written.
		if (!IsTakingScreenshot)                                                                            // if another screenshot is not in progress, then take this one now
		{
			IsTakingScreenshot = true;                                                                      // set the flag indicating a screenshot is in progress

			
			// if the shouldn't show UI, then turn off the world page
			if (FApp.HUD != null)
			{
				if (!showUI && FApp.PageWorld != null)
				{
					FApp.PageWorld.TurnOff(true);
				}
				if (!showPause)
				{
					if (FApp.HUD.PagePause != null)
						FApp.HUD.PagePause.ScreenShotOn();
					if (FApp.HUD.PageBugReport != null)
						FApp.HUD.PageBugReport.ScreenShotOn();
				}
			}
			
			// cache current AA level and turn it off so we don't capture any UI or sprite seams
			int cacheAA = QualitySettings.antiAliasing;
			// Antialiasing is set to zero for the capture and restored afterwards so UI and sprite
			// seams are not blended into the image.
			if (cacheAA != 0) 
				QualitySettings.antiAliasing = 0;
			
			// cache aspect ratio, fullscreen state and current orthosize of world camera
			int cachedWidth = Screen.width;
			int cachedHeight = Screen.height;
			// Integer sizes are cast first so the aspect keeps its fraction; a zero height would
			// give infinity.
			float aspect = (float)cachedWidth / (float)cachedHeight;
			bool cachedFullscreen = Screen.fullScreen;
			float cachedOrthoSize = 0;

			// cached resolution for screenshot, this defaults to the screen resolution
			int ssHeight = Screen.height;
			int ssWidth = Screen.width;
			
			// If we're being asked to use super-duper-screenshot mode, this will render a gigantic image using unity cameras
            // instead of messing with settings and forcing the combined result into the old game camera, which obviously blows up.
			if (bigPixelPerfect && FApp.World != null && FApp.World.DefaultCamera != null)
			{
                // Cache the existing orthosize
				cachedOrthoSize = FApp.World.DefaultCamera.orthographicSize;
				
				// Adjust ortho size so the resolution will match the dimensions we need
				FApp.World.DefaultCamera.orthographicSize = cachedHeight / 64f * 0.5f;
			}
			// Otherwise if they just want to use the small pixel perfect mode, we will rely on the old game camera
            // but we must increase the resolution so the camera will render the needed number of pixels, and then capture
            // the entire screen rather than just the portion we need.
			else if (pixelPerfect && FApp.World != null && FApp.World.DefaultCamera != null)
			{         
                // Get the current orthosize
				float oS = FApp.World.DefaultCamera.orthographicSize;

				// Calculate the resolution needed to fit the screen
				ssHeight = (int)(64 * oS * 2);
				// Example: ortho size 5 gives a 640 pixel height, and at a 16:9 aspect a width of
				// 1137 after truncation.
				ssWidth = (int)(aspect * ssHeight);
				
				// Set the resolution for the screenshot
				Screen.SetResolution(ssWidth, ssHeight, cachedFullscreen);
			}

			// wait for a few frames to render with these settings
			ScreenshotShowUI = showUI;
			yield return new WaitForEndOfFrame();
			// Several end-of-frame waits let the changed settings and hidden pages render before
			// the pixels are read, one extra with UI shown.
			yield return new WaitForEndOfFrame();
			if (showUI)
				yield return new WaitForEndOfFrame();
			
			// Any old file at the path is removed first; a missing folder is ignored here and
			// surfaces later in WriteAllBytes.
			try
			{
				if (File.Exists(path))
				{
					File.Delete(path);
				}
			}
			catch (DirectoryNotFoundException)
			{
			}
			

			// Create a texture the size of the screen, RGB24 format
			Texture2D tex = new Texture2D(ssWidth, ssHeight, TextureFormat.RGB24, false);

			// Read screen contents into the texture
			tex.ReadPixels(new Rect(0, 0, ssWidth, ssHeight), 0, 0, false);
			tex.Apply();

			// Encode texture into JPG or PNG
			byte[] bytes;
			if (jpg)
				bytes = tex.EncodeToJPG(90);
			else
				bytes = tex.EncodeToPNG();

			// Destroy the texture now that we are done with it
			Destroy(tex);

			// Write the image to disk!
			File.WriteAllBytes(path, bytes);

			// restore prior settings that we changed
			if (FApp.HUD != null)
			{
				if (!showUI && FApp.PageWorld != null)
				{
					FApp.PageWorld.TurnOn();
				}
				if (!showPause)
				{
					if (FApp.HUD.PagePause != null)
						FApp.HUD.PagePause.ScreenShotOff();
					if (FApp.HUD.PageBugReport != null)
						FApp.HUD.PageBugReport.ScreenShotOff();
				}
			}
			// The restore steps mirror the setup above, and the resolution is reset only when
			// Futile.Camera also exists.
			QualitySettings.antiAliasing = cacheAA;

			
			if (bigPixelPerfect && FApp.World != null && FApp.World.DefaultCamera != null)
			{ 
				// Revert to prior ortho size
				FApp.World.DefaultCamera.orthographicSize = cachedOrthoSize;
			}
			else if (pixelPerfect && FApp.World != null && FApp.World.DefaultCamera != null && Futile.Camera != null)
			{
				// Restore the resolution to what it was since we don't need any more big images
				Screen.SetResolution(cachedWidth, cachedHeight, cachedFullscreen);
			}
			
			// The flag is cleared only on this path, so an exception between set and clear leaves
			// it set and blocks every later capture.
			IsTakingScreenshot = false;
		}
	}				
	
	public static string GetSavegameName(string stem)
	{
		return stem + "_" + DateTime.Now.ToString("yyyy-dd-M.HH-mm-ss.fff");
	}
	
	//
	public IEnumerator DoReportBug(string reporterName, string comments)
	{
		bool shouldEmail = true;
		bool shouldGoToForum = false;
		if (FConfig.BugButtonOpensForum)
		{
			// With the forum option on, email is skipped and the forum is opened at the end
			// instead.
			shouldEmail = !FConfig.BugButtonOpensForum;
			shouldGoToForum = FConfig.BugButtonOpensForum;			
		}

		string screenshotPath = GetScreenshotName(true);
		// The screenshot is taken before the comment prompt, so it shows the game as it was when
		// the report was requested.
		yield return StartCoroutine(TakeScreenshotInternal(screenshotPath, true, false, false, true, false));
		
		if (string.IsNullOrEmpty(reporterName))
			reporterName = "unknown";
		
		// get comments
		if (string.IsNullOrEmpty(comments) & shouldEmail)
		{
			// Cancelling the comment prompt ends the report; the screenshot has already been
			// written to disk.
			if (shouldEmail && !FApp.GetComments("Bug Report -- Describe the Issue", true, out reporterName, out comments))
				yield break;
		}

		// build different email subject/comment/state info depending on world
		string subject;
		
		FWorld.GameDifficultyLevel diffLevel = FWorld.GameDifficultyLevel.Standard;
		string diffText = "";
		string _diff = "";
		
		if (FApp.PlayerMeta != null && FApp.HUD != null)
		{
			diffLevel = FApp.PlayerMeta.GetDifficultyLevel();
			diffText = FApp.HUD.GetDifficultyText();
			
			_diff = string.Format( " difficulty = <{0},{1}({2})> ", (int)diffLevel, diffText, diffLevel.ToString() );
		}
		

		// 
		string body;
		if (FApp.World != null)
		{
			subject = "Fate Bug Report -- World: " + FApp.World.WorldName + ", MapFile:" + FApp.World.MapFile
				+ ", Version: " + FVersionInfo.GetVersionString () + " / " + FVersionInfo.Branch + " (" + DateTime.Now.ToString() + ")";
		}
		else
		{
			string  body1 = string.Format(" Version: {0} / {1} ({2})", FVersionInfo.GetVersionString(), FVersionInfo.Branch, DateTime.Now.ToString());
			if (!string.IsNullOrEmpty(reporterName))
				subject = "Fate Bug: From: " + reporterName + body1;
			else
				subject = "Fate Bug:" + body1;
		}

		
		//
		body = "From: " + reporterName + " (" + (FApp.PlayerData == null ? "<unknown>" : FApp.PlayerData.EmailAddress) + ")";
		body += "\n\nComments: \n\n";
		body += comments;
		
		body += "\n\n-------------------------------------------------------\n";
		
		if (FApp.World != null)
		{
			string ng = "";
			// PlayerMeta is not checked for null here as it is for the difficulty text above.
			if (FApp.PlayerMeta.IsNewGamePlus)
			{
				ng = "(NG+)" + "New Game Plus ";
			}
			
			body += "World: " + FApp.World.WorldName + ", MapFile: <" + FApp.World.MapFile + "> " + _diff + ng + "\n";
			body += "Running Time: " + TimeSpan.FromSeconds(FApp.RunningTimeTotal).ToString(@"h\:mm\:ss") + "\n";
		}
		body += "Session Time: " + TimeSpan.FromSeconds(FApp.SessionTimeTotal).ToString(@"h\:mm\:ss") + "\n";
		body += "Details: " + subject+"\n";
		body += "Bug Report GUID: " + FCoreUtil.GenerateRandomGuid() + "\n";
		body += "Platform: " + Application.platform + "\n";
		body += "-------------------------------------------------------\n\n";
		
		// get additional files
		List<string> otherFiles = new List<string>();
		FApp.AddDefaultBugReportFiles(otherFiles);

		// build a zip
		string zipFile = null;
		// Zip name uses "sss" rather than "ss" for seconds, unlike the screenshot name.
		zipFile = FUtil.PersistentDataPath + "/BugReport-" + DateTime.Now.ToString("yyyy-dd-M.HH-mm-sss.fff") + ".zip";
		
		try
		{
			using (ZipStorer zip = ZipStorer.Create(zipFile, ""))
			{

				{
					try 
					{
						if (File.Exists(screenshotPath))
						{
							string filenameInZip = Path.GetFileName(screenshotPath); 
							// The screenshot is stored uncompressed; a failure for one file is
							// ignored so the rest are still added.
							zip.AddFile(ZipStorer.Compression.Store, screenshotPath, filenameInZip, "");
						}
					}
					catch (Exception)
					{
						// no worries here
					}
				}

				foreach (string file in otherFiles)
				{
					try 
					{
						if (File.Exists(file))
						{
							string filenameInZip = Path.GetFileName(file); 
							// ReadWrite sharing lets log files that are still open for writing be
							// read for the attachment.
							FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
							zip.AddStream(ZipStorer.Compression.Store, filenameInZip, fs, DateTime.Now, "");
						}
					}
					catch (Exception)
					{
						// no worries here
					}
				}
			}
		}
		catch (Exception)
		{
			// ignoring zip exceptions... we'll just send everything in separate files
		}

		if (shouldEmail)
		{
			string bugreport = FConfig.BugReportEmail;
			string bccList = FConfig.BugReportBCC;

			bool didZip = false;
			// If zipping failed the raw files and screenshot are attached separately; if it worked
			// only the zip is sent and the separate screenshot dropped.
			didZip = File.Exists(zipFile);
			string[] attachments = didZip ? new string[] {zipFile} : otherFiles.ToArray();
			screenshotPath = didZip ? null : screenshotPath;

			FEmail.APISendWithImageAndFiles(bugreport, bccList, subject, body, screenshotPath, 0.9f, attachments, null, null,true);
		}
		
		//
		if (shouldGoToForum)
		{
			Application.OpenURL("http://example.com");
			yield break;
		}
	}
	
	
	//
	public void AppInitComplete()
	{
		mReadyForURLs = true;
		// Pending links are replayed with mReadyForURLs already set, so they are handled and not
		// queued again.
		foreach(string url in mPendingURLs)
		{
			HandleCustomURL(url);
		}
		mPendingURLs.Clear();
	}
		
	// This callback is fed the state of google play game services after a msg has been sent to initialize
	public void OnGooglePlayGamesInit(string status)
	{
		switch (status)
		{
		case "Succeeded":
			Debug.Log("Google play games init succeeded");
			FGooglePlayGames.IsAvailable = true;
			break;
			
		case "Failed":
			Debug.Log("Google play games init failed");
	    	FGooglePlayGames.IsAvailable = false;
			break;

		default:
			// Any status other than Succeeded counts as unavailable.
			Debug.Log("Google play games init failed (Unknown status string '"+status+"'");
			FGooglePlayGames.IsAvailable = false;
			break;
		}
	}
	
	// This callback is fed the state of google play game services after a msg has been sent to authenticate
	public void OnGooglePlayGamesAuth(string status)
	{
		switch (status)
		{
		case "Succeeded":
			Debug.Log("Google play games auth succeeded");
			FGooglePlayGames.IsAuthenticated = true;
			break;
			
		case "Failed":
			Debug.Log("Google play games auth failed");
	    	FGooglePlayGames.IsAuthenticated = false;
			break;

		default:
			// Any status other than Succeeded counts as not authenticated.
			Debug.Log("Google play games auth failed (Unknown status string '"+status+"'");
			FGooglePlayGames.IsAuthenticated = false;
			break;
		}
	}
	
	//
	public void OnDestroy()
    {
		FFileWatcher.Shutdown();
		FLog.Shutdown();
    }
	
	
	//
	public void OnApplicationQuit()
	{
		IsAppShuttingDown = true;
	}
}
