// Stand-in for the Unity engine: UI.RawImage, holds its texture (draws nothing).
using UnityEngine;

namespace UnityEngine.UI
{
	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
	}
}
