// Stand-in for the Unity engine: AudioClip, a silent clip holder.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; }
		public AudioClipLoadType loadType { get; set; } = AudioClipLoadType.DecompressOnLoad;
		public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Unloaded;

		public bool LoadAudioData()
		{
			loadState = AudioDataLoadState.Loaded;
			return true;
		}

		public bool UnloadAudioData()
		{
			loadState = AudioDataLoadState.Unloaded;
			return true;
		}
	}
}
