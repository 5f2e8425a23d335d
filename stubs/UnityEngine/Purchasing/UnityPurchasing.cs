// Stand-in for the Unity engine: Purchasing.UnityPurchasing, a billing service that answers
// unpaid: the store opens and lists the products, but nothing is owned and every purchase fails.
namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			UnpaidStore store = new UnpaidStore(listener, new ProductCollection(builder.mProducts));
			listener.OnInitialized(store, store);
		}
	}
}
