/*
 * Wraps one typed character from a GUI event. Events that fail the text-entry check give null.
 */
using UnityEngine;

public class FTextEntryEvent : FBaseInputEvent
{
	public char Character { get; protected set; }

	private FTextEntryEvent()
	  :	base()
	{
	}

	public static FTextEntryEvent CreateTextEntryEvent(Event e)
	{
		if (!e.IsValidTextEntryEvent())
			return null;

		return new FTextEntryEvent()
		{
			Character = e.character
		};
	}

    public override string ToString()
    {
        return string.Format("TextEntryEvent -> Character:({0})", Character.ToString());
    }
}
