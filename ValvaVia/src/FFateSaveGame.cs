using System.IO;
using System.Text;

//----------------------------------------------------------------------
// Sure, there are plenty of holes in this implementation, 
//     performance issues for example that currently don't matter.
//----------------------------------------------------------------------

/// <summary>
/// FFateSaveGame. A monobehavior save game system, as opposed to FSaveSystem which is serializable data.
/// </summary>
[SaveVersion(0)]
public class FFateSaveGame : FFateSaveGameSection, ISaveRef
{
    public const int cMinSaveVersion = 20;

    public FFateSaveGameHeader Header { get; protected set; }
    public FFateSaveGamePlayer Player { get; protected set; }
    public FFateSaveGameCampaign Campaign { get; protected set; }
    public FFateSaveGameDebug Debug { get; protected set; }
    public bool MemoryOnly { get; protected set; }

    public FFateSaveGame()
    {
        Header = new FFateSaveGameHeader();
        Player = new FFateSaveGamePlayer();
        Campaign = new FFateSaveGameCampaign();
        // Debug stays null unless CollateData is called with debug set, and SaveInternal relies on
        // that null check.
        Debug = null; // Debug sections should not be created until they asked to be created, unless sent into CollateData
    }

    public FFateSaveGame(bool memoryOnly) : this() {
        MemoryOnly = memoryOnly;
    }

    internal bool WorldIs(string name) {
        if (Campaign != null) {
            return Campaign.CurrentProtoWorldName == name;
        }
        return false;
    }

    /// <summary>
    /// Compiles all the various bits into the savegame. Debug determines whether or not to create the debug sub-section
    /// </summary>
    /// <param name="world"></param>
    /// <param name="playerMeta"></param>
    /// <param name="debug"></param>
    public void CollateData(FWorld world, FPlayerMeta playerMeta, bool debug = false)
    {
        // Populate the savegame data
        Header.PopulateFrom(world);
        // Each section is filled from the world first and then from player meta, so the meta
        // values applied second take precedence.
        Player.PopulateFrom(world);
        Player.PopulateFrom(playerMeta);
        Campaign.PopulateFrom(world);
        Campaign.PopulateFrom(playerMeta);

        if (debug) {
            Debug = new FFateSaveGameDebug();
            Debug.PopulateFrom(world);
        }
        else {
            Debug = null;
        }
    }

    public byte[] Save(FWorld world, FPlayerMeta playerMeta, bool debug = false)
    {
        if (world == null) {
            return null;
        }

        // Populate the savegame data
        using (new FScopedTimerLog("CollateData", false, true)) {
            CollateData(world, playerMeta, debug);
        }

        // Turn everything into binary format
        using (new FScopedTimerLog("SavegameWriter", false, true)) {
            using (FBinWriter binaryWriter = new FBinWriter()) {
                using (FSavegameWriter writer = new FSavegameWriter(binaryWriter, false, "save", FSavegameCompressionMode.GZip)) {
                    // The writer must be disposed before GetBytes, so that the compressed stream
                    // is flushed into the buffer.
                    writer.WriteRef(this);
                }
                return binaryWriter.GetBytes();
            }
        }
    }

    /// <summary>
    /// Saves the world state without trying to mangle in the campaign and save name, under the assumption that it's at the
    /// point of restarting the encounter. 
    /// </summary>
    /// <returns></returns>
    public byte[] SaveCurrentState()
    {
        // Unlike Save, this skips CollateData and writes the sections as they are.
        byte[] result = null;

        using (FBinWriter binaryWriter = new FBinWriter()) {
            using (FSavegameWriter writer = new FSavegameWriter(binaryWriter, false, "save", FSavegameCompressionMode.GZip)) {
                writer.WriteRef(this);
            }
            result = binaryWriter.GetBytes();
        }

        return result;
    }

    /// <summary>
    /// Attempts to load a savegame file. Performs data integrity checks, and the various versionings to get it into the 
    /// correct format for gameplay later.
    /// </summary>
    /// <param name="stream">File stream for the file to load a savegame from</param>
    /// <returns>A new FFateSaveGame file object</returns>
    public static FFateSaveGame Load(Stream stream)
    {
        if (stream == null) {
            return null;
        }

        FFateSaveGame newGame = null;

        try {
            using (FBinReader binaryReader = new FBinReader(stream)) {
                // Saves below the minimum version throw, and that is caught below as a null
                // result.
                using (FSavegameReader reader = new FSavegameReader(binaryReader, false, "save", cMinSaveVersion)) {
                    newGame = reader.ReadRef <FFateSaveGame>();
                }
            }
        }
        catch (FSavegameLoadVersionUnsupportedException ex) {
            FCoreUtil.Warning("Not loading old save: " + ex.Message);
            newGame = null;
        }
        catch (FChunkException ex) {
            FCoreUtil.Warning("Save game failed to load because it's corrupt or versioning didn't handle it correctly: " + ex.Message);
            newGame = null;
        }

        return newGame;
    }

    /// <summary>
    /// Not typically needed, but in intentional circumstances can be useful
    /// </summary>
    /// <returns></returns>
    public FFateSaveGame DeepCopy() {
        // Debug is not copied, so the copy always has a null Debug section.
        FFateSaveGame save = new FFateSaveGame();
        save.Header = Header.DeepCopy ();
        save.Player = Player.DeepCopy ();
        save.Campaign = Campaign.DeepCopy ();
        
        return save;
    }

    /// <summary>
    /// Save the content attribute data
    /// </summary>
    /// <param name="writer"></param>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteRef(Header);
        writer.WriteRef(Player);
        writer.WriteRef(Campaign);

        // Serialize the other data sections
        bool serializedDebug = Debug != null;
        // This flag comes before the optional section, and LoadInternal reads it back in the same
        // order.
        writer.Write(serializedDebug);

        if (Debug != null) {
            writer.WriteRef(Debug);
        }
    }

    /// <summary>
    /// Loads the content attribute data
    /// </summary>
    /// <param name="reader"></param>
    public void LoadInternal(FSavegameReader reader)
    {
        // The version is read but not used yet. Sections are read in the same order SaveInternal
        // wrote them.
        int version = reader.GetVersion(typeof(FFateSaveGame));

        // If we wanted to start versioning saves down the road, this is how we would migrate their contents.
        // (They would have to provide the migration mechanism, but this is how we'd know to call it.)

        // Serialize all sections (twice if in base class obviously)
        Header = reader.ReadRef <FFateSaveGameHeader>();
        Player = reader.ReadRef <FFateSaveGamePlayer>();
        Campaign = reader.ReadRef <FFateSaveGameCampaign>();

        bool serializedDebug = reader.ReadBool();
        Debug = serializedDebug ? reader.ReadRef<FFateSaveGameDebug>() : null;    
    }

    public override void DebugDump(StringBuilder builder, int indentLevel)
    {
    }
}
