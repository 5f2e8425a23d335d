/*
 * Contract for an object that takes key, scroll-wheel, text-entry, touch and gamepad events, each
 * passed with a deltaTime, and that exposes a name.
 */
using UnityEngine;

public interface FInputHandlerInterface
{
	void HandleKeyEvent (float deltaTime, FKeyEvent e);

	void HandleScrollWheelEvent (float deltaTime, FScrollWheelEvent e);

	void HandleTextEntryEvent (float deltaTime, FTextEntryEvent e);

	void HandleTouchEvent (float deltaTime, FTouch t);

	void HandleGamepadEvent(float deltaTime, FGamepadEvent e);

	string InputHandlerName
	{
		get;
	}
}
