// Stand-in for the Unity engine: Purchasing.StandardPurchasingModule, the platform's store.
namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule
	{
		static StandardPurchasingModule sInstance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return sInstance;
		}
	}
}
