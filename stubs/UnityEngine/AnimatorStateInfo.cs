// Stand-in for the Unity engine: AnimatorStateInfo, the state an Animator is in.
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal AnimatorStateInfo(int hash, float time)
		{
			shortNameHash = hash;
			fullPathHash = hash;
			normalizedTime = time;
		}

		public int shortNameHash { get; }
		public int fullPathHash { get; }
		public float normalizedTime { get; }
		// No clip is behind a state, so it has no length and does not loop.
		public float length { get { return 0f; } }
		public bool loop { get { return false; } }
	}
}
