using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// All state here is static, so there is one current save file and game for each process.
/// </summary>
public class FFateSaveGameManager
{
    //
    // Logic related to save games and saving the full state of the running game, save games themselves are serialized objects stored in the FFateSaveGame class (and sub-objects)
    //

    // NOTE: YOU WILL NOT FIND LOAD/SAVE LOGIC FOR THE PLAYER META DATA (e.g. who is unlocked, player oriented settings) HERE

    // Constants
    public const string cSavegameDir = "Savegames";

    // Properties

    public static bool HaveCurrentFilename => !string.IsNullOrEmpty(mCurrentFilename);

    public static bool HaveCurrentGame => CurrentGame != null;

    // Implementation details
    private static string mFullSavegameDirectory;
    private static string mCurrentFilename;
    private static string mCurrentFullPath;

    // For owning save files
    public static Dictionary<string, FSaveFile> mSaveFiles = new Dictionary<string, FSaveFile>();

    // What to save to if no current save
    public static string DefaultFilename { get; protected set; } = "Default";

    public static string FullSavegameDirectory
    {
        get
        {
            if(mFullSavegameDirectory == null)
            {
                if(string.IsNullOrEmpty(FUtil.PersistentDataPath))
                {
                    mFullSavegameDirectory = cSavegameDir;
                }
                else
                {
                    mFullSavegameDirectory = Path.Combine(FUtil.PersistentDataPath, cSavegameDir);
                }
            }

            return mFullSavegameDirectory;
        }
    }

    public static string CurrentFilename
    {
        get { return mCurrentFilename; }
        // Switching to a different filename also drops the cached path and the loaded game, so the
        // old game is never saved under the new name.
        protected set
        {
            if(mCurrentFilename != value)
            {
                mCurrentFilename = value;
                mCurrentFullPath = null;

                CurrentGame = null;
            }
        }
    }

    public static FFateSaveGame CurrentGame { get; private set; }

    /// <summary>
    /// The cached path keeps the ngp flag of the first call after a filename change, and later
    /// calls with the other flag get the same path back.
    /// </summary>
    public static string GetCurrentFullPath(bool ngp)
    {
        if(mCurrentFullPath == null && CurrentFilename != null)
        {
            mCurrentFullPath = BuildFullPath(CurrentFilename, ngp);
        } else if (CurrentFilename == null)
        {
            mCurrentFullPath = null;
        }

        return mCurrentFullPath;
    }

    public static void SetCurrentFilename(string newFilename)
    {
        CurrentFilename = newFilename;
    }

    public static void SetDefaultFilename(string newFilename)
    {
        DefaultFilename = newFilename;
    }

    public static FFateSaveGameWorld GetWorldSaveFromCurrent(string worldName)
    {
        FFateSaveGameWorld worldSave = null;

        if (CurrentGame != null)
        {
            FFateSaveGameCampaign campaign = CurrentGame?.Campaign;
            if (campaign != null)
            {
                worldSave = campaign.GetWorldSave(worldName);
            }
        }

        return worldSave;
    }

    public static bool CurrentGameExists(bool ngp)
    {
        return SaveExists(CurrentFilename, ngp);
    }

    public static bool CachedNormalGameExists { get; private set; }
    public static bool CachedNGPGameExists { get; private set; }

    /// <summary>
    /// The .cyc meta file holds in its first byte which data slot is current. Slot 0 has no suffix
    /// and any other slot N adds "_N", so slot 2 of "x" gives "x_2". An empty meta file gives slot
    /// 255.
    /// </summary>
    protected static bool SaveExistsCycPlatform(string filePath)
    {
        string metaFilename = filePath + ".cyc";
        IPlatformSave platformSave = FSaveFile.PlatformSave;

        if (!platformSave.Exists(metaFilename))
        {
            return false;
        }

        byte[] bytes = platformSave.ReadBytes(metaFilename);

        byte dataIndex = 255;
        if (bytes != null && bytes.Length > 0)
        {
            dataIndex = bytes[0];
        }

        string suffix = "";

        if (dataIndex != 0)
        {
            suffix = "_" + dataIndex.ToString();
        }

        string dataFilename = filePath + suffix;

        // This path puts the suffix after ".bin" ("x.bin_2"), while the IO path below puts it
        // before ("x_2.bin").
        string binFilename = filePath + ".bin" + suffix;
        if (platformSave.Exists(dataFilename) || platformSave.Exists(binFilename))
        {
            return true;
        }

        return false;
    }

