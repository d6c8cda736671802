/*
 * Runs a fishing lure in the scene and decides how strongly it attracts each fish. Update shrinks
 * the attraction radius, decays jig scale and glow, counts down the switch delay and turns the
 * lure toward its horizontal movement. Jigged widens the attraction radius. GetAttraction compares
 * a fish's distance against strike and interest radii scaled by lure attraction. Hooking a fish
 * through HookedFish swaps the reference lure to that fish's bait. This restarts the 1.5 second
 * delay during which no fish is attracted.
 */
using System;
using UnityEngine;
public class LureBehavior : MonoBehaviour
{
	public enum AttractionType
	{
		None,
		Interest,
		Strike
	}

	public const float SwitchLureDelay = 1.5f;

	public FishingLineBehavior AttachedLine;

	public Transform WakeParticleOrigin;

	public float JigScaleMultiplier = 1.66f;

	public LureDecorations Decorations;

	public Renderer MainLureBody;

	public DateTime ReferenceLakeStatusTime;

	private Vector3 prevPos;

	private float SwitchLureTimeLeft;

	private FishFightBehavior hookedFish;

	private Lure HookedFishBait;

	private float JigPower;

	private Vector3 OriginalScale;

	private GameObject ActiveWake;

	private float ScaleMultiplier = 1f;

	public FishSwimBehavior StrikingFish { get; set; }

	public Game CurrentGame { get; set; }

	public Animator Glow { get; private set; }

	public FishFightBehavior HookedFish
	{
		get
		{
			return hookedFish;
		}
		set
		{
			// Reassigning HookedFish, even to null, restarts the no-attraction delay and forgets
			// any striking fish.
			SwitchLureTimeLeft = 1.5f;
			hookedFish = value;
			StrikingFish = null;
			if (hookedFish != null)
			{
				FishEntry fishEntry = value.FishEntry;
				HookedFishBait = fishEntry.ReferenceFish.GetLure(fishEntry);
			}
			else
			{
				HookedFishBait = null;
			}
		}
	}

	public float AttractionRadius { get; set; }

	public Lure OriginalLure { get; set; }

	public Lure ReferenceLure
	{
		get
		{
			return HookedFishBait ?? OriginalLure;
		}
	}

	public bool Hidden
	{
		set
		{
			// Only the direct children are toggled, and the lure's own GameObject stays active.
			foreach (Transform item in base.transform)
			{
				item.gameObject.SetActive(!value);
			}
		}
	}

	public CastResult CastResult { get; set; }

	private void Start()
	{
		prevPos = base.transform.position;
		OriginalScale = base.transform.localScale;
		SwitchLureTimeLeft = 1.5f;
	}

	public void UpdateAttractionRadius()
	{
		// The radius shrinks toward 0 at 3 minus cast accuracy per second. For example, accuracy
		// 0.5 gives 2.5 per second, and a null CastResult gives 3.
		AttractionRadius = Mathf.MoveTowards(AttractionRadius, 0f, Time.deltaTime * (3f - ((CastResult != null) ? CastResult.Accuracy : 0f)));
	}

	private void Update()
	{
		UpdateAttractionRadius();
		if (JigPower > 0f)
		{
			JigPower = Mathf.MoveTowards(JigPower, 0f, Time.deltaTime * 0.5f);
			// JigPower fades at 0.5 per second, and the scale may jump at most 0.4 per frame
			// toward 1 + JigPower × JigScaleMultiplier. For example, power 1 gives a target of
			// 2.66.
			ScaleMultiplier = Mathf.MoveTowards(ScaleMultiplier, JigPower * JigScaleMultiplier + 1f, 0.4f);
			base.transform.localScale = OriginalScale * ScaleMultiplier;
		}
		if ((bool)Glow && Glow.gameObject.activeInHierarchy)
		{
			// The glow is counter-scaled by the lure's x scale, so it keeps its size while the
			// lure swells from jigging.
			float inverseScale = 1f / base.transform.localScale.x;
			Glow.transform.localScale = Vector3.one * inverseScale;
			Glow.SetFloat("GlowPercent", JigPower);
		}
		if (SwitchLureTimeLeft > 0f)
		{
			SwitchLureTimeLeft -= Time.deltaTime;
		}
		// Height changes are dropped so the lure only yaws toward its travel. It turns at up to
		// 360 degrees per second and keeps its rotation when it has not moved.
		Vector3 movement = (base.transform.position - prevPos) * 10f;
		movement.y = 0f;
		prevPos = base.transform.position;
		if (movement.sqrMagnitude > 0f)
		{
			Quaternion targetRotation = Quaternion.LookRotation(movement);
			Quaternion rotation = Quaternion.RotateTowards(base.transform.rotation, targetRotation, 360f * Time.deltaTime);
			base.transform.rotation = rotation;
		}
	}

	private float TotalFishAttaction(FishSwimBehavior fish)
	{
		float attraction;
		if (HookedFishBait != null)
		{
			// A hooked fish's bait uses attraction that does not depend on lake or time. Either
			// way, a line visibility of 1 reduces attraction to 0.
			attraction = ReferenceLure.AttractionForFish(fish.FishEntry.ReferenceFish);
		}
		else
		{
			attraction = ReferenceLure.AttractionForFishAtLake(fish.FishEntry.ReferenceFish, CurrentGame.Lake, ReferenceLakeStatusTime);
		}
		attraction = CurrentGame.TextureSizeAdjust(attraction);
		return attraction * (1f - AttachedLine.ReferenceLine.Visibility);
	}

