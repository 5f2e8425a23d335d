// Stand-in for PigeonCoopToolkit.Effects.Trails.SmoothTrail, a trail renderer component: a plain
// holder of its trail settings that draws nothing.
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
	public class PCTrailRendererData
	{
		/// <summary>Seconds a trail segment lives.</summary>
		public float Lifetime = 1f;
	}

	public class SmoothTrail : MonoBehaviour
	{
		public PCTrailRendererData TrailData = new PCTrailRendererData();
	}
}
