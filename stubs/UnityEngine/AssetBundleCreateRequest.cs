// Stand-in for the Unity engine: AssetBundleCreateRequest, done at once.
namespace UnityEngine
{
	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundleCreateRequest(AssetBundle bundle) : base(true)
		{
			assetBundle = bundle;
		}

		public AssetBundle assetBundle { get; private set; }
	}
}
