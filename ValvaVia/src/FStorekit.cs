/*
 * Static store layer that raises price, cancel and restore events for listeners such as
 * FIAPManager. Available is always false, so Init returns before processing receipts. Purchase and
 * RestorePurchases only record request state here. MakeFakePurchase and FakeRestorePurchases are
 * coroutines that report results after a two-second wait.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;


public class FStorekit
{
	/// <summary>
	/// Purchase records the requested store id here and resets the consume attempt count to 0.
	/// </summary>
	protected static string mLastPurchaseRequestID;
	protected static int mLastPurchaseConsumeAttemptCount = 0; //no purchases are pending
	/// <summary>
	/// Upper bound on consume attempts for a pending purchase.
	/// </summary>
	public const int MaxPurchaseConsumeAttemptCount = 3;

	protected static bool mRestoringPurchases = false;

	public static event System.Action PricesUpdatedEvent;
	public static event System.Action<string> PurchaseCanceledEvent;
	public static event System.Action RestorePurchasesSucceededEvent;
	public static event System.Action RestorePurchasesFailedEvent;

    [System.Diagnostics.Conditional("DEBUG_IAP")]
	public static void Log(string str)
	{
        FLog.FinalLog(string.Format("DEBUG_IAP: {0}", str));
	}

    [System.Diagnostics.Conditional("DEBUG_IAP")]
	public static void Error(string str)
	{
        FLog.FinalError(string.Format("DEBUG_IAP: {0}", str));
	}



	public static bool Available
	{
		get
		{
			return false;
		}
	}

	public static void Init()
	{
		if (!Available)
		{
			return;
		}
		
		ProcessPendingReceipts();
	}

	public static void SetAllPricing(string name, bool loaded)
	{
		
	}

	public static IEnumerator MakeFakePurchase(string storeID)
	{
		yield return new WaitForSeconds(2.0f);
		// The receipt is a random unsigned integer as text, and it is passed with repurchase false
		// and fakePurchase true.
		string testReceipt = FRandom.Generic.NextUInt32().ToString();
		PurchaseComplete(storeID, testReceipt, false, true);
	}
	
	public static IEnumerator FakeRestorePurchases()
	{
		yield return new WaitForSeconds(2.0f);
		
		// A result of 0 reports a failure; any other value reports success.
		if (FRandom.Generic.RangeInt(0, 1) == 0)
		{
			RestorePurchasesFailed("fake failure");
		}
		else
		{
			RestorePurchasesComplete();
		}
	}
	
	public static void Purchase(string storeID)
	{		
		mLastPurchaseRequestID = storeID;
		mLastPurchaseConsumeAttemptCount = 0;
	}
	
	public static void RestorePurchases()
	{
		mRestoringPurchases = true;
	}
	
	// this function stops strictly at the user level. It tells whether or not this user has
	// bought this item before, not if the account has bought it before (cross devices
	// for example)
	public static bool IsNonConsumablePurchased(string storeID)
	{
	    // Returns false for every input, empty or not.
	    if (string.IsNullOrEmpty(storeID))
        {
            return false;
        }

        return false;
	}
	
	public static void ProductsFetchFailed()
	{

	}
	
	// update store prices based on local currency
	public static void ProductsFetched(string[] idList, string[] priceList, string[] currencyList, float[] priceValueList)
	{
		// All four arrays must be non-null and the same length. On any mismatch,
		// PricesUpdatedEvent is not raised.
		if(idList.Length != priceList.Length
           || idList.Length != currencyList.Length
           || idList.Length != priceValueList.Length)
		{
			// products fetched list not at parity with itself
			return;
		}
		
		PricesUpdated();
	}
	
	public static void PricesUpdated()
	{
		if (PricesUpdatedEvent != null)
		{
			PricesUpdatedEvent();
		}
	}
	
	public static void PurchaseComplete(string purchaseData, string base64Receipt, bool repurchase, bool fakePurchase)
	{
        
    }
	
	public static void PurchaseCanceled(string storeID, string error)
	{
        // A store id that FCoreUtil.Valid rejects is dropped without raising the event.
        if(!FCoreUtil.Valid(storeID))
        {
            return;
        }
        
        if (PurchaseCanceledEvent != null)
        {
            PurchaseCanceledEvent(storeID);
        }
	}

	public static void RestorePurchasesComplete()
	{
		if (RestorePurchasesSucceededEvent != null)
        {
            RestorePurchasesSucceededEvent();
        }
	}
	
	public static void RestorePurchasesFailed(string errorString)
	{
		if (RestorePurchasesFailedEvent != null)
        {
            // The error string is not forwarded, because the event takes no arguments.
            RestorePurchasesFailedEvent();
        }
	}

	public static void ServerURLUpdated()
	{
	}

    public static void ProcessPendingReceipts()
	{
	}
}
