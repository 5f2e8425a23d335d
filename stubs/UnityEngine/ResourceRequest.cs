// Stand-in for the Unity engine: ResourceRequest, the result of Resources.LoadAsync (loaded at once).
namespace UnityEngine
{
	public class ResourceRequest : AsyncOperation
	{
		internal Object mAsset;

		internal ResourceRequest(Object asset) : base(true) { mAsset = asset; }

		public Object asset { get { return mAsset; } }
	}
}
