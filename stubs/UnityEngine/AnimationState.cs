// Stand-in for the Unity engine: AnimationState, the play state of one clip in an Animation.
namespace UnityEngine
{
	public class AnimationState
	{
		internal Animation mOwner;

		internal AnimationState(Animation owner, AnimationState source)
		{
			mOwner = owner;
			clip = source.clip;
			name = source.name;
			enabled = source.enabled;
			weight = source.weight;
			speed = source.speed;
			time = source.time;
			wrapMode = source.wrapMode;
		}

		public AnimationClip clip { get; private set; }
		public string name { get; private set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float speed { get; set; } = 1f;
		/// <summary>
		/// Unlike Unity, which advances a playing state's time every frame, nothing here moves it.
		/// </summary>
		public float time { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip.length; } }

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 1f; }
			set { time = value * length; }
		}
	}
}
