// Stand-in for the Unity engine: AndroidJNI, the bridge to Android's Java VM. There is no Java VM
// here, so attaching and detaching a thread have nothing to do (0 is success).
namespace UnityEngine
{
	public static class AndroidJNI
	{
		public static int AttachCurrentThread()
		{
			return 0;
		}

		public static int DetachCurrentThread()
		{
			return 0;
		}
	}
}
