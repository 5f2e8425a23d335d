/*
 * Root input handler at fixed priority 50 that filters each incoming event kind against option
 * flags parsed from a period-separated string. The constructor reads that string from
 * FConfigCore.InputLoggerOptions, and SetOptions can replace it later. Each Handle method returns
 * early when its flag is off. InitialOnly additionally drops non-initial key and gamepad events.
 */
using UnityEngine;
using System;
using System.Linq;

public class FInputLogger : FRootInputHandlerInterface {

	[Flags]
	public enum Flags {
		None = 0,
		// Input Events
		Key = 1 << 0,
		ScrollWheel = 1 << 1,
		TextEntry = 1 << 2,
		Touch = 1 << 3,
		// Gamepad Specific
		Axis = 1 << 4,
		Button = 1 << 5,
		
		InitialOnly = 1 << 6,
		/// <summary>
		/// All covers the six event kinds but not InitialOnly, which must be listed separately.
		/// </summary>
		All = Key | ScrollWheel | TextEntry | Touch | Axis | Button,
	};

	const int cRootInputHandlerPriority = 50;
	Flags Options;

	public FInputLogger() {
		string optionsString = FConfigCore.InputLoggerOptions;
		
		// Check for For The Root Options
		SetOptions(optionsString);
	}
	
	public void SetOptions(string optionsString) {
		// A null or empty string keeps the current options instead of resetting them.
		if(string.IsNullOrEmpty(optionsString)) {
			return;
		}
		
		Options = Flags.None;
		
		// Strip Whitespaces out of the option
		string str = new string(optionsString.ToCharArray().Where(c => !char.IsWhiteSpace(c)).ToArray());
		
		// Break up the string String.SplitByPeriod
		char[] splits = new char[]{ '.' };
		// Example: " Key . Button.InitialOnly" loses its whitespace to become
		// "Key.Button.InitialOnly" and yields Key | Button | InitialOnly. Matching is
		// case-insensitive, and unknown chunks are ignored.
		string[] chunks = str.Split(splits);
		for(int i = 0; i < chunks.Length; ++i) {
			string chunk = chunks[i].ToLower();
			// "none" clears flags set by earlier chunks and stops, so in "key.none.axis" neither
			// key nor axis survives.
			if(chunk == "none") {
				Options = Flags.None;
				return;
			} else if(chunk == "key") {
				Options |= Flags.Key;
			} else if(chunk == "scrollwheel") {
				Options |= Flags.ScrollWheel;
			} else if(chunk == "textentry") {
				Options |= Flags.TextEntry;
			} else if(chunk == "touch") {
				Options |= Flags.Touch;
			} else if(chunk == "all") {
				Options |= Flags.All;
			} else if(chunk == "initialonly") {
				Options |= Flags.InitialOnly;
			} else if(chunk == "axis") {
				Options |= Flags.Axis;
			} else if(chunk == "button") {
				Options |= Flags.Button;
			}
		}
	}
	
	public int GetRootInputHandlerPriority() {
		return cRootInputHandlerPriority;
	}


	public string InputHandlerName {
		get {
			return "FInputLogger";
		}
	}

	public void HandleKeyEvent(float deltaTime, FKeyEvent e) {
		if(((Options & Flags.Key) == 0)) {
			return;
		}
		
		if((Options & Flags.InitialOnly) != 0) {
			if(!e.Initial) {
				return;
			}
		}
	}
	
	public void HandleScrollWheelEvent(float deltaTime, FScrollWheelEvent e) {
		if((Options & Flags.ScrollWheel) == 0) {
			return;
		}
	}
	
	public void HandleTextEntryEvent(float deltaTime, FTextEntryEvent e) {
		if((Options & Flags.TextEntry) == 0) {
			return;
		}
	}
	
	public void HandleTouchEvent(float deltaTime, FTouch t) {
		if((Options & Flags.Touch) == 0) {
			return;
		}
	}
	
	public void HandleGamepadEvent(float deltaTime, FGamepadEvent e) {
		// Check For Axis
		if(((Options & Flags.Axis) == 0) && (e.Type == FGamepadEvent.GamepadEventType.Axis)) {
			return;
		}
		// Check For Button
		if(((Options & Flags.Button) == 0) && (e.Type == FGamepadEvent.GamepadEventType.Button)) {
			return;
		}
		
		if((Options & Flags.InitialOnly) != 0) {
			if(!e.Initial) {
				return;
			}
		}
	}
}
