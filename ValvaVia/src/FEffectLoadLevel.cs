/*
 * Switches the game to another level, optionally at a named spawn zone. LoadXml only checks that a
 * named level map exists. Apply checks the current world, stops any cinematic and schedules the
 * actual level start for the end of the frame. It therefore returns true before the load happens.
 */
using System.Xml;

public class FEffectLoadLevel : FEffect<FContext>
{
    public string Level { get; set; }
    public string SpawnZone { get; set; }
    public bool AllowSaveAfterLoad { get; set; } = true;

    public FEffectLoadLevel() : base()
    {
        this.AllowSaveAfterLoad = true;
    }

    public override bool LoadXml(XmlElement root)
    {
	    Level = root.GetAttrib("Level", Level);
        // An empty Level skips the check and loads successfully; only a named level with no
        // matching map fails.
        bool levelExists = true;
        if (string.IsNullOrEmpty(Level) == false)
        {
            levelExists = FSim.DoesSimMapExist(Level);
        }
        SpawnZone = root.GetAttrib("SpawnZone", SpawnZone);
        AllowSaveAfterLoad = root.GetAttrib("AllowSaveAfterLoad", AllowSaveAfterLoad);

        return levelExists;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectLoadLevel rhs = (FEffectLoadLevel)effect;
        rhs.Level = this.Level;
        rhs.SpawnZone = this.SpawnZone;
        rhs.AllowSaveAfterLoad = this.AllowSaveAfterLoad;
    }

    public override bool Apply(FContext context)
    {
        if (context == null)
        {
            return false;
        }

        // With no world at all, the world checks are skipped rather than failing the effect.
        if (context.World != null && context.World.InitComplete == false)
        {
            return false;
        }

        // The cinematic is stopped before the player check, so it stays stopped even when that
        // check then fails the effect.
        FApp.CinematicManager?.Stop();

        if (context.World != null && context.World.ArePlayersAliveAndWell() == false)
        {
            return false;
        }
        
        // delayed until all callstacks are resolved.  Should resolve a few crashes related to 
        // running effect trees after a level is loaded.
        FGameUtil.ExecuteAtEndOfFrame( () => 
        {
            // Inside the callback, the current saved game is updated before DoPostLoadSave is set
            // and before the new game starts.
            FFateSaveGameManager.UpdateCurrentGame();

            if (AllowSaveAfterLoad)
            {
                FApp.DoPostLoadSave = true;
            }

            FPlayerStartParams info = new FPlayerStartParams();
            info.Origin = LevelStartOrigin.Zone;

            // Without a SpawnZone, the start parameters keep their default spawn zone.
            if (string.IsNullOrEmpty(SpawnZone) == false)
            {
                info.SpawnZone = SpawnZone;
            }

            FApp.StartLocalGame(Level, info);
        } );


        return true;
    }
}
