/*
 * Disables the whole Animator when the state this behaviour is attached to exits.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;


public class IntroCamDone : StateMachineBehaviour
{
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.enabled = false;
	}
}