    protected static bool SaveExistsCycIO(string filePath)
    {
        // An empty meta file here means slot 0, not 255 as on the platform path.
        byte dataIndex = 0;

        string metaFilename = filePath + ".cyc";
        if (!File.Exists(metaFilename))
        {
            return false;
        }

        using (Stream inF = File.OpenRead(metaFilename))
        {
            int readValue = inF.ReadByte();
            if (readValue != -1)
            {
                dataIndex = (byte)readValue;
            }
        }

        string suffix = "";

        if (dataIndex != 0)
        {
            suffix = "_" + dataIndex.ToString();
        }

        string dataFilename = filePath + suffix;

        string binFilename = filePath + suffix + ".bin";
        if (File.Exists(dataFilename) || File.Exists(binFilename))
        {
            return true;
        }

        return false;
    }

    protected static bool SaveExistsCyc(string filePath)
    {
        if ((FSaveFile.PlatformSave is FPlatformSaveNone) || FSaveFile.PlatformSave.CanUseRegularFileIO)
        {
            return SaveExistsCycIO(filePath);
        }
        else
        {
            return SaveExistsCycPlatform(filePath);
        }
    }

    protected static bool SaveExistsRaw(string filePath)
    {
        string binFilename = filePath + ".bin";

        if ((FSaveFile.PlatformSave is FPlatformSaveNone) || FSaveFile.PlatformSave.CanUseRegularFileIO)
        {
            return File.Exists(filePath) || File.Exists(binFilename);
        }
        else
        {
            return FSaveFile.PlatformSave.Exists(filePath) || FSaveFile.PlatformSave.Exists(binFilename);
        }
    }

    // Most of the time, this path will be used

    public static bool SaveExists(string filename, bool ngp)
    {
        string filePath = "";

        // With no platform, or with regular file IO, the rooted full path is checked; otherwise
        // the path is relative to the platform store.
        if (FApp.Platform == null || FSaveFile.PlatformSave.CanUseRegularFileIO)
        {
            filePath = BuildFullPath(filename, ngp);
        }
        else
        {
            filePath = BuildRelativePath(filename, ngp);
        }

        return SaveExistsCyc(filePath);
    }

    // Creating games (good for creating shared logic for new games, continues, etc.)
    public static void LoadAndStartCurrentGame(bool fromContinue, bool ngp)
    {
        LoadCurrentGame(-1, ngp);
        StartCurrentGame(false, false, fromContinue);
    }

    public static void LoadAndStartChapterGame(int chapter, bool ngp)
    {
        LoadCurrentGame(chapter, ngp);
        StartCurrentGame(false, false, false);
    }

    public static void StartCurrentGame(bool forceNew, bool newGamePlus = false, bool fromContinue = false)
    {
        if(FApp.PlayerMeta != null)
        {
            FApp.PlayerMeta.Reset();
        }

        FPlayerStartParams startParams = new FPlayerStartParams();

        // A new game is started when either forceNew or newGamePlus is set. Otherwise the game
        // resumes from the loaded save.
        if(forceNew || (forceNew | newGamePlus))
        {
            startParams.Origin = LevelStartOrigin.New;
            startParams.ForceNew = forceNew;
            startParams.NewGamePlus = newGamePlus;
        }
        else
        {
            startParams.Origin = LevelStartOrigin.SavedGame;
            startParams.FromContinue = fromContinue;
        }
        FApp.StartLocalGame(null, startParams);
    }

