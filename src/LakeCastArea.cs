using UnityEngine;

/// <summary>
/// The castable part of the lake: a sector on the water plane (y = 0) in front of this transform, from
/// MinSecretHotspotDistance * MaxDistance out to MaxDistance and PanAngleSpread degrees to either side of
/// forward. It holds the cast areas (one of them is the active hotspot), the secret hotspot and the cast
/// target, and scores casts into a CastResult.
/// </summary>
public class LakeCastArea : MonoBehaviour
{
	[System.Serializable]
	public class CastArea
	{
		/// <summary>
		/// Degrees from forward, negative to the left.
		/// </summary>
		public float Angle;
		public float Distance;
		public float Radius = 2f;
	}

	public FishPopulationArea PopulationArea;

	public CastArea[] CastAreas = new CastArea[0];

	public float MaxDistance = 40f;

	/// <summary>
	/// These are fractions of MaxDistance.
	/// </summary>
	[Range(0f, 1f)]
	public float MinSecretHotspotDistance = 0.2f;
	[Range(0f, 1f)]
	public float FightStartDistance = 0.8f;
	[Range(0f, 1f)]
	public float MaxJumpDistance = 0.75f;
	[Range(0f, 1f)]
	public float DangerZoneDistance = 0.9f;

	/// <summary>
	/// Half the width of the castable sector, in degrees. The cast camera pans as far.
	/// </summary>
	public float PanAngleSpread = 30f;

	public float SecretHotspotRadius = 2f;

	/// <summary>
	/// A cast that misses the active hotspot but lands within this many of its radii is in its smart zone.
	/// </summary>
	public float SmartZoneRadiusScale = 2f;

	public int ActiveHotspot { get; private set; }
	public Vector3 CastTarget { get; private set; }
	public Vector3 SecretHotspot { get; private set; }

	private float SecretRadius;

	private float MinDistance { get { return MaxDistance * MinSecretHotspotDistance; } }

	private float AngleOf(Vector3 point)
	{
		Vector3 local = Quaternion.Inverse(transform.rotation) * (point - transform.position);
		// A point on the origin counts as straight ahead.
		return local.x == 0f && local.z == 0f ? 0f : System.MathF.Atan2(local.x, local.z) * Mathf.Rad2Deg;
	}

	private float DistanceOf(Vector3 point)
	{
		Vector3 offset = point - transform.position;
		offset.y = 0f;
		return offset.magnitude;
	}

	private Vector3 PointAt(float angle, float distance)
	{
		Vector3 point = transform.position + transform.rotation * Quaternion.Euler(0f, angle, 0f) * Vector3.forward * distance;
		point.y = 0f;
		return point;
	}

	/// <summary>
	/// Moves the target to the nearest point of the sector that the rod reaches.
	/// </summary>
	public void SetCastTarget(Vector3 target, float rodMaxDistance)
	{
		float angle = Mathf.Clamp(AngleOf(target), -PanAngleSpread, PanAngleSpread);
		float distance = Mathf.Clamp(DistanceOf(target), MinDistance, Mathf.Min(rodMaxDistance, MaxDistance));
		CastTarget = PointAt(angle, distance);
	}

	public Vector3 GetAreaCenter(int index)
	{
		return PointAt(CastAreas[index].Angle, CastAreas[index].Distance);
	}

	public float GetHotSpotRadius(int index)
	{
		return CastAreas[index].Radius;
	}

	/// <summary>
	/// Refuses an area that lies outside the castable sector unless forced.
	/// </summary>
	public bool SetActiveHotspot(int index, bool force)
	{
		CastArea area = CastAreas[index];
		if (!force && (area.Distance < MinDistance || area.Distance > MaxDistance || Mathf.Abs(area.Angle) > PanAngleSpread))
		{
			return false;
		}

		ActiveHotspot = index;
		return true;
	}

