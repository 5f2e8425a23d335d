using System;

/// <summary>
/// Marks an enum whose names are stored in each savegame, so saved values are mapped back by name
/// when the enum has changed since.
/// </summary>
[AttributeUsage(AttributeTargets.Enum)]
public class SaveEnum : Attribute
{
}
