// Stand-in for Tayx.Graphy.Utils.G_Singleton: the one live component of type T in the scene.
using UnityEngine;

namespace Tayx.Graphy.Utils
{
	public class G_Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T sInstance;

		/// <summary>The component of type T found in the scene, or null when there is none.</summary>
		public static T Instance
		{
			get
			{
				if (sInstance == null)
					sInstance = FindObjectOfType<T>();
				return sInstance;
			}
		}
	}
}
