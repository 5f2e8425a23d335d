/*
 * Describes an entry area: a name, a position with a width and height, the target it leads to, and
 * a list of tile positions, all saved in binary. The save format is at version 1. Loading asks the
 * reader which version the data was written with and skips an int that only version 0 data holds,
 * so older saves still line up with the current field order.
 */
using System.Collections.Generic;

[SaveVersion(1)]
public class FEntryData : ISaveRef
{
    private const int cRemovedShowChapterTitle = 1;

    public string Name
    {
        get;
        set;
    }

    public FPoint2 Position
    {
        get;
        set;
    }

    public float Width
    {
        get;
        set;
    }

    public float Height
    {
        get;
        set;
    }

    public string LeadsTo
    {
        get;
        set;
    }

    public List<FPoint2> TilePositions
    {
        get;
        set;
    }

    public FEntryData()
    {
        this.Name = "";
        this.Position = FPoint2.invalid;
        // A new entry starts as a 32 by 32 area.
        this.Width = 32f;
        this.Height = 32f;
        this.LeadsTo = "";
    }

    public FEntryData(FEntryData other)
    {
        this.Name = other.Name;
        this.Position = other.Position;
        this.Width = other.Width;
        this.Height = other.Height;
        this.LeadsTo = other.LeadsTo;
    }

    /// <summary>
    /// Writes the version 1 layout, which has no extra int after LeadsTo; LoadInternal must read
    /// these fields in this order.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.WriteNullableString(this.Name);
        writer.Write(this.Position);
        writer.Write(this.Width);
        writer.Write(this.Height);
        writer.WriteNullableString(this.LeadsTo);
        writer.Write(this.TilePositions);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        // This is the version stored for FEntryData in the data being read, which can be lower
        // than the current SaveVersion of 1.
        int version = reader.GetVersion(typeof(FEntryData));
        this.Name = reader.ReadNullableString();
        this.Position = reader.ReadFPoint2();
        this.Width = reader.ReadFloat();
        this.Height = reader.ReadFloat();
        this.LeadsTo = reader.ReadNullableString();
        // Version 0 data holds one int after LeadsTo. It is read and thrown away so that
        // TilePositions starts at the right place. For example, on version 0 data the reader takes
        // Name, Position, Width, Height, LeadsTo, the int and then the tile list; on version 1
        // data it takes the same fields without the int.
        if (version < 1)
        {
            reader.ReadInt();
        }

        this.TilePositions = reader.ReadFPoint2List(false);
    }
}
