/*
 * Exposes a legacy AnimationState through FAnimState. PlayAnim sets AnimState, and while it is
 * null Enabled logs an error and reports false.
 */
using UnityEngine;

public class FAnimStateAnimRunner : FAnimState
{
	public override float Duration { get { return AnimState.length; } }
	public override float CurrentTime { get { return AnimState.time; } }
	public override float Speed { get { return AnimState.speed; } }
	public override bool Enabled {
		get {
			if (AnimState == null) {
                Debug.LogError("AnimState is null why?");
				return false;
			}
			return AnimState.enabled;
		}
	}
	
	public AnimationState AnimState { get; set; }
}