    public static bool LoadCurrentGame(int chapter, bool ngp)
    {
        // A chapter of 0 or below loads the base file with no chapter suffix.
        CurrentGame = LoadGame(BuildChapterFilename(CurrentFilename, chapter), ngp);

        if (CurrentGame != null)
        {
            // The saved play time and the time still pending for the save are added together to
            // give the running total.
            FApp.RunningTimeTotal = CurrentGame.Header.RunningGameTime + FApp.TimeToAddToSaveOnLoad;
            FApp.LastLoadTime = FApp.RunningTimeTotal;
        }
        return CurrentGame != null;
    }

    // For the title screen when you click "Load" and select a file
    public static void LoadAndStartGame(string filename, bool ngp)
    {
        DefaultFilename = filename;

        CurrentFilename = filename;
        // The loaded game is kept in CurrentGame, with its play time restored.
        if (LoadCurrentGame(-1, ngp))
        {
            if(FApp.PlayerMeta != null)
            {
                FApp.PlayerMeta.Reset();
            }

            FApp.StartLocalGame(null, null);
        }
    }

    public static FFateSaveGame LoadGame(string filename, bool ngp)
    {
        FSaveFile saveFile = CreateSaveFile(BuildRelativePath(filename, ngp));
        if(saveFile.Load())
        {
            FFateSaveGame newSave = FFateSaveGame.Load(saveFile.DataStream);

            string message = "Loaded game from " + saveFile.GetActualFilename();
            FCoreUtil.Log(message);
            FConsoleCore.Output(message);

            return newSave;
        }

        return null;
    }

    // Creating games

    // For the title screen when you select "New"
    public static void CreateGame()
    {
        CurrentGame = new FFateSaveGame();

        // Zero out time
        FApp.RunningTimeTotal = 0.0f;
        FApp.LastLoadTime = 0.0f;
        FApp.TimeToAddToSaveOnLoad = 0.0f;
    }

    public static void LoadChapter(int chapter, bool ngp)
    {
        if(chapter < 0)
        {
            return;
        }

        SetCurrentFilename(DefaultFilename);
        LoadAndStartChapterGame(chapter, ngp);
    }

    public static void CreateGameMemoryOnly()
    {
        CurrentGame = new FFateSaveGame(true);
    }

    // Saving games
    public static FSaveFile SaveCurrentGame(int chapter)
    {
        if (!HaveCurrentGame)
        {
            return null;
        }

        string chapterFilename = BuildChapterFilename(CurrentFilename, chapter);

        FSaveFile file = SaveGame(CurrentGame, chapterFilename);
        FApp.LastLoadTime = FApp.RunningTimeTotal;

        return file;
    }

    public static FSaveFile SaveCurrentGameNormalSlot(int chapter)
    {
        if (!HaveCurrentGame)
        {
            return null;
        }

        string chapterFilename = BuildChapterFilename(CurrentFilename, chapter);

        FSaveFile file = SaveGameInSlot(CurrentGame, chapterFilename, false, false);
        FApp.LastLoadTime = FApp.RunningTimeTotal;

        return file;
    }

    public static FSaveFile SaveGame(FFateSaveGame saveGame, string filename, bool debug = false)
    {
        // The slot's ngp suffix follows the campaign's own flag, so saveGame.Campaign must not be
        // null. A New Game+ game whose first save this is has not collated that flag yet; the
        // player meta already holds it.
        bool ngp = saveGame.Campaign.IsNewGamePlus || (FApp.PlayerMeta != null && FApp.PlayerMeta.IsNewGamePlus);
        return SaveGameInSlot(saveGame, filename, ngp, debug);
    }

    public static FSaveFile SaveGameInSlot(FFateSaveGame saveGame, string filename, bool ngp, bool debug)
    {
        if (saveGame == null)
            return null;

        if (FApp.World != null)
        {
            if(FApp.World.SoloUnit != null)
            {
                FApp.World.SoloUnit.Player.PlayerController.StopRumble();
            }

            if (FApp.World.CoopUnit != null)
            {
                FApp.World.CoopUnit.Player.PlayerController.StopRumble();
            }

            // While any player is down, nothing is written and null is returned.
            bool isAliveAndWell = FApp.World.ArePlayersAliveAndWell(); 

            if(!isAliveAndWell)
            {
                return null; // You died, don't save out
            }
        }

        // CurrentGame is always refreshed from the live world, even when another saveGame is the
        // one passed in.
        UpdateCurrentGame();

        if (saveGame.MemoryOnly)
        {
            // No writing files to the HD
            return null;
        }

        if (filename == null)
        {
            return null;
        }

        // Create the directory if this is a managed save location
        bool isFullPath = Path.IsPathRooted(filename);

        if (!isFullPath)
        {
            if (FSaveFile.PlatformSave.CanUseRegularFileIO)
            {
                if (!Directory.Exists(FullSavegameDirectory))
                {
                    Directory.CreateDirectory(FullSavegameDirectory);
                }
            }
        }

        FSaveFile file = CreateSaveFile(BuildRelativePath(filename, ngp));
        SaveGame(saveGame, file, debug);
        return file;
    }

