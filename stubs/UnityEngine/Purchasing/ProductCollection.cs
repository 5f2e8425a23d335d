// Stand-in for the Unity engine: Purchasing.ProductCollection, the store's products.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ProductCollection
	{
		List<Product> mProducts = new List<Product>();

		internal ProductCollection(IEnumerable<ProductDefinition> definitions)
		{
			foreach (ProductDefinition definition in definitions)
				mProducts.Add(new Product(definition));
		}

		public Product[] all { get { return mProducts.ToArray(); } }

		public Product WithID(string id)
		{
			return mProducts.Find(p => p.definition.id == id);
		}
	}
}
