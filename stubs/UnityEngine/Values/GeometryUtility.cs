// Stand-in for the Unity engine (UnityEngine): GeometryUtility (frustum planes)
namespace UnityEngine
{
	public static class GeometryUtility
	{
		// Planes of a world-to-clip matrix, normals pointing inward, in Unity's order:
		// left, right, bottom, top, near, far.
		public static Plane[] CalculateFrustumPlanes(Matrix4x4 m)
		{
			var w = new[] { m.m30, m.m31, m.m32, m.m33 };
			var rows = new[] {
				new[] { m.m00, m.m01, m.m02, m.m03 },
				new[] { m.m10, m.m11, m.m12, m.m13 },
				new[] { m.m20, m.m21, m.m22, m.m23 } };
			var planes = new Plane[6];
			for (int i = 0; i < 6; i++)
			{
				float[] r = rows[i / 2];
				float sign = i % 2 == 0 ? 1f : -1f;
				var n = new Vector3(w[0] + sign * r[0], w[1] + sign * r[1], w[2] + sign * r[2]);
				float len = n.magnitude;
				planes[i] = new Plane(n / len, (w[3] + sign * r[3]) / len);
			}
			return planes;
		}
	}
}
