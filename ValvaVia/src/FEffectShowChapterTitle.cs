/*
 * Effect that shows a chapter title in the world. The first time a later chapter is reached, it
 * also saves the game and records that chapter as the last one started. New Game Plus keeps its
 * own last-chapter value, chosen through FApp.PlayerMeta.IsNewGamePlus.
 */
using System.Xml;

public class FEffectShowChapterTitle : FEffect<FContext>    
{
    #region Instance Properties
    public int Chapter { get; protected set; }
    #endregion

    public FEffectShowChapterTitle()
    {
        // -1 means no chapter; Apply refuses any negative value, and LoadXml falls back to -1 when
        // the attribute is missing.
        Chapter = -1;
    }

    public override bool LoadXml(XmlElement root)
    {
        #region Sanity
        if (!base.LoadXml(root)) { return false; }
        #endregion

        Chapter = root.GetAttrib("Chapter", -1);
        
        return true;        
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        ((FEffectShowChapterTitle)effect).Chapter = this.Chapter;
    }

    public override bool Apply(FContext context)
    {
        #region Sanity        
        if (Chapter < 0) { return false; }
        #endregion

        // Save the current game
        int lastChapterStart = 0;
        if (FApp.PlayerMeta != null)
        {
            lastChapterStart = FApp.PlayerMeta.IsNewGamePlus ? FApp.PlayerData.LastChapterStartedNGP : FApp.PlayerData.LastChapterStarted;
        }

        // Saving happens only when moving forward. With a last start of 2, chapter 3 saves and
        // records 3, while replaying chapter 2 only shows the title. Without PlayerMeta the last
        // start counts as 0, so any chapter above 0 saves.
        if (lastChapterStart < Chapter)
        {
            FFateSaveGameManager.SaveCurrentGame(Chapter);
            if (FApp.PlayerMeta != null && FApp.PlayerMeta.IsNewGamePlus)
            {
                FApp.PlayerData.LastChapterStartedNGP = Chapter;
            }
            else
            {
                FApp.PlayerData.LastChapterStarted = Chapter;
            }
            FApp.PlayerData.Save();
        }

        context.World.ShowChapterTitle(Chapter);
        return true;
    }
}