	/// <summary>
	/// u runs across the sector from left to right, v from the nearest to the farthest castable distance.
	/// </summary>
	public void SetSecretHotspot(float u, float v, float radiusScale)
	{
		SecretHotspot = PointAt(Mathf.Lerp(-PanAngleSpread, PanAngleSpread, u), Mathf.Lerp(MinDistance, MaxDistance, v));
		SecretRadius = SecretHotspotRadius * radiusScale;
	}

	/// <summary>
	/// 0 at the left edge of the sector, 1 at the right edge.
	/// </summary>
	public float GetAnglePercent(Vector3 point)
	{
		return Mathf.InverseLerp(-PanAngleSpread, PanAngleSpread, AngleOf(point));
	}

	/// <summary>
	/// Scores a flick aimed at CastTarget. normalizedAngle is the flick's lean (-1 left .. 1 right), which
	/// turns the cast by up to angleRange degrees; distance is how far the flick throws. The accuracy modifier
	/// pulls both errors toward the target (1 removes them). A cast whose misses both stay within targetRadius
	/// lands on the target. Its accuracy categories are 0 (short or left), 1 (on target), 2 (long or right).
	/// </summary>
	public CastResult GetCastResult(float normalizedAngle, float distance, float targetRadius, float angleRange, float accuracyModifier, float hotspotRadiusMultiplier)
	{
		float targetAngle = AngleOf(CastTarget);
		float targetDistance = DistanceOf(CastTarget);

		float angleError = normalizedAngle * angleRange * (1f - accuracyModifier);
		float landingDistance = Mathf.Clamp(Mathf.Lerp(distance, targetDistance, accuracyModifier), 0f, MaxDistance);
		float distanceError = landingDistance - targetDistance;
		// The sideways miss is the arc length at the target's distance.
		float sideError = angleError * Mathf.Deg2Rad * targetDistance;

		int speedAccuracy = Mathf.Abs(distanceError) <= targetRadius ? 1 : (distanceError < 0f ? 0 : 2);
		int angleAccuracy = Mathf.Abs(sideError) <= targetRadius ? 1 : (sideError < 0f ? 0 : 2);

		Vector3 location = speedAccuracy == 1 && angleAccuracy == 1
			? CastTarget
			: PointAt(Mathf.Clamp(targetAngle + angleError, -PanAngleSpread, PanAngleSpread), landingDistance);

		float accuracy = (1f - Mathf.Clamp01(Mathf.Abs(normalizedAngle) * (1f - accuracyModifier)))
			* (1f - Mathf.Clamp01(Mathf.Abs(distanceError) / Mathf.Max(targetDistance, targetRadius)));

		HotspotType hotspot = HotspotType.None;
		Vector3 hotspotCenter = GetAreaCenter(ActiveHotspot);
		float hotspotRadius = GetHotSpotRadius(ActiveHotspot);
		// SecretRadius stays 0 until SetSecretHotspot places it.
		if (SecretRadius > 0f && InHotspot(location, SecretHotspot, SecretRadius, hotspotRadiusMultiplier))
		{
			hotspot = HotspotType.Secret;
		}
		else if (InHotspot(location, hotspotCenter, hotspotRadius, hotspotRadiusMultiplier))
		{
			hotspot = HotspotType.Normal;
		}
		else if (InHotspot(location, hotspotCenter, hotspotRadius * SmartZoneRadiusScale, hotspotRadiusMultiplier))
		{
			hotspot = HotspotType.SmartZone;
		}

		return new CastResult(location, accuracy, speedAccuracy, angleAccuracy, hotspot, DistanceOf(location));
	}

	/// <summary>
	/// Compares horizontal distance only.
	/// </summary>
	public static bool InHotspot(Vector3 point, Vector3 center, float radius, float multiplier)
	{
		Vector3 offset = point - center;
		offset.y = 0f;
		return offset.magnitude <= radius * multiplier;
	}

	public Vector3 GetMaxLeftEdge()
	{
		return PointAt(-PanAngleSpread, MaxDistance);
	}

	public Vector3 GetMaxRightEdge()
	{
		return PointAt(PanAngleSpread, MaxDistance);
	}
}
