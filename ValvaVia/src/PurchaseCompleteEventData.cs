/// <summary>
/// Carries one completed purchase's store data. Strings start empty rather than null, and
/// IsProductionBuild starts true. FIAPManager.PurchaseComplete only checks whether the object
/// itself is null.
/// </summary>
public class PurchaseCompleteEventData
{
    public string ProductId { get; set; }
    public string Base64Receipt { get; set; }
    public string StoreConfirmationTime { get; set; }
    public string IapTransactionData { get; set; }
    public string Platform { get; set; }
    public bool IsProductionBuild { get; set; }
    public string StoreItemName { get; set; }

    public PurchaseCompleteEventData()
    {
        ProductId = string.Empty;
        Base64Receipt = string.Empty;
        StoreConfirmationTime = string.Empty;
        IapTransactionData = string.Empty;
        Platform = string.Empty;
        IsProductionBuild = true;
        StoreItemName = string.Empty;
    }
}
