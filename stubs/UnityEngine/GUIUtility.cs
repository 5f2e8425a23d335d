// Stand-in for the Unity engine: GUIUtility; the clipboard is kept in memory.
namespace UnityEngine
{
	public class GUIUtility
	{
		static string sCopyBuffer = "";

		public static string systemCopyBuffer
		{
			get { return sCopyBuffer; }
			set { sCopyBuffer = value ?? ""; }
		}
	}
}
