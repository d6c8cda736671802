// Stand-in for the Unity engine (UnityEngine): Matrix4x4 (column vectors, m<row><column>)
using N = System.Numerics;

namespace UnityEngine
{
	public struct Matrix4x4
	{
		public float m00, m10, m20, m30;
		public float m01, m11, m21, m31;
		public float m02, m12, m22, m32;
		public float m03, m13, m23, m33;

		// System.Numerics uses row vectors, so it holds the transpose.
		N.Matrix4x4 ToNumerics()
		{
			return new N.Matrix4x4(m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33);
		}

		static Matrix4x4 FromNumerics(N.Matrix4x4 n)
		{
			return new Matrix4x4 {
				m00 = n.M11, m10 = n.M12, m20 = n.M13, m30 = n.M14,
				m01 = n.M21, m11 = n.M22, m21 = n.M23, m31 = n.M24,
				m02 = n.M31, m12 = n.M32, m22 = n.M33, m32 = n.M34,
				m03 = n.M41, m13 = n.M42, m23 = n.M43, m33 = n.M44 };
		}

		// A singular matrix has no inverse; Unity gives the zero matrix then.
		public Matrix4x4 inverse
		{
			get { return N.Matrix4x4.Invert(ToNumerics(), out N.Matrix4x4 r) ? FromNumerics(r) : default; }
		}

		public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			return FromNumerics(N.Matrix4x4.Multiply(rhs.ToNumerics(), lhs.ToNumerics()));
		}

		// OpenGL-style projection, as Unity builds it (fov in degrees, vertical).
		public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
		{
			float cot = 1f / System.MathF.Tan(fov * Mathf.Deg2Rad / 2f);
			float depth = zNear - zFar;
			return new Matrix4x4 {
				m00 = cot / aspect, m11 = cot,
				m22 = (zFar + zNear) / depth, m23 = 2f * zFar * zNear / depth,
				m32 = -1f };
		}

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 c0 = q * new Vector3(s.x, 0f, 0f);
			Vector3 c1 = q * new Vector3(0f, s.y, 0f);
			Vector3 c2 = q * new Vector3(0f, 0f, s.z);
			return new Matrix4x4 {
				m00 = c0.x, m10 = c0.y, m20 = c0.z,
				m01 = c1.x, m11 = c1.y, m21 = c1.z,
				m02 = c2.x, m12 = c2.y, m22 = c2.z,
				m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1f };
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			return new Vector3(
				m00 * p.x + m01 * p.y + m02 * p.z + m03,
				m10 * p.x + m11 * p.y + m12 * p.z + m13,
				m20 * p.x + m21 * p.y + m22 * p.z + m23);
		}

		// Projects the point: the result is divided by w.
		public Vector3 MultiplyPoint(Vector3 p)
		{
			float w = 1f / (m30 * p.x + m31 * p.y + m32 * p.z + m33);
			return MultiplyPoint3x4(p) * w;
		}
	}
}
