// Stand-in for the Unity engine: Purchasing.PurchaseEventArgs, a completed purchase. The billing
// service makes none; only a caller's own code (a test) can build one.
namespace UnityEngine.Purchasing
{
	public class PurchaseEventArgs
	{
		public PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}
}
