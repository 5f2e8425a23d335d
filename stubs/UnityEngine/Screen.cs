// Stand-in for the Unity engine: Screen, a 1920x1080 60 Hz desktop display in a window of the same size.
// SetResolution keeps what is set (at once); the display modes are the usual 16:9 ones.
namespace UnityEngine
{
	/// <summary>
	/// dpi is always 96 and a preferred refresh rate is dropped, whereas Unity reads dpi from the
	/// display and passes the rate on.
	/// </summary>
	public sealed class Screen
	{
		static int sWidth = 1920;
		static int sHeight = 1080;
		static bool sFullScreen = true;

		public static int width { get { return sWidth; } }
		public static int height { get { return sHeight; } }
		public static float dpi { get { return 96f; } }
		public static bool fullScreen { get { return sFullScreen; } set { sFullScreen = value; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static Rect safeArea { get { return new Rect(0f, 0f, sWidth, sHeight); } }

		public static Resolution currentResolution
		{
			get { return new Resolution { width = 1920, height = 1080, refreshRate = 60 }; }
		}

		public static Resolution[] resolutions
		{
			get
			{
				int[,] modes = { { 1280, 720 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };
				Resolution[] result = new Resolution[modes.GetLength(0)];
				for (int i = 0; i < result.Length; i++) result[i] = new Resolution { width = modes[i, 0], height = modes[i, 1], refreshRate = 60 };
				return result;
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			sWidth = width;
			sHeight = height;
			sFullScreen = fullscreen;
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { SetResolution(width, height, fullscreen); }

		internal static void Reset()
		{
			sWidth = 1920;
			sHeight = 1080;
			sFullScreen = true;
			orientation = ScreenOrientation.LandscapeLeft;
			sleepTimeout = SleepTimeout.SystemSetting;
		}
	}
}
