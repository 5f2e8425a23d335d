// Stand-in for the Unity engine: AssetBundleRequest, done at once.
namespace UnityEngine
{
	public class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest(Object asset) : base(true)
		{
			this.asset = asset;
		}

		public Object asset { get; private set; }
	}
}
