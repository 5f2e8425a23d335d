// Stand-in for the Unity engine: Purchasing.IExtensionProvider, the store-specific extensions (none).
namespace UnityEngine.Purchasing
{
	public interface IExtensionProvider
	{
	}
}
