// Stand-in for the Unity engine: UI.Graphic, a holder of colour (draws nothing); its object gets a
// RectTransform, as in the engine.
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}
}
