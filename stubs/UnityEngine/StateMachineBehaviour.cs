// Stand-in for the Unity engine: StateMachineBehaviour, callbacks of animator states (no state
// machine runs, so they are never called).
namespace UnityEngine
{
	public class StateMachineBehaviour : Object
	{
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}
}
