// Stand-in for the Unity engine: Playables.PlayableDirector, plays a playable asset on the game
// clock. Nothing is shown; the asset runs for its duration and then stops, as in the engine. For a
// timeline, each clip's behaviour gets OnBehaviourPlay when the clip comes on and PrepareFrame on
// every frame while it is on.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
	public class PlayableDirector : Behaviour
	{
		bool mPlaying;
		bool mPaused;
		double mTime;
		readonly Dictionary<TimelineClip, PlayableBehaviour> mClipsOn = new Dictionary<TimelineClip, PlayableBehaviour>();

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
			mClipsOn.Clear();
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
			TimelineAsset timeline = playableAsset as TimelineAsset;
			if (timeline != null)
				RunClips(timeline);
			if (playableAsset == null || mTime >= playableAsset.duration)
				Stop();
		}

		void RunClips(TimelineAsset timeline)
		{
			foreach (TrackAsset track in timeline.Tracks)
			{
				foreach (TimelineClip clip in track.GetClips())
				{
					PlayableBehaviour behaviour;
					bool on = mTime >= clip.start && mTime < clip.start + clip.duration;
					if (!on)
					{
						mClipsOn.Remove(clip);
						continue;
					}
					if (!mClipsOn.TryGetValue(clip, out behaviour))
					{
						Playable playable = ((PlayableAsset)clip.asset).CreatePlayable(new PlayableGraph(), gameObject);
						behaviour = playable.mBehaviour as PlayableBehaviour;
						mClipsOn[clip] = behaviour;
						if (behaviour != null)
							behaviour.OnBehaviourPlay(playable, new FrameData());
					}
					if (behaviour != null)
						behaviour.PrepareFrame(new Playable { mBehaviour = behaviour }, new FrameData());
				}
			}
		}
	}
}
