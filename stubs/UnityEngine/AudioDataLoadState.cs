// Stand-in for the Unity engine: AudioDataLoadState.
namespace UnityEngine
{
	public enum AudioDataLoadState
	{
		Unloaded,
		Loaded,
	}
}
