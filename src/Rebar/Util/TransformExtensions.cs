/*
 * Extension methods on Transform. They give world-space offsets between two transforms and forward
 * frustum visibility tests to VectorUtilities using the transform's position. They also copy a
 * transform onto another, swap one transform into another's place in the hierarchy, and nudge a
 * RectTransform.
 */
using UnityEngine;

namespace Rebar.Util
{
    public static class TransformExtensions
    {
        public static Vector3 GetRelativePosition(this Transform t, Transform relative) {
            // The offset is a plain world-space difference that ignores the rotation and scale of
            // relative, and SetRelativePosition reverses it.
            return t.position - relative.position;
        }
		
		public static void SetRelativePosition(this Transform t, Transform relative, Vector3 position) {
			t.position = position + relative.position;
		}
		
		public static bool IsInCameraFrustum(this Transform t, Camera camera) {
			return VectorUtilities.IsInCameraFrustum (t.position, camera);
		}
		
		public static bool IsInFrustum(this Transform t, Vector3 frustumPosition, Quaternion frustumRotation, Vector3 frustumScale,
		                        float fov, float aspectRatio, float nearPlane, float farPlane) {
			return VectorUtilities.IsInFrustum (t.position, frustumPosition, frustumRotation, frustumScale, fov, aspectRatio, nearPlane, farPlane);
		}
		
		public static bool IsInFrustum(this Transform t, Transform frustumTransform, float fov, float aspectRatio, float nearPlane, float farPlane) {
			// localScale is used rather than the world scale, so a parent's scale does not stretch
			// the simulated frustum.
			return IsInFrustum(t, frustumTransform.position, frustumTransform.rotation, frustumTransform.localScale, fov, aspectRatio, nearPlane, farPlane);
		}

        /// <summary>
        /// Scale is copied as a local value while rotation and position are copied in world space,
        /// so the result matches other fully only when both share a parent, as Replace arranges.
        /// </summary>
        public static void CopyFrom(this Transform t, Transform other) {
            t.localScale = other.localScale;
            t.rotation = other.rotation;
            t.position = other.position;
        }

        public static void Replace(this Transform t, Transform other, bool destroyOther = true) {
            // Parenting happens first so that CopyFrom's world rotation and position are applied
            // under the new parent and stay correct.
            t.SetParent(other.parent, false);
            
            t.CopyFrom(other);
            // Takes other's index while other is still a sibling, so t is placed into other's slot
            // among its siblings.
            t.SetSiblingIndex(other.GetSiblingIndex());

            if (destroyOther) {
                // Unity carries out Destroy at the end of the frame, so other stays in the
                // hierarchy until then.
                GameObject.Destroy(other.gameObject);
            }
        }

        public static void FixInClippingArea(this RectTransform t)
        {
            if (!t)
            {
                return;
            }
            // The position is moved by one unit on each axis and then put back, so the setter runs
            // with a changed value while the final position stays as it was.
            var pos = t.anchoredPosition;
            t.anchoredPosition = pos + Vector2.one;
            t.anchoredPosition = pos;
        }
    }
}
