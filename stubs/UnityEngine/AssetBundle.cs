// Stand-in for the Unity engine: AssetBundle. The stand-in reads no engine asset format: a bundle
// file that exists and can be read opens as a bundle that holds no assets; a missing or unreadable
// one gives null, as the engine does.
using System;
using System.IO;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		public static AssetBundle LoadFromFile(string path)
		{
			try
			{
				using (File.OpenRead(path)) { }
			}
			catch (Exception)
			{
				return null;
			}
			return new AssetBundle { name = Path.GetFileName(path) };
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			return new AssetBundleCreateRequest(LoadFromFile(path));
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
