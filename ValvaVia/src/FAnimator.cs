/*
 * Plays one FAnimation on a SpriteRenderer, advancing frames only in UpdateInternal and reporting
 * frame, loop and end tags to TagResponder. The current frame lasts its FrameDurations entry
 * divided by the speed, recomputed on every frame change. A non-looping animation holds its last
 * frame, fires its end tag once and then clears CurrentAnimation, which is what Playing reports.
 */
using UnityEngine;

public class FAnimator : MonoBehaviour
{
	public SpriteRenderer SpriteRenderer;

	/// <summary>
	/// Wait between loops, taken from LoopInterval and counted down before the frame timer runs.
	/// </summary>
	protected float mLoopWaitTime;

	protected float mTimeToNextFrame;

	protected float mTimer;

	/// <summary>
	/// Completed loops; tags are evaluated with a first-loop flag while this is 0.
	/// </summary>
	protected int mLoopCount;

	protected bool mPaused;

	protected bool mHasFiredEndTag;

	protected float mAnimSpeed = 1f;

	public bool Playing => CurrentAnimation != null;

	public FAnimation CurrentAnimation { get; private set; }

	public int CurrentFrame { get; private set; }

	public bool Loop { get; set; }

	public IAnim2DTagResponder TagResponder { get; private set; }

	public int CurrentAnimTypeID { get; set; }

	public int CurrentAnimActionID { get; protected set; }

	public bool FireTags { get; set; }

	public bool LogicDriven { get; set; }

	public float AnimSpeed
	{
		get
		{
			return mAnimSpeed;
		}
		set
		{
			SetAnimSpeed(value);
		}
	}

	private void Awake()
	{
		if (!SpriteRenderer)
		{
			SpriteRenderer = GetComponent<SpriteRenderer>();
		}
	}

	private void OnEnable()
	{
		if (CurrentAnimation != null && (FApp.World == null || !FApp.World.IsRenderingDungeonMapCamera))
		{
			// Speed is saved and reapplied because a reset ForcePlay sets it back to 1; no restart
			// happens while the dungeon map camera is rendering.
			float animSpeed = mAnimSpeed;
			ForcePlay(CurrentAnimation, CurrentAnimActionID, TagResponder, Loop, CurrentFrame, resetAnimation: true);
			SetAnimSpeed(animSpeed);
		}
	}

	public void Play(FAnimation animation, int actionID, IAnim2DTagResponder responder, bool loop = true, int? startFrame = null, bool resetAnimation = true)
	{
		if (animation != null)
		{
			if (!startFrame.HasValue)
			{
				if (animation == CurrentAnimation && loop)
				{
					// Replaying the same looping animation continues at the next frame, e.g. from
					// frame 3 to 4; ForcePlay clamps an index past the end.
					startFrame = CurrentFrame + 1;
				}
				else
				{
					startFrame = 0;
				}
			}
			ForcePlay(animation, actionID, responder, loop, startFrame.Value, resetAnimation);
		}
		else
		{
			Debug.LogWarning("could not find animation: " + base.name);
		}
	}

	public void ForcePlay(FAnimation animation, int actionID, IAnim2DTagResponder responder, bool loop, int startFrame, bool resetAnimation)
	{
		if (animation == null)
		{
			return;
		}
		Loop = loop;
		CurrentAnimation = animation;
		if (startFrame == 0 && animation.AnimEntry.RandomStartFrame)
		{
			int num = ((CurrentAnimation.AnimEntry.FrameEnd >= 0) ? CurrentAnimation.AnimEntry.FrameEnd : (CurrentAnimation.Frames.Length - 1));
			// Random start applies only to a start at frame 0; the upper bound is FrameEnd, or the
			// last index when FrameEnd is negative.
			startFrame = FRandom.Generic.RangeInt(0, num);
		}
		// With zero frames the range is 0 to -1 and the result is -1, which the next check turns
		// into a stop.
		CurrentFrame = Mathf.Clamp(startFrame, 0, CurrentAnimation.Frames.Length - 1);
		if (CurrentFrame < 0)
		{
			CurrentAnimation = null;
			return;
		}
		if (SpriteRenderer == null)
		{
			SpriteRenderer = GetComponent<SpriteRenderer>();
			if (SpriteRenderer == null)
			{
				return;
			}
		}
		SpriteRenderer.sprite = animation.Frames[CurrentFrame];
		CurrentAnimActionID = actionID;
		TagResponder = responder;
		// Without a reset, timer, speed, loop count and end-tag state carry over, so a facing
		// change continues smoothly.
		if (resetAnimation)
		{
			StopAllCoroutines();
			mAnimSpeed = 1f;
			mLoopCount = 0;
			mHasFiredEndTag = false;
			SyncAnimSpeed();
			mTimer = 0f;
			mLoopWaitTime = 0f;
			CheckTags();
		}
		UnPause();
	}

