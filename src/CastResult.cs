/*
 * Holds the outcome of one cast: landing point, overall, speed and angle accuracy, the hotspot
 * type and the distance, each copied straight from the constructor.
 */
using UnityEngine;

public class CastResult
{
	public Vector3 Location;
	public float Accuracy;
	public int SpeedAccuracy;
	public int AngleAccuracy;
	public HotspotType Hotspot;
	public float Distance;

	public CastResult (Vector3 center, float accuracy, int speedAccuracy,
	                   int angleAccuracy, HotspotType hotspot, float distance)
	{
		this.Location = center;
		this.Accuracy = accuracy;
		this.SpeedAccuracy = speedAccuracy;
		this.AngleAccuracy = angleAccuracy;
		this.Hotspot = hotspot;
		this.Distance = distance;
	}
}
