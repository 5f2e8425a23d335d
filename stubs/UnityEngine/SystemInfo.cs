// Stand-in for the Unity engine: SystemInfo, read from this machine where it can be.
using System;

namespace UnityEngine
{
	public sealed class SystemInfo
	{
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static string deviceModel { get { return Environment.MachineName; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
	}
}
