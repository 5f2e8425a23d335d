/*
 * Turns a Unity scroll-wheel GUI event into direction flags, together with the mouse position and
 * modifiers. Both deltas are negated first. A negative delta.y of -3 becomes 3 and sets Up, and a
 * delta.x of 2 becomes -2 and sets Left. An axis with zero delta sets neither of its two flags.
 */
using UnityEngine;

public class FScrollWheelEvent : FBaseInputEvent
{
	public enum Dir
	{
		Up,
		Down,
		Left,
		Right
	}

    public Vector2 MousePosition { get; protected set; }
    public EventModifiers Modifiers { get; protected set; }
    public bool Up { get; protected set; }
    public bool Down { get; protected set; }
    public bool Left { get; protected set; }
    public bool Right { get; protected set; }

    private FScrollWheelEvent()
    {
    }

    public static FScrollWheelEvent CreateScrollWheelEvent(Event e)
    {
        // Events that fail the scroll-wheel check give null.
        if (!e.IsValidScrollWheelEvent())
            return null;

        var x = -e.delta.x;
        var y = -e.delta.y;

        return new FScrollWheelEvent()
        {
            MousePosition = e.mousePosition,
            Modifiers = e.modifiers,
            Up = (y > 0f),
            Down = (y < 0f),
            Left = (x < 0f),
            Right = (x > 0f)
        };
    }

    public override string ToString()
    {
        return string.Format("ScrollWheelEvent -> Up:{0}, Down:{1}, Left:{2}, Right:{3}, Modifiers:{4}", Up, Down,
            Left, Right, Modifiers.ToString());
    }
}
