// Stand-in for the Unity engine: AsyncOperation. Operations of the stand-in finish at once (a new
// AsyncOperation is done), except scene loads, done at the next frame; a coroutine that yields one
// resumes once isDone.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		bool mIsDone;
		internal Action mOnActivate;     // work done when the operation completes (e.g. a scene load)

		public AsyncOperation() { mIsDone = true; }
		internal AsyncOperation(bool done) { mIsDone = done; }

		public bool isDone { get { return mIsDone; } }
		public float progress { get { return mIsDone ? 1f : (allowSceneActivation ? 0f : 0.9f); } }
		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed
		{
			add
			{
				if (mIsDone) value(this);
				else mCompleted += value;
			}
			remove { mCompleted -= value; }
		}

		Action<AsyncOperation> mCompleted;

		// Called by the stand-in when the work is done.
		internal void Complete()
		{
			if (mIsDone) return;
			if (mOnActivate != null) mOnActivate();
			mIsDone = true;
			if (mCompleted != null) mCompleted(this);
		}
	}
}
