using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static PlatformTestUtil;

// In-app purchase of a chapter.
[Collection("Game")]
public class PlatformPurchaseTests
{
	/// <summary>
	/// The purchaser with one chapter for sale, as Data/ChapterPurchases would list it (the game's
	/// data lists none).
	/// </summary>
	class ChapterForSalePurchaser : FUnityPurchaser
	{
		public const string cChapter = "platformtest.chapter2";

		void Awake()
		{
			mChapters.Add(new KeyValuePair<string, int>(cChapter, 2));
		}

		public Product StoreProduct(string productID)
		{
			return mStoreController.products.WithID(productID);
		}
	}

	static bool Requirement(string xml)
	{
		System.Xml.XmlElement element = Xml(xml);
		FRequirement<FContext> requirement = FRequirement<FContext>.CreateFromXml(element);
		Assert.True(requirement.LoadXml(element));
		return requirement.Evaluate(null);
	}

	/// <summary>
	/// The store answers unpaid: buying the next chapter fails and the chapter stays locked (a
	/// mobile-only requirement passes on desktop). Only a purchase the store reports as paid
	/// unlocks it, through the purchaser's own processing.
	/// </summary>
	[Fact]
	public void UnpaidStoreUnlocksNothingAndAPaidPurchaseUnlocksTheChapter()
	{
		const string chapterLocked = "<Requirement Type='HasChapterUnlocked' ChapterName='PlatformTest.Chapter2'/>";
		const string chapterLockedOnMobile = "<Requirement Type='HasChapterUnlocked' ChapterName='PlatformTest.Chapter2' MobileOnly='true'/>";
		FUnityPurchaser gamePurchaser = FApp.UnityPurchaser;
		GameObject go = new GameObject("PlatformTestPurchaser");
		try
		{
			ChapterForSalePurchaser purchaser = go.AddComponent<ChapterForSalePurchaser>();
			SetStatic(typeof(FApp), "UnityPurchaser", purchaser);
			EngineLoop.Step();
			Assert.True(purchaser.IsInitialized);
			Assert.Equal(ChapterForSalePurchaser.cChapter, FApp.UnityPurchaser.NextChapterToPurchase().Key);
			Assert.False(Requirement(chapterLocked));
			Assert.True(Requirement(chapterLockedOnMobile));

			FApp.UnityPurchaser.BuyChapter(ChapterForSalePurchaser.cChapter);
			Assert.False(FApp.PlayerData.HasChapterUnlocked(ChapterForSalePurchaser.cChapter));
			Assert.False(Requirement(chapterLocked));
			Assert.Equal(ChapterForSalePurchaser.cChapter, FApp.UnityPurchaser.NextChapterToPurchase().Key);

			PurchaseProcessingResult result = purchaser.ProcessPurchase(new PurchaseEventArgs(purchaser.StoreProduct(ChapterForSalePurchaser.cChapter)));
			Assert.Equal(PurchaseProcessingResult.Complete, result);
			Assert.True(Requirement(chapterLocked));
			Assert.Null(FApp.UnityPurchaser.NextChapterToPurchase().Key);
		}
		finally
		{
			SetStatic(typeof(FApp), "UnityPurchaser", gamePurchaser);
			Object.Destroy(go);
			FApp.PlayerData.ClearUnlockedChapters();
			EngineLoop.Step();
		}
	}
}
