/// <summary>
/// Holds a named integer game-state value that can be saved. SaveInternal writes Name and then
/// Value, and LoadInternal reads them back in that same order, so the two methods must change
/// together.
/// </summary>
[SaveVersion(0)]
public class FGameStateVariable : ISaveRef
{
    public string Name { get; protected set; }
    public int Value { get; protected set; }

    
    // Methods

    public FGameStateVariable()
    {
    }

    public void Init()
    {
        Name = "";
        Value = 0;
    }

    public void SetData(string name, int value)
    {
        Name = name;
        Value = value;
    }

    public void SetValue(int value)
    {
        Value = value;
    }
    
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(Name);
        writer.Write(Value);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        Name = reader.ReadString();
        Value = reader.ReadInt();
    }
}