	public AttractionType GetAttraction(FishSwimBehavior fish, float perceptionRadius)
	{
		// Nothing is attracted during the switch delay, or while the hooked fish jumps or has no
		// bait. Once a fish is striking, every other fish gets None.
		if (SwitchLureTimeLeft > 0f || (HookedFish != null && (HookedFish.Jumping || HookedFishBait == null)))
		{
			return AttractionType.None;
		}
		bool isStriking = StrikingFish == fish;
		if (StrikingFish != null && !isStriking)
		{
			return AttractionType.None;
		}
		float attraction = TotalFishAttaction(fish);
		if (attraction > 0f)
		{
			bool canSee = isStriking || fish.CanSeeLure;
			if (canSee)
			{
				float strikeRadius = GameplayConfigurationConstants.Instance.LureStrikeRadius * attraction;
				float attractionRadius = AttractionRadius * attraction;
				float distance = Vector3.Distance(base.transform.position, fish.transform.position);
				// Strike needs the fish to be attracted already, and Interest needs prior interest
				// or a live radius. For example, attraction 0.5 and LureStrikeRadius 2 strike
				// within 1 plus perceptionRadius.
				if (fish.CurrentAttraction != AttractionType.None && distance <= strikeRadius + perceptionRadius)
				{
					return AttractionType.Strike;
				}
				if ((fish.CurrentAttraction == AttractionType.Interest || AttractionRadius > 0f) && distance <= attractionRadius + perceptionRadius)
				{
					return AttractionType.Interest;
				}
			}
		}
		return AttractionType.None;
	}

	public void TranslateWithoutLooking(Vector3 delta)
	{
		base.transform.position += delta;
		// Shifting prevPos by the same delta makes this frame's movement zero, so Update does not
		// rotate the lure.
		prevPos += delta;
	}

	public Vector3 CenterOfLure
	{
		get
		{
			if (MainLureBody == null)
			{
				MainLureBody = GetComponentInChildren<Renderer>();
			}
			return MainLureBody.bounds.center;
		}
	}

	public void ActivateWake()
	{
		// Wake and glow are created once, and later calls return early while the wake exists.
		if ((bool)ActiveWake)
		{
			return;
		}
		ActiveWake = UnityEngine.Object.Instantiate(Decorations.WakeParticle);
		if (!WakeParticleOrigin)
		{
			WakeParticleOrigin = base.transform;
		}
		ActiveWake.transform.SetParent(WakeParticleOrigin, false);
		Glow = UnityEngine.Object.Instantiate(Decorations.LureGlow);
		Glow.transform.SetParent(base.transform, false);
	}

	public void Jigged(float power)
	{
		// Only a stronger jig resets JigPower and the radius, which is power ×
		// LureBaseAttractionRadius × (1 + accuracy). CastResult is dereferenced here, so it must
		// be set first.
		if (JigPower < power)
		{
			JigPower = power;
			AttractionRadius = JigPower * GameplayConfigurationConstants.Instance.LureBaseAttractionRadius * (1f + CastResult.Accuracy);
		}
	}

	public float Rings
	{
		get
		{
			if ((bool)Glow && Glow.gameObject.activeInHierarchy)
			{
				return Glow.GetFloat("Rings");
			}
			return 0f;
		}
		set
		{
			if ((bool)Glow && Glow.gameObject.activeInHierarchy && !GameplayConfigurationConstants.Instance.HideFishing3DUI)
			{
				Glow.SetFloat("Rings", value);
			}
		}
	}

	public void FishBitLure()
	{
		// Undoes the jig swelling at once instead of letting it decay.
		JigPower = 0f;
		ScaleMultiplier = 1f;
		base.transform.localScale = OriginalScale;
	}

	public Vector3 GetRandomPointBetweenStrikeAndAttraction(FishSwimBehavior fish)
	{
		float attraction = TotalFishAttaction(fish);
		float strikeRadius = GameplayConfigurationConstants.Instance.LureStrikeRadius * attraction;
		float attractionRadius = AttractionRadius * attraction;
		Vector3 fishPosition = fish.transform.position;
		Vector3 point;
		// Candidates must lie at least half the AttractionRadius from the fish horizontally.
		float minDistanceSqr = AttractionRadius * AttractionRadius / 4f;
		int attempts = 0;
		Vector2 offset;
		while (true)
		{
			point = base.transform.position + UnityEngine.Random.insideUnitSphere * UnityEngine.Random.Range(strikeRadius, attractionRadius);
			// Ten candidates are tested. The eleventh pass breaks with attempts at 11, which
			// triggers the fallback to a random position inside the fish's area.
			if (attempts++ >= 10)
			{
				break;
			}
			offset = new Vector2(point.x - fishPosition.x, point.z - fishPosition.z);
			if (!(offset.sqrMagnitude < minDistanceSqr) && fish.BoundingArea.IsPointInArea(point, FishDepth.Undefined) != FishPopulationArea.OutsideFishPopulationAreaImportance.TurnBackNow)
			{
				break;
			}
		}
		if (attempts > 10)
		{
			point = fish.BoundingArea.RandomPositionInside;
		}
		return point;
	}
}
