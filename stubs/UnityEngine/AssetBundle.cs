// Stand-in for the Unity engine: AssetBundle. The stand-in reads no bundle files, so nothing is
// ever in a bundle: loading gives null, as the engine does for a missing or unreadable bundle.
namespace UnityEngine
{
	public class AssetBundle : Object
	{
		public static AssetBundle LoadFromFile(string path)
		{
			return null;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			return new AssetBundleCreateRequest(null);
		}

		public string[] GetAllAssetNames()
		{
			return new string[0];
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return null;
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			return new AssetBundleRequest(null);
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}
}
