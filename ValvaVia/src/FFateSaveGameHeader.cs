/*
 * Records the core build number, a migration version and the total running game time. PopulateFrom
 * ignores its world argument and reads these values from global app state.
 */
using System.Text;

[SaveVersion(1)]
public class FFateSaveGameHeader : FFateSaveGameSection, ISaveRef
{
    /// <summary>
    /// Saves written before header version 1 have no migration field in the stream.
    /// </summary>
    protected const int cAddMigrationVersion = 1;

    public int CoreBuildNumber { get; protected set; }
    public int MigrationVersion { get; protected set; }
    public float RunningGameTime { get; protected set; }

    public FFateSaveGameHeader() { }

    // Collation/Population
    public void PopulateFrom(FWorld world)
    {
        CoreBuildNumber = FVersionInfo.CoreBuildNumber;
        // Collation always resets the migration version to 0.
        MigrationVersion = 0;
        RunningGameTime = FApp.RunningTimeTotal;
    }

    public FFateSaveGameHeader DeepCopy()
    {
        FFateSaveGameHeader result = new FFateSaveGameHeader();

        result.CoreBuildNumber = CoreBuildNumber;
        result.MigrationVersion = MigrationVersion;
        result.RunningGameTime = RunningGameTime;

        return result;
    }

    public void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(CoreBuildNumber);
        writer.Write(MigrationVersion);
        writer.Write(RunningGameTime);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        int version = reader.GetVersion(typeof(FFateSaveGameHeader));

        CoreBuildNumber = reader.ReadInt();

        // For version 0 headers, MigrationVersion keeps its current value.
        if (version >= cAddMigrationVersion)
        {
            MigrationVersion = reader.ReadInt();
        }

        // The running time is read last, after the optional migration field, matching the write
        // order.
        RunningGameTime = reader.ReadFloat();
    }

    public override void DebugDump(StringBuilder builder, int indentLevel)
    {
    }
}
