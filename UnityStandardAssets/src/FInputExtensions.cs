/*
 * Extension helpers that let an input handler test an event against what it expects and claim it
 * in one call. Each Consume helper runs its filters first and calls Consume last, so it returns
 * true only for the handler that actually takes the event. Consume itself returns false for an
 * already consumed event or a null handler. The Event checks screen raw Unity events by null and
 * kind.
 */
using UnityEngine;
using System.Collections.Generic;

public static class FInputExtensions {
	
	// Event Class Checks

	public static bool IsValidKeyEvent(this Event e) {
		return (e != null) && e.isKey && ((e.type == EventType.KeyDown) || (e.type == EventType.KeyUp));
	}
	
	public static bool IsValidTextEntryEvent(this Event e) {
		// Uses the same test as IsValidKeyEvent: non-null, a key event, and of type KeyDown or
		// KeyUp.
		return (e != null) && e.isKey && ((e.type == EventType.KeyDown) || (e.type == EventType.KeyUp));
	}
	
	public static bool IsValidScrollWheelEvent(this Event e) {
		return (e != null) && e.isScrollWheel;
	}
	
	public static bool IsValidMouseEvent(this Event e) {
		return (e != null) && e.isMouse;
	}

	// Scroll Wheel
	
	public static bool ConsumeMatchingScrollWheelEvent(this FScrollWheelEvent scrollWheelEvent, FInputHandlerInterface handler, FScrollWheelEvent.Dir dir) {
		return IsMatchingScrollWheelEvent(scrollWheelEvent, handler, dir) && scrollWheelEvent.Consume(handler);
	}
	
	public static bool IsMatchingScrollWheelEvent(this FScrollWheelEvent scrollWheelEvent, FInputHandlerInterface handler, FScrollWheelEvent.Dir dir) {
		// Consumed events never match, so a second handler asking for the same direction gets
		// false.
		if(scrollWheelEvent == null || scrollWheelEvent.Consumed) {
			return false;
		}

		bool dirMatches = 
			(dir == FScrollWheelEvent.Dir.Up && scrollWheelEvent.Up) ||
			(dir == FScrollWheelEvent.Dir.Down && scrollWheelEvent.Down) ||
			(dir == FScrollWheelEvent.Dir.Left && scrollWheelEvent.Left) ||
			(dir == FScrollWheelEvent.Dir.Right && scrollWheelEvent.Right);

		return dirMatches;
	}
	
	
	// Keys

	public static bool ConsumeMatchingKeyEvent(this FKeyEvent keyEvent, FInputHandlerInterface handler, KeyCode keyCode, EventModifiers mods = EventModifiers.None, bool down = true, bool initialOnly = true) {
		// With default arguments, only an initial key-down of keyCode whose modifiers match None
		// is consumed. Key-ups, non-initial events and other modifiers return false.
		if(keyEvent == null) {
			return false;
		}
		
		// Check Key Codes
		if(keyEvent.KeyCode != keyCode) {
			return false;
		}

		// Check Modifier Keys
		if(!keyEvent.ModsMatch(mods)) {
			return false;
		}
		
		// Check Bool Props
		if(down != keyEvent.Down) {
			return false;
		}
		// Passing initialOnly as false also accepts non-initial events with the same Down value.
		if(initialOnly && !keyEvent.Initial) {
			return false;
		}

		// We Made It So Match, Consume!
		return keyEvent.Consume(handler);
	}

	/// <summary>
	/// Applies the same filters as the single-key overload but accepts any code in keyCodes. A null
	/// or empty list never matches, and mods, down and initialOnly have no defaults here.
	/// </summary>
	public static bool ConsumeMatchingKeyEvent(this FKeyEvent keyEvent, FInputHandlerInterface handler, List<KeyCode> keyCodes, EventModifiers mods, bool down, bool initialOnly) {
		if(keyEvent == null) {
			return false;
		}

		// Check The Keycodes
		if(keyCodes == null) {
			return false;
		}
		if(keyCodes.Count <= 0) {
			return false;
		}

		// Check for a Filter Up/Down characteristic
		if(keyEvent.Down != down) {
			return false;
		}

		// Initial
		if(!keyEvent.Initial && initialOnly) {
			return false;
		}

		// Check Modifier Keys
		if(!keyEvent.ModsMatch(mods)) {
			return false;
		}

		// Check the keycodes
		if(!keyCodes.Contains(keyEvent.KeyCode)) {
			return false;
		}

		return keyEvent.Consume(handler);
	}
	
	// Gamepad

    public static bool ConsumeMatchingGamepadEvent(this FGamepadEvent gamepadEvent, FInputHandlerInterface handler, int actionID, bool down = true, bool initialOnly = true) {
		if(gamepadEvent == null) {
			return false;
		}

		// Check the Action
		if(gamepadEvent.ActionID != actionID) {
			return false;
		}

		// Check Bool Props
		if(gamepadEvent.Down != down) {
			return false;
		}
		// Example: a held button (Down true, Initial false) matches only when initialOnly is
		// false.
		if(!gamepadEvent.Initial && initialOnly) {
			return false;
		}

		return gamepadEvent.Consume(handler);
	}

    public static bool ConsumeMatchingGamepadEvent(this FGamepadEvent gamepadEvent, FInputHandlerInterface handler, int[] actionIDs, bool down = true, bool initialOnly = true) {
		if(gamepadEvent == null) {
			return false;
		}

		// Check Bool Props
		if(gamepadEvent.Down != down) {
			return false;
		}
		if(!gamepadEvent.Initial && initialOnly) {
			return false;
		}

		// Check the actions
		if(!actionIDs.Contains(gamepadEvent.ActionID)) {
			return false;
		}

		return gamepadEvent.Consume(handler);
	}
}
