// Stand-in for the Unity engine: Playables.ScriptPlayable, a playable that runs a behaviour.
namespace UnityEngine.Playables
{
	public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
	{
		T mBehaviour;

		public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
		{
			ScriptPlayable<T> playable = new ScriptPlayable<T>();
			playable.mBehaviour = new T();
			return playable;
		}

		public T GetBehaviour()
		{
			return mBehaviour;
		}

		public static implicit operator Playable(ScriptPlayable<T> playable)
		{
			Playable result = new Playable();
			result.mBehaviour = playable.mBehaviour;
			return result;
		}
	}
}
