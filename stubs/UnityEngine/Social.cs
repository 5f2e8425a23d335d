// Stand-in for the Unity engine: Social, a social platform with no signed-in user: every report
// fails.
using System;

namespace UnityEngine
{
	public class Social
	{
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null)
				callback(false);
		}
	}
}
