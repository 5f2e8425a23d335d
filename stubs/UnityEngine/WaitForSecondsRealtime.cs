// Stand-in for the Unity engine: WaitForSecondsRealtime, a coroutine wait in unscaled time.
namespace UnityEngine
{
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float mWaitUntil = -1f;

		public float waitTime { get; set; }

		public WaitForSecondsRealtime(float time) { waitTime = time; }

		public override bool keepWaiting
		{
			get
			{
				if (mWaitUntil < 0f) mWaitUntil = Time.realtimeSinceStartup + waitTime;
				bool wait = Time.realtimeSinceStartup < mWaitUntil;
				if (!wait) mWaitUntil = -1f;
				return wait;
			}
		}
	}
}
