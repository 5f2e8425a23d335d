// Stand-in for the Unity engine: QualitySettings, the engine's six default levels; keeps what is set.
namespace UnityEngine
{
	public sealed class QualitySettings
	{
		static readonly string[] sNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		static int sLevel = 5;

		public static string[] names { get { return (string[])sNames.Clone(); } }
		public static int antiAliasing { get; set; }
		public static int masterTextureLimit { get; set; }
		public static int vSyncCount { get; set; } = 1;

		public static int GetQualityLevel() { return sLevel; }
		public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			sLevel = Mathf.Clamp(index, 0, sNames.Length - 1);
		}
	}
}
