// Stand-in for the Unity engine: Purchasing.PurchaseFailureReason.
namespace UnityEngine.Purchasing
{
	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
	}
}
