// Stand-in for the Unity engine: Time. It follows EngineLoop's frames: each frame advances the clocks
// by a fixed 1/60 s (scaled time honours timeScale); nothing waits for the wall clock.
namespace UnityEngine
{
	public class Time
	{
		internal const float cFrameTime = 1f / 60f;

		static float sTimeScale = 1f;
		internal static float sTime;
		internal static float sDeltaTime;
		internal static float sUnscaledTime;
		internal static float sUnscaledDeltaTime;
		internal static float sRealtime;
		internal static int sFrameCount;
		internal static float sFixedTime;
		internal static bool sInFixedUpdate;

		public static float time { get { return sInFixedUpdate ? sFixedTime : sTime; } }
		public static float deltaTime { get { return sInFixedUpdate ? fixedDeltaTime : sDeltaTime; } }
		public static float unscaledTime { get { return sUnscaledTime; } }
		public static float unscaledDeltaTime { get { return sUnscaledDeltaTime; } }
		/// <summary>
		/// Advances 1/60 s per frame here; Unity follows the wall clock.
		/// </summary>
		public static float realtimeSinceStartup { get { return sRealtime; } }
		public static int frameCount { get { return sFrameCount; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float timeScale
		{
			get { return sTimeScale; }
			set { sTimeScale = value < 0f ? 0f : value; }
		}

		internal static void Reset()
		{
			sTimeScale = 1f;
			sTime = sDeltaTime = sUnscaledTime = sUnscaledDeltaTime = sRealtime = sFixedTime = 0f;
			sFrameCount = 0;
			sInFixedUpdate = false;
			fixedDeltaTime = 0.02f;
		}

		internal static void AdvanceFrame()
		{
			sFrameCount++;
			sUnscaledDeltaTime = cFrameTime;
			sUnscaledTime += cFrameTime;
			sRealtime += cFrameTime;
			sDeltaTime = cFrameTime * sTimeScale;
			sTime += sDeltaTime;
		}
	}
}
