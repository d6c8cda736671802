using UnityEngine;

/// <summary>
/// A box the fish stay inside: Size around transform.position + Center. Its height splits into four depth
/// bands, one per FishDepth from Surface (top) to Deep (bottom); Undefined uses the whole box.
/// </summary>
public class FishPopulationArea : MonoBehaviour
{
	public enum OutsideFishPopulationAreaImportance
	{
		None,
		SoftReturn,
		TurnBackNow
	}

	public Vector3 Size = new Vector3(20f, 8f, 20f);

	/// <summary>
	/// Offset of the box centre from this transform.
	/// </summary>
	public Vector3 Center;

	/// <summary>
	/// A point outside the box by more than this must turn back now; nearer, it may drift back.
	/// </summary>
	public float TurnBackMargin = 2f;

	public Vector3 RandomPositionInside
	{
		get
		{
			return transform.position + Center + new Vector3(
				Random.Range(-0.5f, 0.5f) * Size.x,
				Random.Range(-0.5f, 0.5f) * Size.y,
				Random.Range(-0.5f, 0.5f) * Size.z);
		}
	}

	/// <summary>
	/// The box keeps its size for every cast: the caster has already placed it beyond the landing spot,
	/// so its near edge stays at the lure whatever the cast scored.
	/// </summary>
	public void SetCastResult(CastResult result)
	{
	}

	private Vector3 BandSize(FishDepth depth)
	{
		return depth == FishDepth.Undefined ? Size : new Vector3(Size.x, Size.y / 4f, Size.z);
	}

	public Vector3 AbsoluteCenterAtDepth(FishDepth depth)
	{
		Vector3 center = transform.position + Center;
		if (depth != FishDepth.Undefined)
		{
			// Example: height 8 gives bands 2 high, so Middle (2) is centred 1 below the box centre.
			center.y += Size.y / 2f - Size.y / 4f * ((int)depth + 0.5f);
		}
		return center;
	}

	public OutsideFishPopulationAreaImportance IsPointInArea(Vector3 point, FishDepth depth = FishDepth.Undefined)
	{
		Vector3 offset = point - AbsoluteCenterAtDepth(depth);
		Vector3 half = BandSize(depth) / 2f;
		float outside = Mathf.Max(Mathf.Abs(offset.x) - half.x, Mathf.Max(Mathf.Abs(offset.y) - half.y, Mathf.Abs(offset.z) - half.z));

		if (outside <= 0f)
		{
			return OutsideFishPopulationAreaImportance.None;
		}
		return outside <= TurnBackMargin ? OutsideFishPopulationAreaImportance.SoftReturn : OutsideFishPopulationAreaImportance.TurnBackNow;
	}
}
