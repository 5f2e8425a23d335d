/*
 * Wraps one keyboard press or release as an input event, built either from a Unity GUI Event or
 * from raw key values. Up is always the opposite of Down. Initial is passed in by the caller and
 * copied as is. ModsMatch compares modifier flags while ignoring the FunctionKey flag.
 */
using UnityEngine;

public class FKeyEvent : FBaseInputEvent
{
    public KeyCode KeyCode { get; protected set; }
    public EventModifiers Modifiers { get; protected set; }
    public bool Initial { get; protected set; }
    public bool Down { get; protected set; }
    public bool Up { get; protected set; }

    private FKeyEvent()
    {
    }

    /// <summary>
    /// FunctionKey is cleared from both sides before comparing, and the stored Modifiers keeps that
    /// flag cleared afterwards. For example, stored Shift|FunctionKey against Shift matches.
    /// </summary>
    public bool ModsMatch(EventModifiers mods)
    {
        Modifiers &= ~UnityEngine.EventModifiers.FunctionKey;
        mods &= ~UnityEngine.EventModifiers.FunctionKey;

        return Modifiers == mods;
    }

    public static FKeyEvent CreateKeyEvent(Event e, bool down, bool initial)
    {
        // Events that fail the key-event check produce null, so callers must test the result.
        if (!e.IsValidKeyEvent())
            return null;

        return new FKeyEvent()
        {
            KeyCode = e.keyCode,
            Modifiers = e.modifiers,
            Initial = initial,
            Down = down,
            Up = !down
        };
    }

    /// <summary>
    /// Skips the Event validation and takes the key and modifiers exactly as given.
    /// </summary>
    public static FKeyEvent CreateMissingUnityKeyEvent(KeyCode kc, EventModifiers mods, bool down, bool initial)
    {
        return new FKeyEvent()
        {
            KeyCode = kc,
            Modifiers = mods,
            Initial = initial,
            Down = down,
            Up = !down
        };
    }

    public override string ToString()
    {
        return string.Format("KeyEvent -> KeyCode:{0}, Down:{1}, Up:{2}, Initial:{3}, Modifiers:{4}", KeyCode.ToString(), 
            Down, Up, Initial, Modifiers.ToString());
    }
}
