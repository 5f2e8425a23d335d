using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Sells the chapters through the engine's purchasing service. The chapters for sale come from
/// Data/ChapterPurchases (&lt;Chapter ProductID="..." Number="2"/&gt;, in order). A chapter counts
/// as bought only when the store confirms the purchase (or reports a receipt for it); it is then
/// recorded in the player data, which the chapter requirements read.
/// </summary>
public class FUnityPurchaser : MonoBehaviour, IStoreListener
{
	public const string cChaptersFilename = "Data/ChapterPurchases";

	protected IStoreController mStoreController;
	protected List<KeyValuePair<string, int>> mChapters = new List<KeyValuePair<string, int>>();

	public bool IsInitialized
	{
		get { return mStoreController != null; }
	}

	protected void Start()
	{
		XmlElement root = FUtil.LoadXmlAsset(cChaptersFilename);
		if (root != null)
		{
			foreach (XmlNode node in root.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element != null && element.Name == "Chapter")
				{
					string productID = element.GetAttrib("ProductID", "");
					if (!string.IsNullOrEmpty(productID))
					{
						mChapters.Add(new KeyValuePair<string, int>(productID, element.GetAttrib("Number", -1)));
					}
				}
			}
		}

		// Nothing for sale: the store is not asked, and NextChapterToPurchase stays empty.
		if (mChapters.Count == 0)
		{
			return;
		}

		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (KeyValuePair<string, int> chapter in mChapters)
		{
			builder.AddProduct(chapter.Key, ProductType.NonConsumable);
		}
		UnityPurchasing.Initialize(this, builder);
	}

	/// <summary>
	/// The first chapter (product id and chapter number) not yet bought, or an empty key when the
	/// store is not available or everything is bought.
	/// </summary>
	public KeyValuePair<string, int> NextChapterToPurchase()
	{
		if (!IsInitialized || FApp.PlayerData == null)
		{
			return new KeyValuePair<string, int>();
		}

		foreach (KeyValuePair<string, int> chapter in mChapters)
		{
			if (!FApp.PlayerData.HasChapterUnlocked(chapter.Key))
			{
				return chapter;
			}
		}
		return new KeyValuePair<string, int>();
	}

	/// <summary>
	/// Asks the store to sell the chapter; nothing is granted here, only in ProcessPurchase.
	/// </summary>
	public void BuyChapter(string productID)
	{
		if (!IsInitialized || string.IsNullOrEmpty(productID))
		{
			return;
		}

		Product product = mStoreController.products.WithID(productID);
		if (product == null || !product.availableToPurchase)
		{
			FLog.FinalWarning("FUnityPurchaser: product not available: " + productID);
			return;
		}
		mStoreController.InitiatePurchase(product);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		mStoreController = controller;

		// Chapters bought earlier come back from the store with a receipt.
		foreach (Product product in controller.products.all)
		{
			if (product.hasReceipt)
			{
				RecordPurchase(product.definition.id);
			}
		}
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		FLog.FinalWarning("FUnityPurchaser: store not available: " + error);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		RecordPurchase(args.purchasedProduct.definition.id);
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		FLog.FinalWarning("FUnityPurchaser: purchase failed: " + (product != null ? product.definition.id : "") + " " + failureReason);
	}

	/// <summary>
	/// Stored in lower case, the form HasChapterUnlocked looks up.
	/// </summary>
	protected void RecordPurchase(string productID)
	{
		if (FApp.PlayerData != null && !string.IsNullOrEmpty(productID))
		{
			FApp.PlayerData.SavePurchasedProductID(productID.ToLowerInvariant());
		}
	}
}
