// Stand-in for the Unity engine: Coroutine, a running IEnumerator stepped by EngineLoop.
// Yielding one from another coroutine waits until it has finished.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour mOwner;
		internal IEnumerator mRoutine;
		internal bool mDone;
		internal object mWait;            // what the routine last yielded
		internal int mYieldFrame;         // frame of that yield
		internal float mResumeTime;       // for WaitForSeconds
		internal Coroutine mChild;        // the coroutine being waited for
		internal Coroutine mNestedParent; // set when this runs an IEnumerator yielded by another coroutine
		internal readonly List<Coroutine> mWaiters = new List<Coroutine>();
		internal bool mStepping;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			mOwner = owner;
			mRoutine = routine;
		}
	}
}
