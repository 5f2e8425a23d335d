// Stand-in for the Unity engine: AudioSource, a holder of its settings that plays no sound. A
// played clip counts as playing for its length (at the set pitch) by the game clock, or until
// stopped; a looping one until stopped.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		bool mPlaying;
		float mStartTime;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public float panStereo { get; set; }

		float Elapsed { get { return (Time.time - mStartTime) * Mathf.Abs(pitch); } }

		public bool isPlaying
		{
			get
			{
				if (mPlaying && !loop && (clip == null || Elapsed >= clip.length))
					mPlaying = false;
				return mPlaying;
			}
		}

		public float time
		{
			get
			{
				if (!isPlaying || clip == null || clip.length <= 0f)
					return 0f;
				return Elapsed % clip.length;
			}
		}

		public void Play()
		{
			mPlaying = clip != null;
			mStartTime = Time.time;
		}

		public void Stop()
		{
			mPlaying = false;
		}
	}
}
