/*
 * A read-only input event for one Rewired action on one player, consumable through
 * FBaseInputEvent. Two factory methods build it, one for axis input and one for button input. Up
 * is always the negation of Down. Initial separates a press or release from a hold, as the
 * ToString labels show.
 */
using Rewired;

public class FGamepadEvent : FBaseInputEvent
{
	
	public enum GamepadEventType {
		Axis, 
		Button
	}
	
	FGamepadEvent() {
	}
	
	public static FGamepadEvent CreateGamepadAxisEvent(Player rewiredPlayer, float val, int actionID, bool down, bool initial) {
		return new FGamepadEvent()
		{
			RewiredPlayer = rewiredPlayer,
			Type = GamepadEventType.Axis,
			Val = val,
			ActionID = actionID,
			Up = !down,
			Down = down,
			Initial = initial
		};
	}
	
	public static FGamepadEvent CreateGamepadButtonEvent(Player rewiredPlayer, int actionID, bool down, bool initial) {
		// Button events carry no analog value, so Val is 1 when down and 0 when up.
		return new FGamepadEvent()
		{
			RewiredPlayer = rewiredPlayer,
			Type = GamepadEventType.Button,
			Val = down ? 1f : 0f,
			ActionID = actionID,
			Up = !down,
			Down = down,
			Initial = initial
		};
	}
	
	public GamepadEventType Type {get; protected set;}
	public Player RewiredPlayer {get; protected set;}
	// Set For Axis Events (Thumbsticks, Triggers) To Represent How Much They Are Activated
	// For Buttons, It Is Set To 1 If Pressed, To 0 If Not
	public float Val {get; protected set;}
	public int ActionID {get; protected set;}
	public bool Up {get; protected set;}
	public bool Down {get; protected set;}
	public bool Initial {get; protected set;}
	
	public override string ToString() {
		if(Type == GamepadEventType.Axis) {
			return string.Format("GamepadAxisEvent -> RewiredPlayerName:{0}, Action:{1}, Val:{2}, Up:{3}, Down:{4}, Initial:{5}", RewiredPlayer.name, ActionID, Val, Up, Down, Initial);
		} else {
			string btnState = null;
			// Since Up is always !Down, exactly one branch matches. An up event that is not
			// initial is labelled UNDEFINED.
			if(Down && Initial) {
				btnState = "Press";
			} else if(Down && !Initial) {
				btnState = "Hold";
			} else if(Up && Initial) {
				btnState = "Release";
			} else if(Up && !Initial) {
				btnState = "UNDEFINED";
			}
			
			string actionName = ReInput.mapping.GetAction(ActionID)?.name;
			// These timings are read from the player when ToString runs, not stored with the
			// event.
			float totalTimePressed = RewiredPlayer.GetButtonTimePressed(ActionID);
			float totalTimeUnpressed = RewiredPlayer.GetButtonTimeUnpressed(ActionID);
			return string.Format("GamepadButtonEvent -> {0}.{1}.{2} | ({3}), ({4})", RewiredPlayer.name, actionName, btnState, totalTimePressed, totalTimeUnpressed);
		}
	}
}
