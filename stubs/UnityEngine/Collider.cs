// Stand-in for the Unity engine: Collider, a holder of its shape (collides with nothing).
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool isTrigger { get; set; }

		// The world box around the shape; a shapeless collider covers only its position.
		public Bounds bounds
		{
			get
			{
				Vector3 min, max;
				WorldBox(out min, out max);
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Vector3 min, max;
			WorldBox(out min, out max);
			return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
		}

		// Physics runs no queries, so a ray hits nothing.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		// The shape as a local box; none for a plain collider.
		internal virtual bool LocalBox(out Vector3 center, out Vector3 size)
		{
			center = size = Vector3.zero;
			return false;
		}

		// The world box around the local box's eight corners.
		void WorldBox(out Vector3 min, out Vector3 max)
		{
			Vector3 center, size;
			min = max = transform.position;
			if (!LocalBox(out center, out size))
				return;
			Vector3 half = size * 0.5f;
			min = max = transform.TransformPoint(center);
			for (int i = 0; i < 8; ++i)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? half.x : -half.x, (i & 2) != 0 ? half.y : -half.y, (i & 4) != 0 ? half.z : -half.z);
				Vector3 p = transform.TransformPoint(center + corner);
				min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
				max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
			}
		}
	}
}
