// Stand-in for the Unity engine: UI.Text, holds its text and font (draws nothing).
using UnityEngine;

namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
	}
}
