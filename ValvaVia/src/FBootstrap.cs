using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
#if !UNITY_EDITOR && (UNITY_WIN || UNITY_MAC)
using Stores;
#endif
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
#if UNITY_IOS || UNITY_ANDROID
using UnityEngine.Rendering;
#endif

public class FBootstrap : MonoBehaviour
{
    public enum StartModes
    {
        None,
        Game,
    }

    public StartModes StartMode;

	public Canvas LoadingCanvas;

    public Text PercentInitializedText;

    public Text DownloadingPercentText;

    public Text GameTipText;
    public Text GameTipText2;

    public GameObject ErrorPanel;
    public Button ErrorButton;
    public Text ErrorText;
    public Button BugButton;

    public RawImage BackgroundDisplay;
    public Texture[] LoadingBackgrounds;
    public int[] LoadingBackgroundSteps;
    private Vector2 mGameTipAnchorMin = new Vector2(0.2f, 0.0f);
    private Vector2 mGameTipAnchorMax = new Vector2(0.8f, 0.1f);
    private Vector2 mGameTipAnchorMinWhenDownloading = new Vector2(0.2f,0.2f);
    private Vector2 mGameTipAnchorMaxWhenDownloading = new Vector2(0.8f,0.3f);
    protected int mCurrentLoadingBackground = -1;

    public GameObject BuildMismatchPanel;
    public Text BuildMismatchTitle;
    public Text BuildMismatchBody;
    public Text VersionText;

    public GameObject UserPanel;
  
	public List<GameObject> PreloadPrefabs = new List<GameObject>();

    protected TimeSpan GameTipMinTimeSpan = new TimeSpan(0, 0, 10);
    protected DateTime GameTipChangeTime = DateTime.MinValue;
    protected bool mBootstrapDone = false;

	// Use this for initialization
	void Awake () 
	{
		if(Application.isEditor)
		{
			Application.runInBackground = true;
		}

		if(LoadingCanvas != null && FApp.NeedsBootstrap)
		{
            if(LoadingCanvas.gameObject != null)
            {
                LoadingCanvas.gameObject.SetActive(true);
            }
            LoadingCanvas.enabled = true;
		}

        if(PercentInitializedText != null)
        {
			PercentInitializedText.text = string.Empty;
			PercentInitializedText.enabled = true;
        }

        if(GameTipText != null)
        {
			GameTipText.text  = string.Empty;
            GameTipText.enabled = true;
        }
        if(GameTipText2 != null)
        {
			GameTipText2.text  = string.Empty;
			GameTipText2.enabled = true;
        }

		if(ErrorPanel != null)
		{
			ErrorPanel.SetActive(false);
		}

		if(ErrorButton != null)
		{
			ErrorButton.onClick.AddListener(() =>
			{
				FAssetBundleManager.RetryDownload();
			});
		}

		if(BugButton != null)
		{
			BugButton.gameObject.SetActive(false);
			BugButton.onClick.AddListener(() =>
			{
				FPluginRelay.ReportBug("Pregame", "Pregame asset bundle report");
				BugButton.gameObject.SetActive(false);
			});
		}

        mCurrentLoadingBackground = -1;
        StartCoroutine(UpdateLoadingScreen());
	}

