/*
 * Turns a mouse GUI event or a Unity Touch into one touch record. The record keeps the raw
 * position and a position shifted by the x and y of offsetAndScale and then scaled by its z. Mouse
 * input always uses finger 0 with a tap count of 1 and keeps the mouse button. Touches keep their
 * own finger, tap count and phase, and use button -1. Consume marks the touch as consumed once and
 * records who took it.
 */
using UnityEngine;

public class FTouch : FBaseInputEvent
{
    public int FingerID;          //TouchID
    public int ButtonID;          //fake-TouchID for hardware mouse
    public Vector2 RawPosition;   //unaltered
    public Vector2 Position;      //fix @ objects actual position
    public int TapCount;
    public TouchPhase Phase;

    //FTouch by Default: Not a "true" deal. Mostly for use with internal processing.
    private FTouch() { }

    private FTouch(Event e, Vector3 offsetAndScale)
    {
        //convert this from an "event" to "touch" data...
        float x = e.mousePosition.x;
        // GUI event y counts from the top, so it is flipped to count from the bottom like touch
        // positions. With a screen height of 1080, a mouse y of 100 becomes 980.
        float y = Screen.height - e.mousePosition.y;
        float xoffset = offsetAndScale.x;
        float yoffset = offsetAndScale.y;
        float scale = offsetAndScale.z;

        // The offset is added before scaling. For example, x 200 with offset 40 and scale 0.5
        // gives 120.
        float xPos = (x + xoffset)* scale;
        float yPos = (y + yoffset)* scale;

        FingerID = 0;
        ButtonID = e.button;
        RawPosition.x = x;
        RawPosition.y = y;
        Position.x = xPos;
        Position.y = yPos;

        TapCount = 1;
        if (e.type == UnityEngine.EventType.MouseDown)
        {
            Phase = UnityEngine.TouchPhase.Began;
        }
        else if (e.type == UnityEngine.EventType.MouseUp)
        {
            Phase = UnityEngine.TouchPhase.Ended;
        }
        else if (e.type == UnityEngine.EventType.MouseDrag)
        {
            Phase = UnityEngine.TouchPhase.Moved;
        }
        else
        {
            // Any event type other than down, up or drag is also treated as Moved.
            Phase = UnityEngine.TouchPhase.Moved;
        }

    }

    private FTouch(Touch t, Vector3 offsetAndScale)
    {
        float x = t.position.x;
        // Touch positions already count from the bottom, so no flip is needed here.
        float y = t.position.y;
        float xoffset = offsetAndScale.x;
        float yoffset = offsetAndScale.y;
        float scale = offsetAndScale.z;

        float xPos = (x + xoffset) * scale;
        float yPos = (y + yoffset) * scale;

        FingerID = t.fingerId;
        ButtonID = -1;
        RawPosition.x = x;
        RawPosition.y = y;
        Position.x = xPos;
        Position.y = yPos;

        TapCount = t.tapCount;
        Phase = t.phase;
    }

    public void Consume(FSingleTouchableInterface touchable)
    {
        // Only the first consumer is recorded; later calls change nothing.
        if (Consumed)
            return;

        var consumingName = "null";

        // The name "null" is stored when there is no touchable or its log name is empty.
        if (touchable != null && !string.IsNullOrEmpty(touchable.LogName))
            consumingName = touchable.LogName;

        Consumed = true;
        ConsumedBy = consumingName;
    }

	public static FTouch CreateHackEmptyTouch()
	{
		// Leaves every field at its default value: zero positions, IDs and tap count, and the
		// first TouchPhase value.
		var touchEvent = new FTouch();
		return touchEvent;
	}

    public static FTouch CreateTouchEvent(Event e, Vector3 offsetAndScale)
    {
        // A null event gives null instead of a touch.
        if (e == null) return null;
        var touchEvent = new FTouch(e, offsetAndScale);
        return touchEvent;
    }

    public static FTouch CreateTouchEvent(Touch t, Vector3 offsetAndScale)
    {
        var touchEvent = new FTouch(t, offsetAndScale);
        return touchEvent;
    }

    public override string ToString()
    {
        return string.Format("TouchEvent -> FingerID:{0}, ButtonID:{1}, RawPosition:{2}, Position:{3}, TapCount:{4}, Phase:{5}",
            FingerID, ButtonID, RawPosition, Position, TapCount, Phase);
    }
}
