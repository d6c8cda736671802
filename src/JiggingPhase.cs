/*
 * Moves the lure after a cast. Each frame it turns flicks into jigs, held input into reeling
 * toward the boat, and idle time into drift toward the lure's buoyant depth. It then moves the
 * lure, keeps it below a ceiling and above the terrain, and ends the phase once the lure is within
 * 1 unit of the boat. Each flick is also matched against the lure's swipe pattern in
 * AddSwipeToSequence, which sets the jig power and saves how many steps have been discovered.
 * While a jig animation runs, MidJig moves the per-frame work from Update to LateUpdate, and a
 * coroutine clears the flag when the line finishes moving.
 */
using Rebar;
using Rebar.Sauron;
using Rebar.Ui;
using Rebar.Util;
using System.Collections.Generic;
using UnityEngine;

public class JiggingPhase : InputPhase
{
	public const string JigPatternStepCompletedNotification = "JigPatternStepCompletedNotification";
	public const string JigPatternFinishedNotification = "JigPatternFinishedNotification";
	public const string JigPatternFailedNotification = "JigPatternFailedNotification";

	/// <summary>
	/// Caps the step sound index and shifts the first sound so that patterns of any length end on
	/// the same last sound effect.
	/// </summary>
	private const int MaximumSwipePatternLength = 6;

	public enum AttractionPatternDisplayType
	{
		None,
		RingsOnly,
		Full
	}

	public float FlickDistance = 0.5f;
	public float FlickSpeed = 0.05f;
	[Range(0.01f, 0.79f)]
	public float MinJigPower = 0.125f;
	[Tooltip("Minimum time between jigs")]
	public float MinJigDelay = 0.25f;
	[Tooltip("Immediate velocity of the lure when a flick occurs")]
	public float JigVelocity = 0.5f;
	[Tooltip("Velocity while the lure is being reeled in without jigging")]
	public float ReelVelocity = 0.25f;
	public float StartReelDelay = 0.1f;
	[Tooltip("Velocity magnitude decrease per second")]
	public float VelocityDecay = 0.5f;
	[Tooltip("Velocity magnitude increase per second while reeling")]
	public float VelocityBuild = 1.5f;
	[Tooltip("Minimum depth the lure can be when jigging upward")]
	public float LureCeiling = -1f;

	/// <summary>
	/// Integrated into the lure position every DoUpdate; during a jig it is recomputed from the
	/// line end instead of being eased.
	/// </summary>
	private Vector3 LureVelocity;
	/// <summary>
	/// True from an accepted flick until the line reports full movement; blocks reeling input,
	/// sinking and the terrain check.
	/// </summary>
	private bool MidJig;

	/// <summary>
	/// Swipes since the last reset, compared in order against the lure's Pattern; cleared on a
	/// mismatch, an unrecognised angle, completion, or a gap of more than a second.
	/// </summary>
	private List<LureSwipeDirection> RecentSwipes = new List<LureSwipeDirection>();
	/// <summary>
	/// Length of the matching prefix of RecentSwipes; drives the ring display and is zeroed by the
	/// one-second timeout in DoUpdate.
	/// </summary>
	private int CorrectSwipeCount;

	/// <summary>
	/// Loaded from the save when a lure is created and only ever raised, so saved progress never
	/// shrinks.
	/// </summary>
	private int KnownJiggingSteps;
	AttractionPatternDisplayType attractionPattern;
	public AttractionPatternDisplayType AttractionPattern
	{
		get { return attractionPattern; }
		set
		{
			attractionPattern = value;
			// None and RingsOnly both hide the displayer; Full leaves it as it is, and
			// AddSwipeToSequence shows it on the first jig.
			if (value <= AttractionPatternDisplayType.RingsOnly)
			{
				Lake.JigDisplayer.gameObject.SetActive(false);
			}
		}
	}
	/// <summary>
	/// Time of the last accepted flick; gates MinJigDelay and both one-second pattern timeouts.
	/// </summary>
	float lastJigTime;

	/// <summary>
	/// Reeling starts only StartReelDelay after a touch begins, so a quick flick is not also taken
	/// as reeling.
	/// </summary>
	float startInputTime;

