using UnityEngine;

/// <summary>
/// The fishing line from the rod's nub to whatever it is attached to (the lure, then a hooked fish). It
/// carries the line item in use and the fight's readings (tension, reel-in), and moves the line's end
/// along a jig.
/// </summary>
public class FishingLineBehavior : MonoBehaviour
{
	public Transform Boat;

	/// <summary>
	/// Shown under water (the content registers it with the water transition).
	/// </summary>
	public Renderer Glow;

	/// <summary>
	/// A jig pulls the line's end this far, taking JigDuration seconds.
	/// </summary>
	public float JigDistance = 0.5f;
	public float JigDuration = 0.2f;

	public Transform AttatchedTo { get; set; }
	public Transform Rod { get; set; }
	public FishingLine ReferenceLine { get; set; }

	public float TensionPercent { get; set; }
	public float ReelInPercent { get; set; }
	public bool RodPulling { get; set; }
	public bool FishPulling { get; set; }
	public bool Reeling { get; set; }

	/// <summary>
	/// How loose the line hangs: 1 in flight, less once it lies in the water, 0 when pulled taut.
	/// </summary>
	public float Slack { get; private set; }

	/// <summary>
	/// Progress of the current jig from 0 to 1; 1 when no jig is under way.
	/// </summary>
	public float PercentMoving { get; private set; } = 1f;

	private Vector3 JigStart;
	private Vector3 JigDirection;
	private Vector3? HeldAt;

	/// <summary>
	/// Where the line's end is: along the jig while one is under way, at the landing spot once a fish is
	/// caught, otherwise on what it is attached to.
	/// </summary>
	public Vector3 EndOfLine
	{
		get
		{
			if (PercentMoving < 1f)
			{
				return JigStart + JigDirection * (JigDistance * PercentMoving);
			}
			if (HeldAt.HasValue)
			{
				return HeldAt.Value;
			}
			return AttatchedTo ? AttatchedTo.position : transform.position;
		}
	}

	public void Cast(CastResult result)
	{
		Slack = 1f;
		PercentMoving = 1f;
		HeldAt = null;
	}

	public void HitWater()
	{
		Slack = 0.5f;
	}

	public void Hooked()
	{
		Slack = 0f;
	}

	public void Jigged(Vector3 direction)
	{
		JigStart = EndOfLine;
		JigDirection = direction;
		PercentMoving = 0f;
		Slack = 0f;
	}

	public void Caught(Vector3 position)
	{
		HeldAt = position;
		Slack = 0f;
	}

	void Update()
	{
		if (PercentMoving < 1f)
		{
			PercentMoving = Mathf.MoveTowards(PercentMoving, 1f, Time.deltaTime / JigDuration);
		}
	}
}
