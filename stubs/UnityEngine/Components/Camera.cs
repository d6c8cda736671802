// Stand-in for the Unity engine (UnityEngine): Camera and CameraClearFlags. Nothing is rendered; the camera keeps its settings and
// does its projections for real from its Transform (camera space: +z forward, no scale) and the Screen size.
using System;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		[NonSerialized] float? aspectOverride;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		/// <summary>The first enabled camera tagged "MainCamera" (null if there is none).</summary>
		public static Camera main
		{
			get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
		}

		public float aspect
		{
			get { return aspectOverride ?? (pixelHeight == 0f ? 1f : pixelWidth / pixelHeight); }
			set { aspectOverride = value; }
		}

		float pixelWidth
		{
			get { return Screen.width * Mathf.Clamp01(rect.width); }
		}

		float pixelHeight
		{
			get { return Screen.height * Mathf.Clamp01(rect.height); }
		}

		// Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
		Vector2 HalfExtents(float distance)
		{
			float halfHeight = orthographic ? orthographicSize : distance * MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
			return new Vector2(halfHeight * aspect, halfHeight);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtents(orthographic ? 1f : local.z);
			if (half.x == 0f || half.y == 0f)
				return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(local.x / half.x * 0.5f + 0.5f, local.y / half.y * 0.5f + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfExtents(position.z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			float w = pixelWidth, h = pixelHeight;
			return new Vector3(w == 0f ? 0f : (position.x - rect.x * Screen.width) / w, h == 0f ? 0f : (position.y - rect.y * Screen.height) / h, position.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		/// <summary>A ray from the near plane through the viewport point (along the view direction for an orthographic camera).</summary>
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.forward : origin - transform.position;
			return new Ray(origin, direction);
		}
	}
}
