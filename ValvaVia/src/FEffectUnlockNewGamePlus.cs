/*
 * Effect that unlocks New Game Plus in FApp.PlayerData when applied, failing only when the player
 * data is absent.
 */
using UnityEngine;

public class FEffectUnlockNewGamePlus : FEffect<FContext>    
{
    public FEffectUnlockNewGamePlus() { }
    
    public override bool Apply(FContext context)
    {
        #region Sanity
        if (FApp.PlayerData == null) { return false; }
        #endregion

        FApp.PlayerData.UnlockNewGamePlus();
        return true;            
    }
}