	protected override void OnEnable()
	{
		base.OnEnable();

		Lake.Status.SetResetButtonToRecast();
		Lake.Findicator.SetShowFishNotLure(false);

		Lake.Findicator.gameObject.SetActive(true);
		Lake.Findicator.AccuracyDisplayer.gameObject.SetActive(false);

		var tutorialGame = Lake.Game as TutorialGame;
		// Other tutorial indexes fall through both branches and keep whatever AttractionPattern
		// was already set.
		if (tutorialGame == null && Lake.SaveGame.PreferencesData.JigPatternDisplayDisabled)
		{
			AttractionPattern = AttractionPatternDisplayType.RingsOnly;
		} else if (tutorialGame == null || tutorialGame.TutorialIndex == 1)
		{
			AttractionPattern = AttractionPatternDisplayType.Full;
			Lake.JigDisplayer.SetKnown(KnownJiggingSteps, Lure.ReferenceLure.Pattern);
		}
		



		// These observers are removed in OnDisable, so bites and attraction changes are handled
		// only while this phase is enabled.
		NotificationCenter.DefaultCenter.AddObserver(FishBitLure, "FishBitLureNotification");
		NotificationCenter.DefaultCenter.AddObserver(FishAttractionChanged, "FishChangedAttractionStateNotification");
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		if (Lake.JigDisplayer) { Lake.JigDisplayer.gameObject.SetActive(false); }

		NotificationCenter.DefaultCenter.RemoveObserver(this, "FishBitLureNotification", default(Object));
		NotificationCenter.DefaultCenter.RemoveObserver(this, "FishChangedAttractionStateNotification", default(Object));
	}

	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	protected override void LureCreated(LureBehavior lure)
	{
		base.LureCreated(lure);

		KnownJiggingSteps = Lake.SaveGame.GameData.Equipment.GetLureStepsDiscovered(lure.OriginalLure.ID);
	}

	void FishBitLure(Notification note)
	{
		Lure.FishBitLure();

		// The notification sender is cast to the biting fish and handed to the HookPhase returned
		// by the switch.
		SwitchToPhase<HookPhase>().AttackingFish = (FishSwimBehavior)note.Sender;
	}

	void FishAttractionChanged(Notification note)
	{
		// The state arrives boxed in UserInfo, so it is unboxed as int before the enum cast.
		LureBehavior.AttractionType state = (LureBehavior.AttractionType)(int)note.UserInfo["FishChangedAttractionStateKey"];
		LureBehavior.AttractionType maxAttractionState = LureBehavior.AttractionType.None;
		FishSwimBehavior fish = (FishSwimBehavior)note.Sender;

		if (Lake.Status.CurrentFish != null)
		{
			maxAttractionState = Lake.Status.CurrentFish.CurrentAttraction;
		}

		// The current fish is dropped only when it loses all attraction. Another fish takes over
		// when its state is at least the current fish's; with no current fish it is compared
		// against None.
		if (Lake.Status.CurrentFish == fish)
		{
			if (state == LureBehavior.AttractionType.None)
			{
				Lake.Status.CurrentFish = null;
			}
		} else if (state >= maxAttractionState)
		{
			Lake.Status.CurrentFish = fish;
		}
	}

	/// <summary>
	/// Returns a direction around the lure relative to the boat. Angle 0 points straight away from
	/// the boat, and 180 points back toward it. The outward vector dips by up to 0.2 in y: fully at
	/// or below the buoyant depth, and not at all at 0.5 or more above it.
	/// </summary>
	Vector3 VectorToBoat(float angle)
	{
		var boat = Lake.Boat.transform.position;
		var lure = Lure.transform.position;

		Vector3 toBoat = lure - boat;
		toBoat.y = 0f;
		toBoat.Normalize();

		float depth = Lure.transform.position.y + Lure.ReferenceLure.BuoyantDepth;
		toBoat.y = Mathf.Lerp(-0.2f, 0f, Mathf.Clamp01(depth / 0.5f));

		Quaternion rotation = Quaternion.LookRotation(toBoat);

		Vector3 axis = rotation * Vector3.up;
		Vector3 toBoat_inverse = Vector3.ProjectOnPlane(rotation * Vector3.forward, axis);
		var delta = Quaternion.AngleAxis(angle, axis);

		return delta * toBoat_inverse;
	}

