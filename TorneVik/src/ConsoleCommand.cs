/*
 * Attribute holding a description string, which the constructor stores unchanged in a public
 * field.
 */
using System;

public class ConsoleCommand : Attribute
{
    public string Description;

    public ConsoleCommand(string description)
    {
        Description = description;
    }
}
