/*
 * Plays the Sprites list on the sibling SpriteRenderer at FPS frames per second, following one of
 * four loop modes. It can also set the sorting order from the y position on every frame.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(SpriteRenderer))]
[DisallowMultipleComponent]
public class FSpriteAnimator : MonoBehaviour {

//sprites
	public List<Sprite> Sprites = new List<Sprite>();
	public float FPS = 15;
	public float FrameTime { get { return 1.0f / FPS; } }	//frame time is the time before next frame
	public enum LoopModes {
		Loop,
		HoldLastFrame,
		SelfDestructAfterLastFrame,
		PingPong
	};
	public LoopModes LoopMode;

	public bool DepthSort = true;
	public float DepthSortYOffset = 0;

	protected SpriteRenderer mSpriteRenderer;
	protected float mTimeTilNextFrame = 0;
	protected int mCurrentFrame = 0;
	protected bool mCountingFramesUp = true;	//used for ping-ponging

	public void Start() {
		mSpriteRenderer = GetComponent<SpriteRenderer>();
		// FrameTime is 1/FPS, so FPS is clamped to at least 0.001 to avoid dividing by zero or a
		// negative frame time.
		FPS = Mathf.Max(FPS, 0.001f);			//need to protect against weird times
		mTimeTilNextFrame = FrameTime;

		if (Sprites != null && Sprites.Count > 0) {
			SetFrame(0);
		}
	}

	public void Update() {
		// Depth sorting runs before the empty-sprites check, so it still works when there is
		// nothing to animate.
		if (DepthSort) {
			Vector3 pos = transform.position;
			pos.y += DepthSortYOffset;
			mSpriteRenderer.sortingOrder = FWorld.SortingOrderForPos(pos);
		}
		if (Sprites == null || Sprites.Count <= 0) {
			return;
		}
		float dt = FApp.GetAdjustedDeltaTime();
		mTimeTilNextFrame -= dt;
		int prevFrame = mCurrentFrame;
		// A long dt can advance several frames at once. With FPS 15 (FrameTime about 0.067), 0.05
		// remaining and dt 0.15, the timer goes to -0.1, then -0.033, then 0.033, so two frames
		// pass.
		while (mTimeTilNextFrame < 0) {
			mTimeTilNextFrame += FrameTime;
			if (mCountingFramesUp) {
				++mCurrentFrame;
				if (mCurrentFrame >= Sprites.Count) {
					switch (LoopMode) {
					case LoopModes.Loop: {
						mCurrentFrame = 0;
					}
					break;
					// The object is destroyed without showing a frame past the last one, and the
					// return skips SetFrame.
					case LoopModes.SelfDestructAfterLastFrame: {
						Destroy(gameObject);
						return;
					}
					case LoopModes.HoldLastFrame: {
						mCurrentFrame = Sprites.Count - 1;
					}
					break;
					// With four sprites the order is 0,1,2,3,2,1,0,1,... With one sprite it stays
					// on frame 0.
					case LoopModes.PingPong: {
						mCountingFramesUp = false;
						if (Sprites.Count == 1) {
							mCurrentFrame = 0;
						} else {
							mCurrentFrame = Sprites.Count - 2;
						}
					}
					break;
					}
				}
			} else {
				--mCurrentFrame;
				if (mCurrentFrame < 0) {
					mCountingFramesUp = true;
					if (Sprites.Count == 1) {
						mCurrentFrame = 0;
					} else {
						mCurrentFrame = 1;
					}
				}
			}
		}
		// The sprite is assigned only when the frame index actually changed.
		if (mCurrentFrame != prevFrame) {
			SetFrame(mCurrentFrame);
		}
	}

	protected void SetFrame(int frame) {
		mSpriteRenderer.sprite = Sprites[frame];
	}
}
