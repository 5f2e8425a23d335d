// Stand-in for Rewired's enums: controller, element and action types, and axis poles.
namespace Rewired
{
	public enum ControllerType
	{
		Keyboard = 0,
		Mouse = 1,
		Joystick = 2,
		Custom = 20,
	}

	public enum ControllerElementType
	{
		Button = 1,
	}

	public enum InputActionType
	{
		Axis = 0,
		Button = 1,
	}

	public enum Pole
	{
		Positive = 0,
		Negative = 1,
	}
}
