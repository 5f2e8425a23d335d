// Stand-in for the Unity engine: the store behind Purchasing.UnityPurchasing. It sells nothing:
// every purchase asked for fails.
namespace UnityEngine.Purchasing
{
	internal class UnpaidStore : IStoreController, IExtensionProvider
	{
		IStoreListener mListener;

		internal UnpaidStore(IStoreListener listener, ProductCollection products)
		{
			mListener = listener;
			this.products = products;
		}

		public ProductCollection products { get; private set; }

		public void InitiatePurchase(Product product)
		{
			mListener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
		}
	}
}
