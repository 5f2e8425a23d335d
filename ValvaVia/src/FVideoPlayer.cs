/*
 * Plays a VideoClip loaded from Resources on the near plane of the world's default camera, pausing
 * the game, hiding HUD elements and fading out music and ambience while it runs. In co-op the coop
 * cameras are switched off first and playback is deferred to a per-frame update that waits for a
 * default camera. Finishing the clip, calling Stop, or a failed step calls
 * RestoreToNormalGameplayMode, which resumes the game, brings back the HUD and music and drops the
 * pending file.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

public class FVideoPlayer {
	protected static float mTimeSinceAttemptToPlayVideo = 0.0f;
	protected const float cMaxRetryTime = 5.0f;
	protected static string mFileToPlay = "";

	public static void Stop()
	{
		if (FApp.World == null)
		{
			return;
		}

		Camera camera = FApp.World.DefaultCamera;
		if (camera == null)
		{
			return;
		}

		VideoPlayer vp = camera.GetComponent<VideoPlayer>();
		if (vp == null)
		{
			return;
		}

		StopPlay( vp );
	}

	protected static void HandleUpdate()
	{
		Camera camera = null;
		if (FApp.World != null)
		{
			camera = FApp.World.DefaultCamera;
		}
		//if there is no camera in the world yet, just wait. It should soon appear.
		if (camera == null)
		{
			// Waiting time accumulates across frames; once it passes 5 seconds, restoring also
			// removes this handler, which ends the retries.
			mTimeSinceAttemptToPlayVideo += Time.deltaTime;
			if (mTimeSinceAttemptToPlayVideo > cMaxRetryTime)
			{
				RestoreToNormalGameplayMode();
			}
		}
		else
		{
			// Unregistering before playing makes this handler start playback only once.
			Futile.Instance.RemoveSignalUpdate(HandleUpdate);

			Play();
		}
	}

	protected static void Play()
	{
		if (FApp.World == null)
		{
			RestoreToNormalGameplayMode();
			return;
		}

		Camera camera = FApp.World.DefaultCamera;
		if (camera == null)
		{
			RestoreToNormalGameplayMode();
			return;
		}

		VideoPlayer vp = camera.GetComponent<VideoPlayer>();
		if (vp == null)
		{
			vp = camera.gameObject.AddComponent<VideoPlayer>();
		}
		if (vp == null)
		{
			RestoreToNormalGameplayMode();
			return;
		}

		// The path is looked up under a Resources folder and is given without a file extension.
		UnityEngine.Object videoObject = Resources.Load(mFileToPlay);
		if (videoObject == null)
		{
			RestoreToNormalGameplayMode();
			return;
		}

		VideoClip clip = videoObject as VideoClip;
		if (clip == null)
		{
			RestoreToNormalGameplayMode();
			return;
		}

		vp.playOnAwake = false;
		vp.renderMode = VideoRenderMode.CameraNearPlane;
		vp.clip = clip;
		vp.isLooping = false;

		// Removing before adding keeps a single StopPlay subscription when the same camera's
		// player is reused for a later video.
		vp.loopPointReached -= StopPlay;
		vp.loopPointReached += StopPlay;

		DoPlay( vp );
	}

	public static void Play(string filepath)
	{

		mFileToPlay = filepath;
		mTimeSinceAttemptToPlayVideo = 0.0f;

		if (FApp.IsCoOp) {
			FApp.World.ActivateCoopCameras(false);
			// Removing first keeps one registration if Play is called again while an earlier wait
			// is still running.
			Futile.Instance.RemoveSignalUpdate(HandleUpdate);
			Futile.Instance.AddSignalUpdate(HandleUpdate);
		}
		else {
			Play();
		}
	}

	protected static void DoPlay(VideoPlayer vp)
	{
		//hide all the UI
		if (FApp.PageWorld != null) {
			FApp.PageWorld.HideHudElements( true );
		}

		// Stop game time.
		if (FApp.World != null) {
			FApp.World.RequestPauseGame(false);
		}

		//Kill music
		if (FApp.SoundManager != null) {
			FApp.SoundManager.FadeOutMusic(0.2f);
			FApp.SoundManager.FadeOutAmbientBed(0.2f);
		}

		//restart if needed (aka, if it was previously played but now stopped, or if it's playing somewhere else right now)
		if (vp.isPlaying) {
			vp.Stop();
		}

		vp.Play();
	}

	protected static void StopPlay(VideoPlayer vp)
	{
		vp.Stop();
		RestoreToNormalGameplayMode();
	}

	protected static void RestoreToNormalGameplayMode()
	{
		mFileToPlay = "";

		if (FApp.World != null) {
			FApp.World.RequestResumeGame();
			FApp.World.ClearCameraFocus();
			FApp.World.CheckAndSetupCoOp();

			FApp.World.PlayMusic();
		}

		if (FApp.PageWorld != null) {
			FApp.PageWorld.ShowHudElements();
		}

		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}
}
