// Stand-in for the Unity engine: AudioClipLoadType.
namespace UnityEngine
{
	public enum AudioClipLoadType
	{
		DecompressOnLoad,
		Streaming,
	}
}
