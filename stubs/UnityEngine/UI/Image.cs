// Stand-in for the Unity engine: UI.Image, holds its sprite (draws nothing).
using UnityEngine;

namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}
}
