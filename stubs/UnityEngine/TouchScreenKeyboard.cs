// Stand-in for the Unity engine: TouchScreenKeyboard. No on-screen keyboard is shown: Open returns a
// keyboard that keeps its text until a test finishes it. Stand-in hooks: TouchScreenKeyboard.Current
// (the last one opened); its text can be set.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		public static TouchScreenKeyboard Current { get; private set; }

		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get; private set; }
		public bool wasCanceled { get; private set; }
		public TouchScreenKeyboardType type { get; private set; }

		TouchScreenKeyboard(string text, TouchScreenKeyboardType type)
		{
			this.text = text ?? "";
			this.type = type;
			active = true;
		}

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			Current = new TouchScreenKeyboard(text, keyboardType);
			return Current;
		}
	}
}
