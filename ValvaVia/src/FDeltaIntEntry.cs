/// <summary>
/// Stores one saved integer change, made of an operation mode, a value and an ID that stays -1
/// unless the three-argument constructor sets it. Saving writes mode, value and ID in that order,
/// and loading has to read them back in the same order, giving None as the enum fallback.
/// </summary>
[SaveVersion(0)]
public class FDeltaIntEntry : ISaveRef {
    public DeltaOps Mode { get { return mMode; } }
    public int Value { get { return mValue; } }
    public int UniqueID { get { return mUniqueID; } }

    protected DeltaOps mMode;
    protected int mValue;

    protected int mUniqueID = -1;

    public FDeltaIntEntry() {
    }

    public FDeltaIntEntry(DeltaOps mode, int value, int uniqueID) {
        this.mMode = mode;
        this.mValue = value;
        this.mUniqueID = uniqueID;
    }

    public void SaveInternal(FSavegameWriter writer) {
        writer.WriteEnum<DeltaOps>(mMode);
        writer.Write(mValue);
        writer.Write(mUniqueID);
    }

    public void LoadInternal(FSavegameReader reader) {
        mMode = reader.ReadEnum<DeltaOps>(DeltaOps.None);
        mValue = reader.ReadInt();
        mUniqueID = reader.ReadInt();
    }
}
