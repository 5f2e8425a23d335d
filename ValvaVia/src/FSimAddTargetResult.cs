using System;
using System.Xml;

/// <summary>
/// <para>Describes a result to add to a target.</para>
/// Usage: &lt;AddResult Name="Damage" Value="1:Physical" IgnoreSimID="True"/&gt;
/// </summary>
[SaveVersion(0)]
public class FSimAddTargetResult : ISaveRef
{
    /// <summary>
    /// Name of the result to add to the results list.
    /// </summary>
    public string ResultName { get; protected set; }

    /// <summary>
    /// Value to use for the added result.
    /// </summary>
    public string ValueString { get; protected set; }

    /// <summary>
    /// Indicates whether to ignore the SimID for this add.
    /// </summary>
    public bool IgnoreSimID { get; protected set; }

    /// <summary>
    /// Init leaves both strings empty rather than null, so a new object never holds null values.
    /// </summary>
    public FSimAddTargetResult()
    {
        Init();
    }

    public void Dump(string indention, string indent, Action<string> log)
    {
        log(indention + "AddResult: Result=" + ResultName + ", Value=" + ValueString + ", IgnoreSimID=" + IgnoreSimID.ToString());
    }

    public void Init()
    {
        ResultName = "";
        ValueString = "";
        IgnoreSimID = false;
    }

    /// <summary>
    /// Strings are immutable, so sharing them still leaves the copy independent of the source.
    /// </summary>
    public FSimAddTargetResult DeepCopy()
    {
        return new FSimAddTargetResult
        {
            ResultName = ResultName,
            ValueString = ValueString,
            IgnoreSimID = IgnoreSimID
        };
    }

    /// <summary>
    /// An absent attribute keeps the current value, so loading into a used object keeps its old
    /// fields. It always returns true.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        ResultName  = root.GetAttrib("Name", ResultName);
        ValueString = root.GetAttrib("Value", ValueString);
        IgnoreSimID = root.GetAttrib("IgnoreSimID", IgnoreSimID);

        return true;
    }

    /// <summary>
    /// The field order here must match LoadInternal exactly: name, value, then flag.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(ResultName);
        writer.Write(ValueString);
        writer.Write(IgnoreSimID);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        // 0
        ResultName  = reader.ReadString();
        ValueString = reader.ReadString();
        IgnoreSimID = reader.ReadBool();
    }
}
