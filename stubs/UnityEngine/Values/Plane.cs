// Stand-in for the Unity engine (UnityEngine): Plane (unit normal and distance from the origin)
namespace UnityEngine
{
	public struct Plane
	{
		public Plane(Vector3 inNormal, float d)
		{
			normal = inNormal.normalized;
			distance = d;
		}

		public Vector3 normal { get; }
		public float distance { get; }

		// True on the side the normal points to.
		public bool GetSide(Vector3 point) { return Vector3.Dot(normal, point) + distance > 0f; }

		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, normal);
			float ndot = -Vector3.Dot(ray.origin, normal) - distance;
			if (Mathf.Approximately(vdot, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}
	}
}