	protected override void Update()
	{
		base.Update();

		// DoUpdate runs here only when no jig is under way; during a jig LateUpdate runs it
		// instead, after every Update of that frame.
		if (!MidJig)
		{
			DoUpdate();
		}
	}

	void DoUpdate()
	{
		// A zero deltaTime, such as while PausedPhase holds timeScale at 0, skips the frame and
		// avoids dividing by zero below.
		if (Time.deltaTime <= 0f)
		{
			return;
		}

		if (CorrectSwipeCount > 0 && lastJigTime < Time.time - 1f)
		{
			CorrectSwipeCount = 0;
			Lake.JigDisplayer.TimeoutJig();
			NotificationCenter.DefaultCenter.PostNotification(JigPatternFailedNotification, this);
		}

		// The rings ease toward the correct count at 8 per second, so going from 0 to 3 takes
		// 0.375 s.
		Lure.Rings = Mathf.MoveTowards(Lure.Rings, CorrectSwipeCount, Time.deltaTime * 8f);

		if (MidJig)
		{
			// With this velocity, position plus velocity times deltaTime lands exactly on the line
			// end, unless the ceiling clamps it.
			LureVelocity = (Lure.AttachedLine.EndOfLine - Lure.transform.position) / Time.deltaTime;
		} else if (lastJigTime + MinJigDelay < Time.time && CheckFlicked(FlickDistance, FlickSpeed, out var jigPower))
		{
			var angle = GetCurrentAngle();

			// The flick's own power is replaced by the pattern result, which is computed before
			// lastJigTime moves so its timeout sees the previous jig.
			jigPower = AddSwipeToSequence(angle);

			lastJigTime = Time.time;

			// Angles of ±165 or beyond are kept. From 45 to 165 the angle becomes 165, and from
			// -165 to -45 it becomes -165. Between -45 and 45 the swipe counts toward the pattern,
			// but the lure does not jig and the rest of this frame is skipped.
			if (angle > -165f && angle < 165f)
			{
				if (angle < -45f)
				{
					angle = -165f;
				} else if (angle > 45f)
				{
					angle = 165f;
				} else
				{
					return;
				}
			}

			Lake.Tutorials.Jigged();

			ResetStartPosition();

			var direction = VectorToBoat(angle);

			Lure.AttachedLine.Jigged(direction);

			MidJig = true;

			// Once the line reports full movement, the lure gets the jig power and keeps drifting
			// along the jig direction at JigVelocity.
			StartCoroutine(new WaitUntilConditionAction(() => Lure != null && Lure.AttachedLine.PercentMoving >= 1f)
				.ThenRun(() =>
				{
					MidJig = false;
					if (Lure)
					{
						Lure.Jigged(jigPower);

						LureVelocity = direction.normalized * JigVelocity;
					}
				})
				.AsCoroutine());
		} else if (InputActive)
		{
			if (InputBegan)
			{
				startInputTime = Time.time;
			} else if (!MidJig && Time.time > startInputTime + StartReelDelay)
			{
				ReelingSounds.CurrentSpeed = 0f;
				Lure.AttachedLine.Reeling = true;
				var direction = VectorToBoat(180f);
				direction.y = 0f;
				var idealDirection = direction.normalized * ReelVelocity;

				// The velocity eases toward a flat pull toward the boat. With the defaults, going
				// from rest to 0.25 takes 1/6 s.
				LureVelocity = Vector3.MoveTowards(LureVelocity, idealDirection, VelocityBuild * Time.deltaTime);
			}
		} else
		{
			Lure.AttachedLine.Reeling = false;
			ReelingSounds.CurrentSpeed = -1f;

			if (!MidJig)
			{
				float depth = Lure.transform.position.y + Lure.ReferenceLure.BuoyantDepth;
				// The target is straight down, scaled by the height above the buoyant depth, so
				// the lure settles at y = -BuoyantDepth. For example, depth 0.4 gives a target of
				// (0, -0.4, 0), and being below that depth gives an upward target. Easing toward
				// it also damps horizontal drift.
				var direction = Vector3.down * depth;

				LureVelocity = Vector3.MoveTowards(LureVelocity, direction, VelocityDecay * Time.deltaTime);
			}
		}

		Vector3 velocity_delta = LureVelocity * Time.deltaTime;
		Vector3 lurePosition = Lure.transform.position + velocity_delta;

		if (lurePosition.y > LureCeiling)
		{
			lurePosition.y = LureCeiling;
		}

		if (!MidJig)
		{
			if (lurePosition.y > LureCeiling)
			{
				LureVelocity.y = 0f;
			} else
			{
				// The ray starts at y 0 and reaches the lure's depth. If it hits terrain there,
				// the lure is lifted onto the terrain; with the lure at -3 and terrain at -2, it
				// ends at -2.
				int layerIndex = LayerMask.GetMask("Underwater Terrain");
				Vector3 castPos = lurePosition;
				castPos.y = 0f;
				if (Physics.Raycast(castPos, Vector3.down, out var hit, -lurePosition.y, layerIndex))
				{
					lurePosition.y = hit.point.y;
				}
			}
		}

		Lure.transform.position = lurePosition;

		velocity_delta.y = 0f;
		// The fish population area follows only the lure's horizontal movement.
		Lake.LakeCastArea.PopulationArea.Center += velocity_delta;

		Debug.DrawRay(Lure.transform.position, LureVelocity);

		// The boat distance is measured in the horizontal plane only.
		lurePosition.y = Lake.Boat.transform.position.y;
		var lureFishDiff = lurePosition - Lake.Boat.transform.position;

		var dist = lureFishDiff.magnitude;

		Lake.Findicator.SetFishPosition(dist, -Lure.transform.position.y);
		// 0 at 4 units or more, and 1 at the boat; a distance of 3 gives 0.25.
		Lake.FishingLine.ReelInPercent = 1f - Mathf.Clamp01(dist / 4f);

		if (dist < 1f)
		{
			Lake.SaveGame.Tutorials.Step(TutorialStep.ReeledIn);
			// The ReeledIn reason makes DoReset skip the recast.
			DoReset(GameFishingEndReason.ReeledIn);
		}
	}

