// Stand-in for the Unity engine: Playables.PlayableBehaviour, the script of a ScriptPlayable.
namespace UnityEngine.Playables
{
	public abstract class PlayableBehaviour
	{
		public virtual void OnBehaviourPlay(Playable playable, FrameData info)
		{
		}

		public virtual void PrepareFrame(Playable playable, FrameData info)
		{
		}
	}
}
