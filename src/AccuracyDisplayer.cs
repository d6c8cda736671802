/*
 * Draws a cast-accuracy bar. The component's own rect spans the castable distances as a share of
 * the lake maximum, and three child rects are split at two boundaries placed around the chosen
 * Distance. Each public setter stores its inputs, then calls Recalculate before UpdateDisplay,
 * because UpdateDisplay reads the actual range that Recalculate writes.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccuracyDisplayer : MonoBehaviour
{
	public RectTransform Red, Green, Yellow;
	public float MinLakeDistance;
	private float ActualMinDistance, ActualMaxDistance;

	[Range( 0, 1 )]
	public float AccuracyModifier;

	[Range( 1, 45 )]
	public float TargetRadius;

	public float Distance;
	public float MaxRodDistance = 1;
	public float MaxLakeDistance = 1;

	public void SetRod( Rod rod )
	{
		MaxRodDistance = rod.MaxDistance;
		AccuracyModifier = rod.AccuracyModifier;
		TargetRadius = rod.TargetRadius;
		ResetSize();
		Recalculate();
		UpdateDisplay();
	}

	public void SetCastArea( LakeCastArea lake )
	{
		MaxLakeDistance = lake.MaxDistance;
		// Scales the lake maximum by the area's factor, e.g. 100 with 0.2 gives 20.
		MinLakeDistance = MaxLakeDistance * lake.MinSecretHotspotDistance;
		ResetSize();
		Recalculate();
		UpdateDisplay();
	}

	public void SetDistance( float distance )
	{
		Distance = distance;
		Recalculate();
		UpdateDisplay();
	}

	private void ResetSize()
	{
		RectTransform selfTransform = (RectTransform) transform;
		// Anchors are fractions of the lake maximum: minimum 10, lake 100 and rod 60 give x from
		// 0.1 to 0.6.
		selfTransform.anchorMin = new Vector2( MinLakeDistance / MaxLakeDistance, 0.5f );
		selfTransform.anchorMax = new Vector2( Mathf.Min( MaxRodDistance, MaxLakeDistance ) / MaxLakeDistance, 0.5f );
	}

	private void Recalculate()
	{
		float maxDistance = Mathf.Min( MaxRodDistance, MaxLakeDistance );
		// Pulls both ends toward Distance by AccuracyModifier, e.g. ends 10 and 50, Distance 30
		// and modifier 0.5 give 20 and 40.
		ActualMaxDistance = Mathf.Lerp( maxDistance, Distance, AccuracyModifier );
		ActualMinDistance = Mathf.Lerp( MinLakeDistance, Distance, AccuracyModifier );
	}

	private void UpdateDisplay()
	{
		float range = ActualMaxDistance - ActualMinDistance;
		float distance01 = Mathf.InverseLerp( ActualMinDistance, ActualMaxDistance, Distance );
		float targetRange01 = TargetRadius / range;
		float targetHalfRange01 = targetRange01 / 2;
		// With a range of 10 to 50, Distance 30, TargetRadius 8 and modifier 0: distance01 is 0.5
		// and the half width is 0.1, so the boundaries are 0.6 and 0.4. A higher modifier pushes
		// them toward 1 and 0.
		float yellowMax = Mathf.Lerp( Mathf.Clamp01( distance01 + targetHalfRange01 ), 1, AccuracyModifier );
		float yellowMin = Mathf.Lerp( Mathf.Clamp01( distance01 - targetHalfRange01 ), 0, AccuracyModifier );

		// Red starts at the upper boundary, Green lies between the two, and Yellow ends at the
		// lower one.
		Red.anchorMin = new Vector2( yellowMax, 0 );
		Green.anchorMax = new Vector2( yellowMax, 1 );
		Green.anchorMin = new Vector2( yellowMin, 0 );
		Yellow.anchorMax = new Vector2( yellowMin, 1 );
	}
}
