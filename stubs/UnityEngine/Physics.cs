// Stand-in for the Unity engine: Physics, a world that simulates nothing and where queries find
// no hits. Ignored collider pairs are kept; the project's layer matrix is not at hand, so no
// layer pair is ignored.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Physics
	{
		static HashSet<KeyValuePair<Collider, Collider>> sIgnoredPairs = new HashSet<KeyValuePair<Collider, Collider>>();

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			return new RaycastHit[0];
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			return new Collider[0];
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			KeyValuePair<Collider, Collider> pair = new KeyValuePair<Collider, Collider>(collider1, collider2);
			if (ignore)
				sIgnoredPairs.Add(pair);
			else
				sIgnoredPairs.Remove(pair);
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return false;
		}
	}
}
