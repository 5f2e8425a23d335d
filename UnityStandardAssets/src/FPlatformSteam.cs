/*
 * Sets up Steam as the game's platform layer. Init optionally relaunches through the Steam client,
 * starts the Steam API and creates a persistent object that pumps Steam callbacks every frame. It
 * then builds the single user object, which all three user getters return. Init must run first;
 * before that the getters return null. mForceThroughSteam decides whether a failure quits the
 * application or rethrows the exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Steamworks;
using Steamworks.Data;
using UnityEngine;

public class FPlatformSteam : IPlatform
{
    protected FPlatformSteamUser mUser;
    /// <summary>
    /// When true, a launch outside Steam and any Init failure both call Application.Quit; when
    /// false, errors propagate to the caller.
    /// </summary>
    protected bool mForceThroughSteam = true;

    public Action<IPlatformUser> OnUserSignedIn { get; set; }
    public Action<IPlatformUser> OnUserSignedOut { get; set; }
	public bool DisplayUserProfile { get; }
    public uint AppId { get; protected set; }
	
    public FPlatformSteam(uint appId, bool forceThroughSteam)
    {
        AppId = appId;
        mForceThroughSteam = forceThroughSteam;
    }

    public void Init()
    {
        try
        {
            // restarts game if opened externally without Steam client
            if (API.SteamAPI_RestartAppIfNecessary(AppId))
            {
                if (mForceThroughSteam)
                    Application.Quit();
            }

            // init api
            SteamClient.Init(AppId);

            // MonoBehaviour to run callbacks
            var holder = new GameObject() { name = "SteamHolder" };
            holder.GetOrCreateComponent<FPlatformSteamHolder>();
            GameObject.DontDestroyOnLoad(holder);

            mUser = new FPlatformSteamUser((ulong)SteamClient.SteamId);
        }
        catch (Exception ex) // Something went wrong and we want to shut everything down.
        {
			// With forcing on, the error is logged and the application quits; otherwise the
			// original exception is thrown to the caller.
			if (mForceThroughSteam)
			{
				FLog.FinalError($"Steam failure: {ex}");
			    Application.Quit();
			}
			else
			{
			    throw ex;
			}
        }
    }

	public async Task<IPlatformUser> GetCurrentUserAsync()
	{
		return mUser;
	}

	public async Task<IPlatformUser> SelectUserAsync()
	{
		return mUser;
	}

	public async Task<IPlatformUser> SelectUserAsync(Rewired.Controller controllerToPair)
	{
		return mUser;
	}

    protected static class API
    {
        [DllImport("steam_api64", EntryPoint = "SteamAPI_RestartAppIfNecessary")]
        public static extern bool SteamAPI_RestartAppIfNecessary(uint appId);
    }
}
