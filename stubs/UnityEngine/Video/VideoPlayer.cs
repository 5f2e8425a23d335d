// Stand-in for the Unity engine: Video.VideoPlayer, shows nothing. A clip plays on the game clock
// for its length; at its end loopPointReached is raised, and a clip that does not loop stops.
using UnityEngine;

namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);

		double mTime;

		public event EventHandler loopPointReached;

		public bool playOnAwake { get; set; } = true;
		public VideoRenderMode renderMode { get; set; }
		public VideoClip clip { get; set; }
		public bool isLooping { get; set; }
		public bool isPlaying { get; private set; }

		public void Play()
		{
			if (clip == null)
				return;
			isPlaying = true;
			PlayerLoopHooks.Frame -= Advance;
			PlayerLoopHooks.Frame += Advance;
		}

		public void Stop()
		{
			isPlaying = false;
			mTime = 0.0;
			PlayerLoopHooks.Frame -= Advance;
		}

		void Advance()
		{
			if (this == null)
			{
				PlayerLoopHooks.Frame -= Advance;
				return;
			}
			if (!isPlaying || !isActiveAndEnabled)
				return;
			mTime += Time.deltaTime;
			if (clip == null || mTime < clip.length)
				return;
			mTime = 0.0;
			if (!isLooping)
				Stop();
			loopPointReached?.Invoke(this);
		}
	}
}
