/*
 * Loads tips from localized strings and hands out a random one on request.
 */
using System;
using System.Collections.Generic;

public class FTipManager {
    /// <summary>
    /// Reads keys Tip.0000, Tip.0001 and so on until the first text FCoreUtil.Valid rejects, so a
    /// gap in numbering ends the list. Always returns true.
    /// </summary>
    public static bool Init() {
        bool keepChecking = true;
        int tipCount = 0;

        while (keepChecking) {
            string key = "Tip." + String.Format("{0:D4}", tipCount);
            string text = FLoc.GetString(key, true);
            if (!FCoreUtil.Valid(text)) {
                break;
            }

            FTip newTip = new FTip(mTips.Count);
            newTip.Name = key;
            newTip.Details = text;
            mTips.Add(newTip);
            ++tipCount;
        }

        return true;
    }

    /// <summary>
    /// Returns null when no tips are loaded.
    /// </summary>
    public static FTip GetRandomTip() {
        if (mTips.Count == 0) return null;

        int idx = FRandom.Generic.RangeIntExclusive(0, mTips.Count);
        return mTips[idx];
    }

    protected static List<FTip> mTips = new List<FTip>();
}