	/// <summary>
	/// Maps the angle to a direction within 40° of 0, 90, 180 or 270 and appends it. It then
	/// rechecks the whole list against Pattern, raises the discovered steps, plays a step sound,
	/// posts a notification and returns the jig power. With a MinJigPower of 0.125, a pattern of 4
	/// and 2 correct swipes, it returns Lerp(0.125, 0.25, 0.5) = 0.1875.
	/// </summary>
	float AddSwipeToSequence(float angle)
	{
		// Zeroed on every call, so the loop below always recounts from the first swipe.
		CorrectSwipeCount = 0;

		if (AttractionPattern == AttractionPatternDisplayType.None)
		{
			return MinJigPower;
		}

		if (AttractionPattern == AttractionPatternDisplayType.Full)
		{
			Lake.JigDisplayer.gameObject.SetActive(true);
		}

		int length = Lure.ReferenceLure.Pattern.Length;
		if (length < 2) { return MinJigPower; }

		if (lastJigTime < Time.time - 1f)
		{
			RecentSwipes.Clear();
		}

		LureSwipeDirection newSwipe;

		// The 10° bands around the diagonals match nothing; at 45°, for example, both neighbouring
		// checks are exactly 45 and fail.
		if (Mathf.Abs(Mathf.DeltaAngle(angle, 0f)) < 40f)
		{
			newSwipe = LureSwipeDirection.Up;
		} else if (Mathf.Abs(Mathf.DeltaAngle(angle, 90f)) < 40f)
		{
			newSwipe = LureSwipeDirection.Right;
		} else if (Mathf.Abs(Mathf.DeltaAngle(angle, 180f)) < 40f)
		{
			newSwipe = LureSwipeDirection.Down;
		} else if (Mathf.Abs(Mathf.DeltaAngle(angle, 270f)) < 40f)
		{
			newSwipe = LureSwipeDirection.Left;
		} else
		{
			RecentSwipes.Clear();
			Lake.JigDisplayer.CancelJig();
			SoundManager.PlaySound(SoundEffect.IncorrectJig);
			NotificationCenter.DefaultCenter.PostNotification(JigPatternFailedNotification, this);
			return MinJigPower;
		}

		RecentSwipes.Add(newSwipe);

		if (newSwipe != LureSwipeDirection.None)
		{
			Lake.JigDisplayer.DisplayDirection(newSwipe);
		}

		// A mismatch discards the new swipe as well, rather than starting a new sequence from it.
		// The list is cleared once it reaches the pattern length, so the indices stay within
		// Pattern.
		while (CorrectSwipeCount < RecentSwipes.Count)
		{
			if (RecentSwipes[CorrectSwipeCount] != Lure.ReferenceLure.Pattern[CorrectSwipeCount])
			{
				CorrectSwipeCount = 0;
				RecentSwipes.Clear();
				Lake.JigDisplayer.CancelJig();
				SoundManager.PlaySound(SoundEffect.IncorrectJig);
				NotificationCenter.DefaultCenter.PostNotification(JigPatternFailedNotification, this);
				return MinJigPower;
			} else
			{
				CorrectSwipeCount += 1;
			}
		}

		// The discovery sound plays only when the full pattern is reached for the first time.
		if (CorrectSwipeCount > KnownJiggingSteps)
		{
			KnownJiggingSteps = CorrectSwipeCount;
			Lake.SaveGame.GameData.Equipment.SetLureStepsDiscovered(Lure.OriginalLure.ID, KnownJiggingSteps);
			Lake.JigDisplayer.SetKnown(CorrectSwipeCount, Lure.ReferenceLure.Pattern);

			if (CorrectSwipeCount == length)
			{
				SoundManager.PlaySound(SoundEffect.LurePatternDiscovered);
			}
		}

		var idx = Mathf.Clamp(CorrectSwipeCount, 1, MaximumSwipePatternLength);
		idx -= 1;

		// For a pattern of 4, start is the base plus 2, so steps 1 to 4 play offsets 2 to 5. For a
		// pattern of 6 they play offsets 0 to 5.
		SoundEffect start = SoundEffect.CorrectJigNS_Start_MAXLEN + MaximumSwipePatternLength - length;

		SoundEffect itemSoundEffect = start + idx;
		SoundManager.PlaySound(itemSoundEffect);

		if (CorrectSwipeCount == length)
		{
			if (newSwipe == LureSwipeDirection.None)
			{
				Lure.Jigged(1f);
			}
			RecentSwipes.Clear();
			Lake.JigDisplayer.SuccessJig();
			NotificationCenter.DefaultCenter.PostNotification(JigPatternFinishedNotification, this);

			return 1f;
		} else
		{
			NotificationCenter.DefaultCenter.PostNotification(JigPatternStepCompletedNotification, this);

			return Mathf.Lerp(MinJigPower, 0.25f, (float)CorrectSwipeCount / length);
		}
	}

	void LateUpdate()
	{
		if (MidJig)
		{
			DoUpdate();
		}
	}

	void Reset()
	{
		if (enabled)
		{
			DoReset(GameFishingEndReason.ResetDuringJig);
		}
	}

	/// <summary>
	/// Every reason except ReeledIn also recasts before returning to the first phase.
	/// </summary>
	void DoReset(GameFishingEndReason reason)
	{
		ReelingSounds.CurrentSpeed = -1f;

		if (reason != GameFishingEndReason.ReeledIn)
		{
			Lake.Game.Recast();
		}
		Lake.Findicator.gameObject.SetActive(false);
		Lake.ResetToFirstPhase(reason);
	}

	/// <summary>
	/// Marks every step known in the save, in this field and on the displayer.
	/// </summary>
	public void UnlockCurrentLurePattern()
	{
		Lake.SaveGame.GameData.Equipment.SetLureStepsDiscovered(Lure.ReferenceLure.ID, Lure.ReferenceLure.Pattern.Length);
		KnownJiggingSteps = Lure.ReferenceLure.Pattern.Length;
		Lake.JigDisplayer.SetKnown(Lure.ReferenceLure.Pattern.Length, Lure.ReferenceLure.Pattern);
	}
}
