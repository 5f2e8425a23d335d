// Stand-in for the Unity engine: Rendering.PostProcessing.PostProcessLayer, a holder of its
// settings (processes nothing).
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
	public class PostProcessLayer : MonoBehaviour
	{
		public enum Antialiasing
		{
			None,
			SubpixelMorphologicalAntialiasing = 2,
		}

		public Antialiasing antialiasingMode = Antialiasing.None;
	}
}