    // You normally only want to use the flat save game in particular situations (e.g. admin/testing console commands)

    public static void SaveGame(FFateSaveGame saveGame, FSaveFile saveFile, bool debug = false)
    {
        if (saveGame == null)
        {
            return;
        }

        // Worlds with saving disabled, and encounter maps, are never written, and nothing tells
        // the caller.
        if ((FApp.World == null) || FApp.World.ProtoWorld.DebugDisableSave || FApp.World.ProtoWorld.EncounterMap)
        {
            return;
        }

        byte[] savegameBytes = saveGame.Save(FApp.World, FApp.PlayerMeta, debug);

        MemoryStream memoryStream = new MemoryStream(savegameBytes);

        saveFile.Save(memoryStream);

        // NOTE: THIS IS ONLY HERE BECAUSE SHOWROOMS DON'T SAVE WITH A PLAYER LOCATION NODE SO THEY COME BACK BROKEN
        if (FApp.World.StartParams != null)
        {
            // This runs after every save, so the next entry into this world does not use the old
            // entry point.
            FApp.World.StartParams.EntryPoint = "";
        }

        if (!DumpSavedData(saveGame, "Saved Data:"))
        {
            string message = "Saved game to " + saveFile.GetActualFilename();
            FCoreUtil.Log(message);
            FConsoleCore.Output(message);
        }
    }

    protected static FSaveFile SaveGameCurrentState(int chapter, bool ngp)
    {
        FSaveFile file = CreateSaveFile(BuildRelativePath(BuildChapterFilename(CurrentFilename, chapter), ngp));

        // This writes the game as it is in memory, without collating the live world, so a game
        // loaded from one slot can be rewritten into another.
        var savegameBytes = CurrentGame.SaveCurrentState();

        var memoryStream = new MemoryStream(savegameBytes);

        file.Save(memoryStream);
        return file;
    }

    public static void UpdateCurrentGame()
    {
        if (!HaveCurrentGame)
        {
            return;
        }

        if ((FApp.World == null) || FApp.World.ProtoWorld.EncounterMap)
        {
            return;
        }

        CurrentGame.CollateData(FApp.World, FApp.PlayerMeta, false);
        DumpSavedData(CurrentGame, "MEMORY ONLY Updated Data:");
    }

    private static bool DumpSavedData(FFateSaveGame saveGame, string title)
    {

        return false;
    }

    // Deleting them
    public static void ResetCurrentGame(bool ngp)
    {
        CurrentGame = null;
        // The game is cleared first and then the file is deleted, but only on platforms that allow
        // deletion.
        ResetGame(CurrentFilename, ngp);

        // Zero out time
        FApp.RunningTimeTotal = 0.0f;
        FApp.LastLoadTime = 0.0f;
        FApp.TimeToAddToSaveOnLoad = 0.0f;
    }

    public static void ResetGame(string filename, bool ngp)
    {
        IPlatformSave platformSave = FSaveFile.PlatformSave; // Using a property so we don't have to worry about a null statik

        string relativePath = BuildRelativePath(filename, ngp);
       
        if (platformSave is FPlatformSaveNone || platformSave.CanDelete)
        {
            FSaveFile saveFile = CreateSaveFile(relativePath);
            saveFile.Delete();
        }
    }

