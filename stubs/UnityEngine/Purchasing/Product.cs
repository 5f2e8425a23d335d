// Stand-in for the Unity engine: Purchasing.Product. The billing service never sells, so no
// product ever has a receipt.
namespace UnityEngine.Purchasing
{
	public class Product
	{
		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
		}

		public ProductDefinition definition { get; private set; }
		public bool availableToPurchase { get { return true; } }
		public bool hasReceipt { get { return false; } }
	}
}
