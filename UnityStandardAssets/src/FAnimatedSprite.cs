/*
 * Plays a frame animation on a sliced sprite by adding up elapsed time and swapping the displayed
 * atlas element when the animation's frame for that time changes. SetAnim looks up the animation
 * by name and shows its starting frame. Once the node is added to the stage it subscribes to the
 * per-frame update signal, and HandleUpdate advances mTime and resets the sprite only when the
 * frame's element differs from the current one.
 */
using System;
using UnityEngine;

public class FAnimatedSprite : FSlicedSprite
{
	protected float mTime;

	protected FSpriteAnim mAnim;

	/// <summary>
	/// A negative value means no update has run yet, so the first HandleUpdate records the clock
	/// without adding elapsed time.
	/// </summary>
	protected float mLastUpdateTime = -1f;

	public FSpriteAnim Anim
	{
		get
		{
			return this.mAnim;
		}
		set
		{
			this.mAnim = value;
			base.HandleElementChanged();
		}
	}

	protected FAnimatedSprite() : base()
	{
	}

	public FAnimatedSprite(string animName, float startTime = 0f, float borderLeft = -1f, float borderTop = -1f, float borderRight = -1f, float borderBottom = -1f)
	{
		this.SetAnim(animName, startTime, borderLeft, borderTop, borderRight, borderBottom);
	}
	
	public void SetAnim(string animName, float startTime = 0f, float borderLeft = -1f, float borderTop = -1f, float borderRight = -1f, float borderBottom = -1f)
	{
		// If no animation has this name, mAnim becomes null and the sprite keeps its current
		// element.
		this.mAnim = Futile.SpriteAnimManager.GetAnim(animName);
		if (this.mAnim != null)
		{
			this.mTime = startTime;
			FSpriteAnimFrame frameForTime = this.mAnim.GetFrameForTime(this.mTime);
			base.SetSprite(frameForTime.Element, borderLeft, borderTop, borderRight, borderBottom);
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		Futile.Instance.AddSignalUpdate(new Action(HandleUpdate));
	}

	protected override void HandleUpdate()
	{
		float time = Time.time;
		if (this.mLastUpdateTime >= 0f)
		{
			// Example: updates at 2.00 s and then 2.05 s add 0.05 to mTime.
			float num = time - this.mLastUpdateTime;
			this.mTime += num;
		}
		this.mLastUpdateTime = time;
		if (this.mAnim != null)
		{
			FSpriteAnimFrame frameForTime = this.mAnim.GetFrameForTime(this.mTime);
			// SetSprite is called only when the frame's element changes, and the current border
			// values are passed back in so they are kept.
			if (frameForTime.Element != this.mElement)
			{
				base.SetSprite(frameForTime.Element, this.mBorderLeft, this.mBorderTop, this.mBorderRight, this.mBorderBottom);
			}
		}
		base.HandleUpdate();
	}
}
