// Stand-in for the Unity engine: Purchasing.IStoreListener, receives the billing service's answers.
namespace UnityEngine.Purchasing
{
	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}
}
