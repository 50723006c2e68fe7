// Stand-in for the Unity engine (UnityEngine): only the members GTMobile calls.
// Ray casts against box colliders (oriented with their object, scaled with its lossy scale).
using System;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform => collider == null ? null : collider.transform;
	}

	public struct LayerMask
	{
		public static int NameToLayer(string layerName) => layerName switch { "Default" => 0, "Touchable" => 8, _ => -1 };
	}

	public static class Physics
	{
		// The nearest box that the ray enters (a ray starting inside a box does not hit it, as in Unity).
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default;
			float best = float.PositiveInfinity;
			foreach (GameObject go in GameObject.Live)
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
					continue;
				foreach (BoxCollider box in go.GetComponents<BoxCollider>())
				{
					if (!box.enabled)
						continue;
					Transform t = go.transform;
					Vector3 half = Vector3.Scale(box.size, t.lossyScale) / 2;
					Quaternion inverse = Quaternion.Inverse(t.rotation);
					Vector3 o = inverse * (ray.origin - t.TransformPoint(box.center));
					Vector3 d = inverse * ray.direction;
					if (Enter(o, d, half, out float distance) && distance <= maxDistance && distance < best)
					{
						best = distance;
						hitInfo = new RaycastHit { collider = box, point = ray.GetPoint(distance), distance = distance };
					}
				}
			}
			return hitInfo.collider != null;
		}

		// Slab test in the box's frame; true when the ray from outside enters the box at distance >= 0.
		static bool Enter(Vector3 o, Vector3 d, Vector3 half, out float enter)
		{
			enter = float.NegativeInfinity;
			float exit = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
				float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
				float hi = Math.Abs(i == 0 ? half.x : i == 1 ? half.y : half.z);
				if (Math.Abs(di) < 1e-9f)
				{
					if (oi < -hi || oi > hi)
						return false;
					continue;
				}
				float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
				enter = Math.Max(enter, Math.Min(t1, t2));
				exit = Math.Min(exit, Math.Max(t1, t2));
			}
			return enter >= 0 && enter <= exit;
		}
	}
}
