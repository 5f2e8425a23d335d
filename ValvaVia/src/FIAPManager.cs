/*
 * Coordinates purchase and restore flows between the game UI and FStorekit, through static state
 * shared by all callers. Init subscribes the cancel and restore handlers to FStorekit events and
 * installs default pending actions. RestorePurchases opens a shared wait dialog and starts the
 * store restore. Each result handler then closes or finalizes that dialog, runs its matching
 * pending action, and clears the in-progress flag. Init must run first, or FStorekit's events
 * reach no handler here.
 */
using System;
using UnityEngine;

public class FIAPManager
{
    /// <summary>
    /// Each pending action runs from the matching result handler after the wait dialog is dealt
    /// with. Init resets them all, so any custom action set before Init is replaced.
    /// </summary>
    protected static System.Action mPendingPurchaseCompleteAction;
    protected static System.Action mPendingPurchaseCanceledAction;
	protected static System.Action mPendingPurchaseSandboxErrorAction;

    protected static System.Action mPendingRestorePurchasesCompleteAction;
    protected static System.Action mPendingRestorePurchasesCanceledAction;

	/// <summary>
	/// Shared by purchase and restore flows. Set only by RestorePurchases; nulled by the handlers
	/// once they have closed or finalized it.
	/// </summary>
	protected static FPageOkDialog mWaitDialog;

	protected static int mOwnedPackCount=0;
	protected static bool mInProgressPurchase=false;
	protected static bool mInProgressRestore=false;



    /// <summary>
    /// Because of the Conditional attribute, calls to Log and Error, including their string.Format
    /// arguments, are removed from builds that do not define DEBUG_IAP.
    /// </summary>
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

	public static bool IAPInProgress
	{
		// True while either a purchase or a restore has started and its result handler has not yet
		// run.
		get { return mInProgressPurchase || mInProgressRestore; }
	}

	public static bool Init()
	{
        // Removing before adding keeps exactly one subscription per handler, even when Init is
        // called more than once.
        FStorekit.PurchaseCanceledEvent -= PurchaseCanceled;
        FStorekit.PurchaseCanceledEvent += PurchaseCanceled;

        FStorekit.RestorePurchasesSucceededEvent -= RestorePurchasesSucceeded;
        FStorekit.RestorePurchasesSucceededEvent += RestorePurchasesSucceeded;
        FStorekit.RestorePurchasesFailedEvent -= RestorePurchasesFailed;
        FStorekit.RestorePurchasesFailedEvent += RestorePurchasesFailed;

        mInProgressPurchase = false;
        mInProgressRestore = false;

        // A completed purchase does nothing extra by default, while a cancel or sandbox error
        // shows a localized failure dialog.
        mPendingPurchaseCompleteAction = () => {};
        
        mPendingPurchaseCanceledAction = () => 
        {
            FApp.HUD.OpenOkDialog(
                FLoc.GetString("Store.PurchaseFailure.Title"),
                FLoc.GetString("Store.PurchaseFailure.Details"));
        };
		mPendingPurchaseSandboxErrorAction = () => 
		{
			FApp.HUD.OpenOkDialog(
				FLoc.GetString("Store.SandboxFailure.Title"),
				FLoc.GetString("Store.SandboxFailure.Details"));
		};
        
        mPendingRestorePurchasesCompleteAction = () => {};
        mPendingRestorePurchasesCanceledAction = () => {};

		return true;
	}

    /// <summary>
    /// Null data only clears the purchase flag and leaves any wait dialog open. The fakePurchase
    /// argument is not read.
    /// </summary>
    protected static void PurchaseComplete(PurchaseCompleteEventData data, bool fakePurchase = false)
    {
        if (data == null)
        {
            mInProgressPurchase = false;
            return;
        }
        
		// The dialog is closed before the pending action runs, so the action can open a dialog of
		// its own without the wait dialog still showing.
		if (mWaitDialog != null)
		{
			mWaitDialog.Close();
			mWaitDialog = null;
		}
		if (mPendingPurchaseCompleteAction != null)
		{
			mPendingPurchaseCompleteAction();
		}

		mInProgressPurchase = false;
	}

    protected static void PurchaseCanceled(string storeID)
    {
		if (mWaitDialog != null)
		{
			mWaitDialog.Close();
			mWaitDialog = null;
		}
		if (mPendingPurchaseCanceledAction != null)
		{
			mPendingPurchaseCanceledAction();
		}

		mInProgressPurchase = false;
	}

	protected static void PurchaseSandboxNotWhitelisted(string storeID)
	{
		if (mWaitDialog != null)
		{
			mWaitDialog.Close();
			mWaitDialog = null;
		}
		if (mPendingPurchaseSandboxErrorAction != null)
		{
			mPendingPurchaseSandboxErrorAction();
		}
		
		mInProgressPurchase = false;
	}

	/// <summary>
	/// Closes the wait dialog only while it is on stage. If it is off stage, the reference is kept,
	/// so a later handler can still close it.
	/// </summary>
	public static void CompleteIAPAction()
	{
		if (mWaitDialog != null && mWaitDialog.OnStage)
		{
			mWaitDialog.Close();
			mWaitDialog = null;
		}
	}

	public static void CancelIAPAction()
	{
		if (mWaitDialog != null && mWaitDialog.OnStage)
		{
			mWaitDialog.Close();
			mWaitDialog = null;
		}
	}

    public static void RestorePurchases()
    {
		// The flag is set before the dialog opens and is cleared only by RestorePurchasesSucceeded
		// or RestorePurchasesFailed.
		mInProgressRestore = true;
        
        mWaitDialog = FApp.HUD.OpenWaitDialog(
            FLoc.GetString("RestorePurchases"),
            FLoc.GetString("RestorePurchasesMessage"));

        FStorekit.RestorePurchases();
    }

    protected static void RestorePurchasesSucceeded()
	{
		// Rather than closing, this turns the spinner dialog into an OK dialog, with the Android
		// back button mapped to its OK button. The reference is then dropped, so the player
		// dismisses the dialog.
		if (mWaitDialog != null)
		{
            mWaitDialog.SetButton0Visible(true);
            mWaitDialog.SetButton0Text(FLoc.GetString("OkButton"));

            mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;

            mWaitDialog.SetBodyText(FLoc.GetString("RestorePurchasesComplete"));
            mWaitDialog.TurnOffSpinner();
			mWaitDialog = null;
		}
		if (mPendingRestorePurchasesCompleteAction != null)
		{
			mPendingRestorePurchasesCompleteAction();
		}
		mInProgressRestore = false;
	}

    protected static void RestorePurchasesFailed()
	{
        if (mWaitDialog != null)
        {
            mWaitDialog.SetButton0Visible(true);
            mWaitDialog.SetButton0Text(FLoc.GetString("OkButton"));

            mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;

            mWaitDialog.SetBodyText(FLoc.GetString("RestorePurchasesFailed"));
            mWaitDialog.TurnOffSpinner();
            mWaitDialog = null;
		}
		if (mPendingRestorePurchasesCanceledAction != null)
		{
			mPendingRestorePurchasesCanceledAction();
		}
		mInProgressRestore = false;
	}

}
