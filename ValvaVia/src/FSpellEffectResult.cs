/// <summary>
/// Holds a named result string paired with a sim ID, and persists it two ways: Save/Load through
/// the savegame stream and BinWrite/BinRead through the binary writer/reader. Both paths store
/// Name, Result, then SimID, so each reader must take the fields in that same order. Init resets to
/// empty strings and FSimID.Invalid. DeepCopy is a plain field copy, since the struct holds
/// immutable strings and a value ID.
/// </summary>
[SaveVersion(0)]
// A struct for storing a list of spell effect results
public struct FSpellEffectResult : ISaveNonRef, IBinReadWrite
{
    public string Name;
    public string Result;
    public FSimID SimID;

    public FSpellEffectResult(string name, string result, FSimID simID)
    {
        Name = name;
        Result = result;
        SimID = simID;
    }

    public void Init()
    {
        Name = "";
        Result = "";
        SimID = FSimID.Invalid;
    }

    public FSpellEffectResult DeepCopy()
    {
        return new FSpellEffectResult()
        {
            Name = Name,
            Result = Result,
            SimID = SimID,
        };
    }

    public override string ToString()
    {
        return Name + ":" + Result + ":" + SimID;
    }
        
	public void Save(FSavegameWriter writer)
    {
        writer.Write(Name);
        writer.Write(Result);
        FSaveNonRef.Write(writer, SimID);
    }

    public void Load(FSavegameReader reader)
	{
        int version = reader.GetVersion(typeof(FSpellEffectResult));

        Name = reader.ReadString();
        Result = reader.ReadString();

        // Saves written by Save carry the SimID, so it is read here to keep the stream aligned.
        if (version >= 0)
        {
            SimID = FSaveNonRef.Read<FSimID>(reader);
        }
        else
        {
            SimID = FSimID.Invalid;
        }
    }
    public bool BinRead(FBinReader reader)
    {
        Name = reader.ReadString();        
        Result = reader.ReadString();
        // The false flag matches the one BinWrite passes, so reading mirrors writing.
        SimID = reader.ReadBinaryObject<FSimID>(false);
        return true;
    }
    public void BinWrite(FBinWriter writer)
    {
        writer.Write(Name);        
        writer.Write(Result);
        writer.Write(SimID, false);
    }
}
