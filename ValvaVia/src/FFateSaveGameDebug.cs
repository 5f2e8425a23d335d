/*
 * Captures a whole FWorld as a nested, uncompressed savegame blob in WorldBytes, and
 * DeserializeWorld rebuilds an inactive world from that blob. SaveInternal and LoadInternal store
 * the blob behind a leading null flag.
 */
using System.Text;

[SaveVersion(0)]
public class FFateSaveGameDebug : FFateSaveGameSection, ISaveRef
{
    // Servers as a data container and helper for maintaining debug save data

    public byte[] WorldBytes { get; protected set; }

    // Building this guy
    public void PopulateFrom(FWorld world)
    {
        using (FBinWriter wtr = new FBinWriter())
        {
            // Being a constant, it always selects the Uncompressed mode below.
            const bool easyToDebug = true;

            using (FSavegameWriter swtr = new FSavegameWriter(wtr, false, "world", easyToDebug?FSavegameCompressionMode.Uncompressed:FSavegameCompressionMode.BestCompression))
            {
                FSaveRef.WriteRef(swtr, world);
            }
            // The bytes are taken only after the inner savegame writer's using block has ended.
            WorldBytes = wtr.GetBytes();
        }
    }

    // Game
    public FWorld DeserializeWorld()
    {
        FWorld world = null;

        using (FBinReader rdr = new FBinReader(WorldBytes))
        {
            using (FSavegameReader srdr = new FSavegameReader(rdr, false, "world", FSavegameCompressionMode.INVALID))
            {
                world = FSaveRef.ReadRef(srdr, FWorld.Allocate);

                if (world != null)
                {
                    // The restored world is deactivated, so Unity does not update it until a
                    // caller activates it.
                    world.gameObject.SetActive(false);
                }
                else
                {
                    FCoreUtil.Warning("FFateSaveGameDebug: Got null when deserializing world");
                }
            }
        }
        return world;
    }

    // Loading and Saving

    public void SaveInternal(FSavegameWriter writer)
    {
        // The flag comes before the bytes so LoadInternal knows whether an array follows.
        bool nullBytes = WorldBytes == null;
        writer.Write(nullBytes);
        if (!nullBytes)
        {
            writer.Write(WorldBytes, true);
        }
    }

    public void LoadInternal(FSavegameReader reader)
    {
        bool nullBytes = reader.ReadBool();
        // When the flag says null, WorldBytes keeps whatever value it already had.
        if (!nullBytes)
        {
            WorldBytes = reader.ReadByteArray(-1);
        }
    }

    public override void DebugDump(StringBuilder builder, int indentLevel)
    {
    }
}
