// Stand-in for the Unity engine: Playables.PlayableDirector, plays a playable asset on the game
// clock. Nothing is shown; the asset runs for its duration and then stops, as in the engine.
using System;
using UnityEngine;

namespace UnityEngine.Playables
{
	public class PlayableDirector : Behaviour
	{
		bool mPlaying;
		bool mPaused;
		double mTime;

		public event Action<PlayableDirector> played;
		public event Action<PlayableDirector> paused;
		public event Action<PlayableDirector> stopped;

		public PlayableAsset playableAsset { get; set; }
		public double time { get { return mTime; } set { mTime = value; } }

		public void Play()
		{
			if (playableAsset == null)
				return;
			if (!mPlaying)
				mTime = 0.0;
			mPlaying = true;
			mPaused = false;
			PlayerLoopHooks.Frame -= Advance;
			PlayerLoopHooks.Frame += Advance;
			played?.Invoke(this);
		}

		public void Pause()
		{
			if (!mPlaying || mPaused)
				return;
			mPaused = true;
			paused?.Invoke(this);
		}

		public void Resume()
		{
			if (!mPlaying || !mPaused)
				return;
			mPaused = false;
			played?.Invoke(this);
		}

		public void Stop()
		{
			if (!mPlaying)
				return;
			mPlaying = false;
			mPaused = false;
			mTime = 0.0;
			PlayerLoopHooks.Frame -= Advance;
			stopped?.Invoke(this);
		}

		void Advance()
		{
			if (this == null)
			{
				PlayerLoopHooks.Frame -= Advance;
				return;
			}
			if (!mPlaying || mPaused || !isActiveAndEnabled)
				return;
			mTime += Time.deltaTime;
			if (playableAsset == null || mTime >= playableAsset.duration)
				Stop();
		}
	}
}
