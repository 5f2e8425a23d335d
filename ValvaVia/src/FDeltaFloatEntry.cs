/*
 * Read-only record of a float value with a DeltaOps mode and an ID, set by the constructor or by
 * LoadInternal reading the fields in the order SaveInternal writes them.
 */
using TorneVik;

[SaveVersion(0)]
public class FDeltaFloatEntry : ISaveRef
{
  /// <summary>
  /// The defaults apply to the parameterless constructor, which exists for an object that
  /// LoadInternal then fills.
  /// </summary>
  protected DeltaOps mMode = DeltaOps.None;
  protected int mUniqueID = -1;
  protected float mValue = 0.0f;

  public DeltaOps Mode { get { return mMode; } }
  public float Value { get { return mValue; } }
  public int UniqueID { get { return mUniqueID; } }

  public FDeltaFloatEntry() {}

  public FDeltaFloatEntry( DeltaOps mode, float value, int uniqueID )
  {
    mMode = mode;
    mValue = value;
    mUniqueID = uniqueID;
  }

  public void SaveInternal( FSavegameWriter writer )
  {
    writer.WriteEnum<DeltaOps>(mMode);
    writer.Write(mValue);
    writer.Write(mUniqueID);
  }

  public void LoadInternal( FSavegameReader reader )
  {
    mMode = reader.ReadEnum<DeltaOps>(DeltaOps.None);
    mValue = reader.ReadFloat();
    mUniqueID = reader.ReadInt();
  }

}
