/*
 * Static helpers for vectors. They measure the distance from a point to a segment, intersect two
 * lines in 2D, parse 2D and 3D vectors from text in the invariant culture, and build
 * perpendiculars. They also test approximate equality and clamp components. Two visibility tests
 * decide whether a point is inside a frustum built from raw parameters or inside a real camera's
 * viewport, and TransformExtensions forwards a transform's position to both of them.
 */
using UnityEngine;
using System;
using System.Globalization;

namespace Rebar.Util
{
    public static class VectorUtilities
    {
        public static float DistanceFromPointToSegment(Vector3 s1, Vector3 s2, Vector3 p)
        {
            // Moves the segment start to the origin, so s2 becomes the segment's direction and
            // length and p becomes the offset from s1.
            s2 -= s1;
            p -= s1;
            // A zero-length segment is a single point, and returning here avoids normalising a
            // zero vector.
            if (Mathf.Approximately(s2.sqrMagnitude, 0f))
            {
                return p.magnitude;
            }
            Vector3 normal = s2.normalized;

            float proj = Vector3.Dot(normal, p);
            // A negative projection lies before s1, so s1 is the nearest point on the segment.
            if (proj < 0f)
            {
                return p.magnitude;
            }
            // Squared values avoid a square root. Past s2, the nearest point is s2: with
            // s1=(0,0,0), s2=(2,0,0) and p=(3,1,0), proj is 3, 9 > 4, and the distance is
            // |(1,1,0)| ≈ 1.414.
            if (proj * proj > s2.sqrMagnitude)
            {
                p -= s2;
                return p.magnitude;
            }
            else
            {
                // The perpendicular distance from p to its foot on the segment.
                return (normal * proj - p).magnitude;
            }
        }

        /// <summary>
        /// Both pairs are treated as infinite lines, so the point may lie outside either pair, and
        /// parallel lines return null. For example, (0,0)-(2,2) crossed with (0,2)-(2,0) gives div
        /// -8, d1 0 and d2 -4, so the result is (1,1).
        /// </summary>
        public static Vector2? FindIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
        {
            Vector2 v1 = p1 - p2;
            Vector2 v2 = p3 - p4;

            float div = v1.x * v2.y - v1.y * v2.x;
            if (Mathf.Approximately(div, 0f))
            {
                return null;
            }

            float d1 = p1.x * p2.y - p1.y * p2.x;
            float d2 = p3.x * p4.y - p3.y * p4.x;

            float x = (v2.x * d1 - v1.x * d2) / div;
            float y = (d1 * v2.y - d2 * v1.y) / div;

            return new Vector2(x, y);
        }

        public static bool TryParse(string vectorInStr, out Vector3 result)
        {
            // Commas and spaces both separate values and empty pieces are dropped, so "1, 2, 3"
            // and "1 2 3" both parse, pieces after the third are ignored, and a null string
            // throws.
            var split = vectorInStr.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length < 3 || 
                !TryParseFloat(split[0], out result.x) || 
                !TryParseFloat(split[1], out result.y) || 
                !TryParseFloat(split[2], out result.z))
            {
                // Some components may already be written before a failure, so the whole result is
                // reset to zero.
                result = Vector3.zero;
                return false;
            }

            return true;
        }

        static bool TryParseFloat(string s, out float result)
        {
            // The invariant culture makes '.' the decimal point whatever the system locale is, and
            // NumberStyles.Any also accepts signs and exponents such as 1e3.
            return float.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
        }

        public static bool TryParse(string vectorInStr, out Vector2 result)
        {
            var split = vectorInStr.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length < 2 || 
                !TryParseFloat(split[0], out result.x) || 
                !TryParseFloat(split[1], out result.y))
            {
                result = Vector2.zero;
                return false;
            }

            return true;
        }

        public static Vector2 Perpendicular(Vector2 v)
        {
            // Rotates v by 90 degrees clockwise, so (1,0) becomes (0,-1).
            return new Vector2(v.y, -v.x);
        }

        public static bool CompareEquality(Vector3 a, Vector3 b, float precision = 0.0001f)
        {
            // precision is compared with the squared distance, so the default 0.0001 counts points
            // less than 0.01 apart as equal.
            return Vector3.SqrMagnitude(a - b) < precision;
        }
		
		// Determines whether a given point is in view of a simulated camera with the given parameters
		public static bool IsInFrustum (Vector3 point, Vector3 frustumPosition, Quaternion frustumRotation, Vector3 frustumScale,
		                                float fov, float aspectRatio, float nearPlane, float farPlane)
		{
			// fov is the vertical field of view in degrees, as Matrix4x4.Perspective expects.
			Matrix4x4 projMat = Matrix4x4.Perspective (fov, aspectRatio, nearPlane, farPlane);
			// The projection matrix looks down negative Z, so flipping Z in the view matrix turns
			// the frustum to face the transform's forward direction.
			frustumScale.z = -frustumScale.z;
			Matrix4x4 viewMat = Matrix4x4.TRS (frustumPosition, frustumRotation, frustumScale).inverse;
			// The planes' normals point into the frustum, so a point must be on the positive side
			// of all six planes.
			Plane[] planes = GeometryUtility.CalculateFrustumPlanes (projMat * viewMat);
			foreach (Plane p in planes) {
				if (!p.GetSide(point)) {
					return false;
				}
			}
			return true;
		}

		// Calculate the frustum of a given camera, test whether a point is in view
		// Checks first the x and y, then the z coordinate in the viewport.
		public static bool IsInCameraFrustum (this Vector3 point, Camera camera)
		{
			// Viewport x and y run from 0 to 1 across the view and z is the distance along the
			// camera's view direction in world units. Points exactly on an edge or clip plane
			// count as outside.
			Vector3 screenPoint = camera.WorldToViewportPoint (point);
			return (screenPoint.x > 0 && screenPoint.x < 1 && screenPoint.y > 0 && screenPoint.y < 1 &&
			        screenPoint.z > camera.nearClipPlane && screenPoint.z < camera.farClipPlane);
		}

        public static Vector2 Clamp01(this Vector2 point)
        {
            // Each axis is clamped on its own, so (1.5, -0.2) becomes (1, 0).
            point.x = Mathf.Clamp01(point.x);
            point.y = Mathf.Clamp01(point.y);
            return point;
        }
    }
}
