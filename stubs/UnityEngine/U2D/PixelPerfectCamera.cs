// Stand-in for the Unity engine: U2D.PixelPerfectCamera, a holder.
using UnityEngine;

namespace UnityEngine.U2D
{
	public class PixelPerfectCamera : MonoBehaviour
	{
	}
}
