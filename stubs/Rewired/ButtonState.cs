// Stand-in helper for Rewired's button timing: sampled once a frame, it keeps when the state last
// changed and whether a second press came within the double-press time.
using UnityEngine;

namespace Rewired
{
	internal class ButtonState
	{
		const float cDoublePressSpeed = 0.3f;

		int mLastFrame = -1;
		bool mPressed;
		float mChangeTime;
		float mLastPressTime = float.NegativeInfinity;
		bool mDoublePressed;

		public void Sample(bool pressed)
		{
			if (mLastFrame == Time.frameCount)
				return;
			mLastFrame = Time.frameCount;

			if (pressed == mPressed)
				return;

			float now = Time.unscaledTime;
			mPressed = pressed;
			mChangeTime = now;
			if (pressed)
			{
				mDoublePressed = now - mLastPressTime <= cDoublePressSpeed;
				mLastPressTime = now;
			}
			else
			{
				mDoublePressed = false;
			}
		}

		public bool DoublePressedAndHeld { get { return mPressed && mDoublePressed; } }
		public float TimePressed { get { return mPressed ? Time.unscaledTime - mChangeTime : 0f; } }
		public float TimeUnpressed { get { return mPressed ? 0f : Time.unscaledTime - mChangeTime; } }
	}
}
