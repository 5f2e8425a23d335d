/*
 * Offers the next purchasable chapter in a yes/no dialog and buys it if the player agrees. The
 * purchaser supplies a key/value pair, where the key identifies the chapter and the value fills
 * the localized title and text. When the key is empty, no dialog opens, but the effect still
 * reports success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FEffectOpenPurchaseDialog : FEffect<FContext>
{
    public override bool Apply(FContext context)
    {
        if (FApp.PageWorld == null) { return false; }
        if (FApp.PlayerData == null) { return false; }

        // Read once here; the callback below captures this pair, so the chapter bought is the one
        // the dialog showed.
        KeyValuePair<string, int> currentChapterToPurchase = FApp.UnityPurchaser.NextChapterToPurchase();

        // Runs only on the positive button. It buys the chapter when the purchaser and key are
        // present, then saves in every case.
        Action fCallBack = delegate
        {
            if ((FApp.UnityPurchaser != null) && (!string.IsNullOrEmpty(currentChapterToPurchase.Key)))
            {
                FApp.UnityPurchaser.BuyChapter( currentChapterToPurchase.Key );
            }
            FFateSaveGameManager.SaveCurrentGame(-1);
        };
        if (!string.IsNullOrEmpty(currentChapterToPurchase.Key))
        {
            string title = FLoc.Format("UnlockChapter.Title", new object[] { currentChapterToPurchase.Value });
            string desc = FLoc.Format("UnlockChapter.Description", new object[] { currentChapterToPurchase.Value });
            string positiveButton = FLoc.GetString("YesButton");
            string negativeButton = FLoc.GetString("NoButton");
            // The negative button gets a null callback, so declining just closes the dialog.
            FApp.HUD.OpenYesNoDialog(title, desc, positiveButton, fCallBack, negativeButton, null);
        }

        return true;
    }
}
