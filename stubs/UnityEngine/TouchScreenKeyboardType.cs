// Stand-in for the Unity engine: TouchScreenKeyboardType.
namespace UnityEngine
{
	public enum TouchScreenKeyboardType
	{
		Default = 0,
		PhonePad = 5,
		EmailAddress = 7,
		Social = 9,
	}
}