	public void ExtendTimeToNextFrameForImpact()
	{
		// Lengthens only the current frame; the next frame change recomputes the duration.
		mTimeToNextFrame += CurrentAnimation.AnimEntry.ImpactFrameLengthExtension / CurrentAnimation.AnimEntry.FPS;
	}

	public void SetAnimSpeed(float speed)
	{
		mAnimSpeed = speed;
		SyncAnimSpeed();
	}

	protected void SyncAnimSpeed()
	{
		if (CurrentAnimation != null && CurrentFrame >= 0 && CurrentFrame < CurrentAnimation.FrameDurations.Length)
		{
			// Example: duration 0.1 at speed 2 gives 0.05 seconds.
			mTimeToNextFrame = CurrentAnimation.FrameDurations[CurrentFrame] / mAnimSpeed;
		}
	}

	public bool IsPlaying(string name)
	{
		if (CurrentAnimation == null)
		{
			return false;
		}
		return CurrentAnimation.Name == name;
	}

	public void Stop()
	{
		if (CurrentAnimation != null)
		{
			Loop = false;
			// Sets an index past the end without changing the sprite; the next advance ends the
			// animation.
			CurrentFrame = CurrentAnimation.Frames.Length;
		}
	}

	public void Pause()
	{
		mPaused = true;
	}

	public void UnPause()
	{
		mPaused = false;
	}

	public void UpdateInternal(float deltaTime)
	{
		// Logic-paused state halts only logic-driven animators; the two full pause states halt
		// all.
		if (FApp.PauseState != FWorld.GameState.ANIM_PAUSED && FApp.PauseState != FWorld.GameState.PAUSED && (!LogicDriven || FApp.PauseState != FWorld.GameState.LOGIC_PAUSED) && Playing && !mPaused)
		{
			if (mLoopWaitTime > 0f)
			{
				// The whole step is spent on the wait; time left over is not carried into the
				// frame timer.
				mLoopWaitTime -= deltaTime;
				return;
			}
			mTimer += deltaTime;
			if (!(mTimer < mTimeToNextFrame))
			{
				int currentFrame = CurrentFrame;
				// A large step can advance several frames, firing each frame's tags; e.g. 0.25
				// seconds at 0.1 per frame advances two and keeps 0.05.
				while (mTimer >= mTimeToNextFrame)
				{
					mTimer -= mTimeToNextFrame;
					NextFrame(CurrentAnimation);
				}
				if (mHasFiredEndTag)
				{
					CurrentAnimation = null;
				}
				else if (!(SpriteRenderer == null) && CurrentAnimation != null && currentFrame != CurrentFrame)
				{
					SpriteRenderer.sprite = CurrentAnimation.Frames[CurrentFrame];
				}
			}
		}
	}

	protected void NextFrame(FAnimation animation)
	{
		CurrentFrame++;
		if (CurrentFrame >= animation.Frames.Length)
		{
			if (Loop)
			{
				mLoopWaitTime = CurrentAnimation.AnimEntry.LoopInterval;
				// Wraps to frame 0; a loop tag fires only for animations with more than one frame.
				CurrentFrame = 0;
				mLoopCount++;
				if (CurrentAnimation.Frames.Length > 1 && ShouldFireTags())
				{
					TagResponder?.FireLoopTag(CurrentAnimation, CurrentAnimActionID);
				}
			}
			else
			{
				CurrentFrame = CurrentAnimation.Frames.Length - 1;
				if (!mHasFiredEndTag && ShouldFireTags())
				{
					TagResponder?.FireEndTag(CurrentAnimation, CurrentAnimActionID);
				}
				mHasFiredEndTag = true;
				// Returns before resyncing and checking tags, so the last frame's tags are not
				// fired again.
				return;
			}
		}
		SyncAnimSpeed();
		CheckTags();
	}

	protected void CheckTags()
	{
		if (ShouldFireTags())
		{
			int num = CurrentAnimation.Frames.Length - 1;
			// Passes the last frame index and whether this is the first loop.
			CurrentAnimation.AnimEntry.EvaluateTags(CurrentAnimation, CurrentFrame, num, CurrentAnimActionID, TagResponder, mLoopCount == 0);
		}
	}

	protected bool ShouldFireTags()
	{
		if (TagResponder == null)
		{
			return false;
		}
		if (CurrentAnimation == null)
		{
			return false;
		}
		if (!FireTags)
		{
			return false;
		}
		return true;
	}

	public float GetCurrentAnimLength()
	{
		if (CurrentAnimation == null)
		{
			return 0f;
		}
		float num = 0f;
		for (int i = 0; i < CurrentAnimation.FrameDurations.Length; i++)
		{
			// Sum of the unscaled frame durations, ignoring speed and loop waits.
			num += CurrentAnimation.FrameDurations[i];
		}
		return num;
	}
}
