// Stand-in for the Unity engine: Purchasing.ConfigurationBuilder, the products asked of the store.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ConfigurationBuilder
	{
		internal List<ProductDefinition> mProducts = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			mProducts.RemoveAll(p => p.id == id);
			mProducts.Add(new ProductDefinition(id, type));
			return this;
		}
	}
}