    // Path generation
    private static string BuildFullPath(string filename, bool ngp)
    {
        string suffix = GetNGPlusSuffix(ngp);
        string file = filename + suffix;
        string path = Path.Combine(FullSavegameDirectory, file) + ".save";

        return path;
    }

    private static string BuildRelativePath(string filename, bool ngp)
    {
        string suffix = GetNGPlusSuffix(ngp);
        string file = filename + suffix;
        string path = Path.Combine(cSavegameDir, file) + ".save";

        return path;
    }

    // File internals
    private static FSaveFile CreateSaveFile(string relativePath)
    {
        // There is one FSaveFile per relative path, so repeated saves and loads of one path share
        // its state.
        FSaveFile file = mSaveFiles.Get(relativePath);
        if(file == null)
        {
            file = new FSaveFile(relativePath); // Applies default platform storage
            mSaveFiles[relativePath] = file;
        }

        return file;
    }

    public static void ClearSaveObjects()
    {
        mSaveFiles.Clear();
    }

    public static void PurgeFiles()
    {

    }

    private static string BuildChapterFilename(string baseFilename, int chapter)
    {
        string chapterFilename = baseFilename;

        if (chapter > 0)
        {
            // The chapter number is padded to two digits, so chapter 3 of "Default" gives
            // "Default.ch03".
            chapterFilename = string.Format("{0}.ch{1:00}", baseFilename, chapter);
        }

        return chapterFilename;
    }

    public static string GetNGPlusSuffix(bool ngp)
    {
        if (ngp)
        {
            return "_ngp";
        }

        return "";
    }

    // Bugged ABXY888: NGP saves were not always temporary when requested.  To fix: Pull the most recent NGP chapter and convert all chapters to match it
    // (a previous chapter could point to a state we took prior to an update, so we need to make sure our most recent chapter doesn't have larps)
    public static async Task FixupGameSlotsAsync()
    {
        // The title screen's cache of which slots hold a game is brought up to date also when
        // there is nothing to fix.
        RefreshSaveDataState();

        // Fixup for bugged NGP game slots
        if (!LoadCurrentGame(-1, false))
        {
            return;
        }

        // Only saves flagged as new game plus in the normal slot need repairing. Any other save is
        // left alone.
        if (!CurrentGame.Campaign.IsNewGamePlus)
        {
            return;
        }

        // The chapter is read before the thread switch, because each FixupNGPChapter call replaces
        // CurrentGame.
        int curChapter = CurrentGame.Campaign.CurrentChapter;
        await FAsyncUtil.RunInThread();
        {
            // Every chapter, including the base file (-1), is copied from the normal slot into the
            // ngp slot.
            FixupNGPChapter(-1);

            for (int i = 1; i <= curChapter; i++)
            {
                FixupNGPChapter(i);
            }
        }
        await FAsyncUtil.RunInUnity();

        // Delete the NGP version of the file we're using -- we only need the chapter saves
        ResetCurrentGame(false);

        if (FApp.PlayerData != null)
        {
            // The last chapter started moves to the ngp record, and -1 marks that no normal
            // chapter has been started.
            FApp.PlayerData.LastChapterStartedNGP = curChapter;
            FApp.PlayerData.LastChapterStarted = -1;
            FApp.PlayerData.Save();
        }

        // Title Screen Cache
        RefreshSaveDataState();
    }

    protected static void FixupNGPChapter(int chapter)
    {
        if (!SaveExists(BuildChapterFilename(CurrentFilename, chapter), false))
        {
            return;
        }

        LoadCurrentGame(chapter, false);

        FSaveFile re_save = SaveGameCurrentState(chapter, true);
        // Waiting here makes each chapter finish saving before the next load replaces CurrentGame.
        while (re_save.SaveInProgess)
        {
            System.Threading.Thread.Yield();
        }
    }

    public static void RefreshSaveDataState()
    {
        // The cached flags are always worked out for the default filename, which also replaces the
        // current filename.
        FFateSaveGameManager.SetCurrentFilename(FFateSaveGameManager.DefaultFilename);
        CachedNormalGameExists = CurrentGameExists(false);
        CachedNGPGameExists = CurrentGameExists(true);
    }
}