    protected IEnumerator UpdateLoadingScreen()
    {
        float previousInitPercentage = -1.0f;
        while(!FApp.InitComplete && !mBootstrapDone)
        {
            float initPercentage = FApp.InitPercentage;
            if(previousInitPercentage != initPercentage)
            {
                previousInitPercentage = initPercentage;

                if(PercentInitializedText != null)
                {
                    string percentString = string.Format("{0}%", Mathf.FloorToInt(initPercentage));
                    PercentInitializedText.text = percentString;
                }

                if(initPercentage >= 1)
                {
                    TrySetBackground(Mathf.FloorToInt(initPercentage));
				}
			}

			// update tip
			if(GameTipText != null)
			{
				if(DateTime.UtcNow > GameTipChangeTime)
				{
					FTip tip = FTipManager.GetRandomTip();
					if(tip != null)
					{
						GameTipText.text = tip.Details;
                        GameTipChangeTime = DateTime.UtcNow + GameTipMinTimeSpan;
					}
				}
                if(FAssetBundleManager.IsDownloading == false && FAssetBundleManager.IsDownloadError == false || DownloadingPercentText == null)
                {
                    GameTipText.rectTransform.anchorMin = mGameTipAnchorMin;
                    GameTipText.rectTransform.anchorMax = mGameTipAnchorMax;
                }
                else
                {
                    GameTipText.rectTransform.anchorMin = mGameTipAnchorMinWhenDownloading;
                    GameTipText.rectTransform.anchorMax = mGameTipAnchorMaxWhenDownloading;
                }
			}

			if(DownloadingPercentText != null)
			{
				if(FAssetBundleManager.IsDownloading)
				{
					int percentDownloaded = Mathf.FloorToInt(100.0f * FAssetBundleManager.DownloadPercent);
					DownloadingPercentText.text = FLoc.Format("Downloading.Percent", percentDownloaded);
					DownloadingPercentText.enabled = true;
					if(PercentInitializedText != null)
					{
						PercentInitializedText.enabled = false;
					}
					TrySetDownloadingBackground();
				}
				else
				{
					DownloadingPercentText.enabled = false;
					if(PercentInitializedText != null)
					{
						PercentInitializedText.enabled = true;
					}
				}
			}

			if(ErrorPanel != null)
			{
				if(FAssetBundleManager.State == FAssetBundleManager.States.ErrorDownloading)
				{
					ErrorPanel.SetActive(true);
					ErrorText.text = FLoc.GetString("Downloading.Error");
					ErrorButton.GetComponentInChildren<Text>().text = FLoc.GetString("Downloading.Retry");
				}
				else
				{
					ErrorPanel.SetActive(false);
				}
			}

			bool isTrueRelease = false;

            if(BuildMismatchPanel != null)
            {
                BuildMismatchPanel.SetActive(false);
            }

            if(VersionText != null && isTrueRelease)
            {
                VersionText.enabled = true;
                VersionText.text = FVersionInfo.GetVersionString();
            }
            else if(VersionText != null)
            {
                VersionText.enabled = false;
            }

            yield return null;
        }
    }

    protected void TrySetBackground(int percent)
    {
        if(BackgroundDisplay == null)
        {
            return;
        }
         
        if(LoadingBackgrounds == null || LoadingBackgrounds.Length == 0)
        {
            return;
        }

        if(mCurrentLoadingBackground >= LoadingBackgrounds.Length - 1)
        {
            return;
        }

        if(mCurrentLoadingBackground >= LoadingBackgroundSteps.Length - 1)
        {
            return;
        }
        
        if(percent < LoadingBackgroundSteps[mCurrentLoadingBackground + 1])
        {
            return;
        }

        ++mCurrentLoadingBackground;
        BackgroundDisplay.texture = LoadingBackgrounds[mCurrentLoadingBackground];
    }

    protected void TrySetDownloadingBackground()
    {
        if(BackgroundDisplay == null)
        {
            return;
        }

        if(LoadingBackgrounds == null || LoadingBackgrounds.Length == 0)
        {
            return;
        }

        Texture downloadingBackground = LoadingBackgrounds[LoadingBackgrounds.Length - 1];
        if(BackgroundDisplay.texture == downloadingBackground)
        {
            return;
        }

        mCurrentLoadingBackground = -1;
        BackgroundDisplay.texture = downloadingBackground;
    }

	void Start () 
	{
        if(FApp.NeedsBootstrap)
        {
            FApp.NeedsBootstrap = false;
            StartCoroutine(Bootstrap());
        }
        else
        {
            FFateSaveGameManager.RefreshSaveDataState();
            Destroy(gameObject);
        }
    }

    IEnumerator Bootstrap()
    {
        mBootstrapDone = false;

        yield return StartCoroutine(FApp.Init());

        while(FApp.HUD == null || !FApp.HUD.Initialized)
        {
            yield return null;
        }

        FFateSaveGameManager.RefreshSaveDataState();
        FApp.HUD.PushPage(FApp.HUD.PageMainMenu);

        yield return null;

        FApp.BootstrapComplete();

        mBootstrapDone = true;
        Destroy(gameObject);

        Resources.UnloadUnusedAssets();

        if (FApp.PlayerData != null && FApp.PlayerData.NextLocalNotifCheck != DateTime.MaxValue)
        {
            FApp.PlayerData.AllowLocalNotif = true;
            FApp.PlayerData.NextLocalNotifCheck = DateTime.MaxValue;
            FApp.PlayerData.Save();
        }
    }
}
