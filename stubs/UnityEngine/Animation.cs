// Stand-in for the Unity engine: Animation, a holder of clip states (animates nothing: playing a
// clip enables its state, time does not move).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> mStates = new List<AnimationState>();

		public AnimationCullingType cullingType { get; set; } = AnimationCullingType.BasedOnRenderers;

		public AnimationState this[string name]
		{
			get { return States.Find(s => s.name == name); }
		}

		public bool isPlaying
		{
			get { return States.Exists(s => s.enabled); }
		}

		// A copied Animation (Instantiate) gets its own states of the same clips.
		List<AnimationState> States
		{
			get
			{
				if (mStates.Count > 0 && !ReferenceEquals(mStates[0].mOwner, this))
					mStates = mStates.ConvertAll(s => new AnimationState(this, s));
				return mStates;
			}
		}

		public bool Play(string animation)
		{
			return PlayState(animation);
		}

		public void CrossFade(string animation, float fadeLength, PlayMode mode)
		{
			PlayState(animation);
		}

		bool PlayState(string animation)
		{
			AnimationState state = this[animation];
			if (state == null)
				return false;
			foreach (AnimationState s in States)
			{
				if (s != state)
				{
					s.enabled = false;
					s.weight = 0f;
				}
			}
			state.enabled = true;
			state.weight = 1f;
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState s in States)
			{
				s.enabled = false;
				s.time = 0f;
			}
		}

		public void Sample()
		{
		}

		public IEnumerator GetEnumerator()
		{
			return States.GetEnumerator();
		}
	}
}
