using System;

/// <summary>
/// Describes a potential action that an actor may take.
/// </summary>
public class FSimPotentialAIAction
{
    /// <summary>
    /// The type of action being taken.
    /// </summary>
    public Types Type { get; set; }

    /// <summary>
    /// The actor doing the action.
    /// </summary>
    public FSimID Actor { get; set; }

    /// <summary>
    /// The target being acted on.
    /// </summary>
    public FSimID Target { get; set; }

    /// <summary>
    /// The tile location being acted upon.
    /// </summary>
    public FPoint2 Tile { get; set; }

    /// <summary>
    /// The name of the spell that might be used in this action.
    /// </summary>
    public string Spell { get; set; }

    /// <summary>
    /// None is the enum's first value and the one Init sets.
    /// </summary>
    public enum Types
    {
        None,
        Move,
        Spell
    }

    public FSimPotentialAIAction()
    {
        Init();
    }

    /// <summary>
    /// IDs and tile start at their invalid markers and the spell name is empty, so a fresh action
    /// refers to nothing.
    /// </summary>
    protected void Init()
    {
        Type = Types.None;
        Actor = FSimID.Invalid;
        Target = FSimID.Invalid;
        Tile = FPoint2.invalid;
        Spell = "";
    }
};
