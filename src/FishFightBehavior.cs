/*
 * Simulates a hooked fish fighting the reel. Each frame, Update advances an exhaustion/rest cycle
 * and picks a target heading, and LateUpdate turns the fish's force into movement against the
 * reel. The shared fields Exhaustion, RestTimeRemaining, CurrentWind, WindMultiplier and the
 * pull/rise timers carry state between those two phases. Squared horizontal distances from the
 * lake area centre trigger the scripted events: the minimum-distance run, jumps and one panic per
 * wind. Lure must be assigned before SetLake and OnEnable, because both read Lure.AttachedLine,
 * and LakeArea must be set before OnEnable calls ResetFishFight.
 */
using UnityEngine;
using System;

public class FishFightBehavior : MonoBehaviour
{
	
	/// <summary>
	/// Filled lazily by FishSwimBehaviorComponent.
	/// </summary>
	FishSwimBehavior _fishSwimBehaviorComponent;
	
	/// <summary>
	/// Vertical speed at the start of a jump, and the start value of the jump's vertical-speed
	/// lerp.
	/// </summary>
	private const float SwimUpToJumpSpeed = 4.5f;
	/// <summary>
	/// Vertical speed while falling back after a jump, and the end value of that lerp.
	/// </summary>
	private const float FallDownAfterJumpSpeed = -3.0f;
	/// <summary>
	/// A returning jump ends once the fish's world y drops below this.
	/// </summary>
	private const float JumpFinishDepth = -3.0f;
	/// <summary>
	/// ForceLineSnap turns true once InvalidPositionTime passes this many seconds.
	/// </summary>
	private const float MaxInvalidPositionTime = 2.0f;
	
	public FishEntry FishEntry { get; private set; }
	
	private Fish ReferenceFish
	{
		get { return FishEntry.ReferenceFish; }
	}
	
	public SkinnedMeshRenderer Mouth;
	public Transform LureAttatch;
	
	private LakeCastArea LakeArea;
	private FishPopulationArea FightArea;
	private LureBehavior Lure;
	
	/// <summary>
	/// Seconds of tiring accumulated; once it reaches ReferenceExhaustionTime the fish rests or, if
	/// panicky, stops fighting.
	/// </summary>
	private float Exhaustion = 0;
	
	/// <summary>
	/// A value above zero means the fish is resting; Fighting and Resting are both derived from it.
	/// </summary>
	private float RestTimeRemaining = 0f;
	/// <summary>
	/// Grows by one after each completed rest; WindMultiplier is 1/sqrt(CurrentWind), so wind 4
	/// gives 0.5 and weakens the fish's force.
	/// </summary>
	private int CurrentWind = 1;
	private float WindMultiplier = 1;

	private Vector3 tryingToSwimInDirection = Vector3.zero;
	/// <summary>
	/// The horizontal vector holds only x and z; the 3D copy shares them and adds y as the rise
	/// speed used for elevation and facing.
	/// </summary>
	private Vector3 tryingToSwimInDirection3D = Vector3.zero;
	/// <summary>
	/// Fish height relative to the boat, integrated from the rise speed each LateUpdate.
	/// </summary>
	private float deltaElevation;
	/// <summary>
	/// Lake edge extents measured relative to the boat at the time SetLake ran; the side tests use
	/// their cross products.
	/// </summary>
	private Vector3 leftEdge, rightEdge;
	/// <summary>
	/// Countdown in seconds until a new horizontal heading is chosen; riseTime does the same for
	/// the rise speed.
	/// </summary>
	private float pullTime;
	private float riseTime;
	private float restingAnglePeriod;
	private float restingThrashTime;
	
	protected FishSwimBehavior FishSwimBehaviorComponent
	{
		get {
			
			// The UnityEngine.Object bool conversion also treats a destroyed component as missing,
			// so it is fetched again.
			if (!_fishSwimBehaviorComponent) 
			{
                _fishSwimBehaviorComponent = GetComponent<FishSwimBehavior>();
            }
			
            return _fishSwimBehaviorComponent;
        }
	}
	
	// jumping
	
	public float SqrJumpStartDistance;
	/// <summary>
	/// Descending squared distances from the lake centre at which jumps fire; JumpIndex points at
	/// the next one to use.
	/// </summary>
	private float[] SqrJumpDistances = null;
	private int JumpIndex = 0;
	
	public bool BigJump { get; set; }
	public bool Jumping { get; private set; }
	private float jumpElapsed = 0f;
	private bool returningToWaterAfterJump = false;
	
	public float JumpElapsedPercent
	{
		// With a 1 s duration and 0.5 s elapsed this yields 0.5; the vertical-speed lerp clamps
		// any overshoot past 1 on the last frame.
		get { return jumpElapsed / (BigJump ? GameplayConfigurationConstants.Instance.FishBigJumpDuration : GameplayConfigurationConstants.Instance.FishLittleJumpDuration); }
	}
	
	// panicky mode
	
	private float SqrPanickyDistance;
	/// <summary>
	/// Survives ResetFishFight, so panics raise the starting wind and lengthen later rests.
	/// </summary>
	private int PanickyCount = 0;
	
	public bool Panicky { get; private set; }
	public bool DoneFighting { get; private set; }

	// minimum distance (some fish can only go so far)
	
	private float SqrMinDistance = 0.0f;
	/// <summary>
	/// Set by each reset; while true the fish heads roughly along world forward and no jump or
	/// panic can start.
	/// </summary>
	private bool ReachingMinimumDistance = false;
	
	/// <summary>
	/// A difference of squares rather than a distance: MaxDistance 10 with the fish at 6 gives 100
	/// - 36 = 64, and zero or less means out of range.
	/// </summary>
	public float DistanceFromLakeEdge { get; private set; }
	
	public bool TakingOff
	{
		get { return Darting || (Panicky && !DoneFighting); }
	}
	
	#region Darting
	
	/// <summary>
	/// Accumulates while the fish lies outside both lake edges and is reset otherwise.
	/// </summary>
	private float InvalidPositionTime = 0.0f;
	public bool ForceLineSnap
	{
		get { return InvalidPositionTime > MaxInvalidPositionTime; }
	}
	
	// dart after quick time events are over
	private bool Darting = false;
	
	#endregion
	
	
	/// <summary>
	/// While true, Update and LateUpdate do nothing, so the fish neither tires nor moves.
	/// </summary>
	public bool PositionLocked = false;
	
	// fish variables
	public float ReferenceRestTime;
	/// <summary>
	/// Loaded from the per-fish tables, but replaced with the panicky value when panic starts.
	/// </summary>
	public float ReferenceExhaustionTime;
	public float ReferenceFightSpeed;
	public float ReferenceFightForce;
	
	/// <summary>
	/// Smoothed horizontal velocity; totalPullVelocity is the SmoothDamp state that goes with it.
	/// </summary>
	private Vector3 totalPull = Vector3.zero;
	private Vector3 totalPullVelocity = Vector3.zero;

	void SetFishEntry(FishEntry fish) { FishEntry = fish; LoadReferenceValues(); }
	void SetActiveLure(LureBehavior newLure) { Lure = newLure; }
	
	/// <summary>
	/// Reel inputs written from outside, compared against FightingForce in UpdatePosition to decide
	/// who moves the fish.
	/// </summary>
	public Vector3 ReelPull { get; set; }
	public float ReelForce { get; set; }
	public float ReelSpeed { get; set; }
	public float SpeedPercent { get; private set; }
	public float FightingForce { get; private set; }
	
	/// <summary>
	/// When positive, exhaustion grows at (1 + ExhaustionForce) per second instead of the normal
	/// rate.
	/// </summary>
	public float ExhaustionForce { get; set; }
	
	private bool lineSnapped = false;
	/// <summary>
	/// One-shot: setting lineSnapped keeps ForceFishWinning true from then on, and the trail effect
	/// plays once.
	/// </summary>
	public void LineSnapped()
	{
		if (!lineSnapped)
		{
			lineSnapped = true;
		
			FishSwimBehaviorComponent.Decorations.DoSnappedLineTrail(this);
		}
	}
	
	public bool Fighting
	{
		get { return RestTimeRemaining <= 0.0f; }
	}
	
	/// <summary>
	/// Ignored while panicky. Success starts a rest at once; failure sets Exhaustion two seconds
	/// short of the limit and darts, so with ReferenceExhaustionTime 5 the fish dashes for about 2
	/// s until exhaustion reaches 5 again.
	/// </summary>
	public void RespondToQuickTimeEvent(bool success)
	{
		if (Panicky) return;
		
		if (success)
		{
			FishSwimBehaviorComponent.Decorations.DoSadFaces(this);
			ExhaustForQuickTimeEvent();
		}
		else
		{
			FishSwimBehaviorComponent.Decorations.DoDartEffect(FishSwimBehaviorComponent);
			
			Exhaustion = Mathf.Max(0, 
			                       ReferenceExhaustionTime - 2
			                       );
			Darting = true;
		}
	}
	
	/// <summary>
	/// Base rest shrinks from 1.9 to 1.5 s as FishScale rises, and the size level scales it and its
	/// rates; a Medium fish at scale 0 with CurrentWind 2 and PanickyCount 1 rests 1.9 + 0.5 + 1.0
	/// = 3.4 s. Levels not listed keep the unscaled values.
	/// </summary>
	private void ExhaustForQuickTimeEvent()
	{
		// minimum amount of time fish rests
		float timeToRest = Mathf.Lerp(1.9f, 1.5f, FishEntry.Size.FishScale);
			
		// defines if the fish gets more time to rest based on number of winds taken
		// 0 - fish always gets the same, 1 - fish gets more time to rest as more winds are taken
		float timeToRestLinearRate = 0.25f;
		
		// defines how long fish will rest extra for each panic the players encounters
		// 0 - fish always gets the same, 1 - fish gets more time to rest as more panics are taken
		float timeToRestPanicRate = 1.0f;
		
		switch (FishEntry.Size.FishLevel)
		{
			case FishSize.Level.Medium:
			{
				timeToRest *= 1.0f;
				break;
			}
			case FishSize.Level.Large:
			{
				timeToRest *= 0.66f;
				break;
			}
			case FishSize.Level.Monster:
			{
				timeToRest *= 0.5f;
				timeToRestLinearRate = 0.5f;
				timeToRestPanicRate = 0.75f;
				break;
			}
			case FishSize.Level.Legendary:
			{
				timeToRest *= 0.33f;
				timeToRestLinearRate = 0.0f;
				timeToRestPanicRate = 0.25f;
				break;
			}
		}
		
		// A wind corresponds to each time you get the fish to exhaust, you'll be
		// given a markup depending on that wind you did for resting
		// TIME (seconds) = minResting + tunableMarkupRate * windsAfter + (survivedPanics) * tunablePanicRate
		RestTimeRemaining = timeToRest + CurrentWind * timeToRestLinearRate + PanickyCount * timeToRestPanicRate;
		
		// Leaves the fish at full exhaustion with rest already set, so UpdateExhaustion counts
		// down this rest instead of computing its own.
		Exhaustion = ReferenceExhaustionTime;
	}
	
	public bool ForceFishWinning
	{
		// Any of these makes the fish swim ahead at a fixed speed with a force no reel can beat.
		get { return ReachingMinimumDistance || Jumping || (Darting && Exhaustion < ReferenceExhaustionTime) || lineSnapped; } 
	}
	
	public bool Resting
	{
		get { return RestTimeRemaining > 0; }
	}
	
	/// <summary>
	/// Computed in Update from the exhaustion result and used by the animation speed and
	/// FightingForce.
	/// </summary>
	private float fightMultiplier;
	
	// sonar effects
	public void ShowDistanceFlightEffects(float fleePercent)
	{
		FishSwimBehaviorComponent.Decorations.DoAngrySonar(FishSwimBehaviorComponent, fleePercent);
	}
	
	/// <summary>
	/// Maps SwimAngle to four buckets: (0,0,1) gives 90 and so forward, and any heading with
	/// negative z lands above 180 and becomes back.
	/// </summary>
	public Vector3 SwimDirection
	{
		get
		{
			if (tryingToSwimInDirection == Vector3.zero)
			{
				return Vector3.zero;
			}
			else
			{
				float ang = SwimAngle();
				
				if (ang > 180)
					return Vector3.back;
				else if (ang < 70)
					return Vector3.left;
				else if (ang < 110)
					return Vector3.forward;
				else
					return Vector3.right;
			}
		}
	}
	
	/// <summary>
	/// Vector3.Angle is unsigned (0 to 180 from world left), so headings with negative z are
	/// shifted by 180 to tell them apart.
	/// </summary>
	public float SwimAngle()
	{
		if (tryingToSwimInDirection == Vector3.zero)
		{
			return 0;
		}
		
		float ang = Vector3.Angle( tryingToSwimInDirection, Vector3.left );
		if (tryingToSwimInDirection.z < 0) ang += 180;
		return ang;
	}
	
	public float RiseSpeed()
	{
		return tryingToSwimInDirection3D.y;
	}
	
	/// <summary>
	/// Begins a new wind, counting earlier panics as extra winds, and re-rolls the minimum
	/// distance, panic radius and jump distances.
	/// </summary>
	public void ResetFishFight()
	{
		// variables to load
		CurrentWind = PanickyCount + 1;
		WindMultiplier = 1f / Mathf.Sqrt(CurrentWind);
		DoneFighting = false;
		Panicky = false;
		ReachingMinimumDistance = true;

		// variables to calculate
		float area = LakeArea.MaxDistance * Mathf.Clamp01(LakeArea.FightStartDistance) * Mathf.Clamp01(ReferenceFish.FightStartDistance[FishEntry]);
		SqrMinDistance = area * area;
		// A panic radius between 7 and 10 units, kept squared.
		SqrPanickyDistance = UnityEngine.Random.Range(49f, 100f);
		SqrJumpDistances = null;
		JumpIndex = 0;
		SqrJumpStartDistance = -1f;
		
		// calc jumps
		if (ReferenceFish.JumpCount > 0 && Lure.CurrentGame.SaveGame.Tutorials.HasSeenTutorial(Tutorial.LineTension))
		{
			BigJump = UnityEngine.Random.value > 0.9f;
			
			// calculating jumps in reverse order - I want it to be consistent for legendaries
			int jumps = Mathf.RoundToInt(UnityEngine.Random.Range(0, ReferenceFish.JumpCount));
			
			if (jumps > 0)
			{
				SqrJumpDistances = new float[jumps];
				// Jump distances step down in equal bands from MaxDistance * MaxJumpDistance to 12
				// units: with 30 and 3 jumps the step is 6, so the jumps land in [24,30], [18,24]
				// and [12,18].
				float maxJumpDistance2 = LakeArea.MaxDistance * LakeArea.MaxJumpDistance;
				float minJumpDistance2 = 12f;
				float totalDistance = maxJumpDistance2 - minJumpDistance2;
				float distanceStep = totalDistance / jumps;
				
				for (int i = 0; i < jumps; i++)
				{
					// this method of adding jumps will never let a jump come before the previous jump hits the water
					// the max value cannot put a jump into the same possibility (but the min values can)
					// this allows some (seemingly) random placement of jumps
					float dist = maxJumpDistance2 - distanceStep * i;
					
					// makes sure the jump distance is less than the last one
					if (i > 0 && dist > SqrJumpDistances[i-1] - 1.0f)
					{
						dist = SqrJumpDistances[i-1] - 1.0f;
					}
					
					// calculate min distance to next jump
					float range = Mathf.Max(minJumpDistance2, dist - distanceStep);
					
					// make sure min is less than max
					if (range >= dist)
					{
						// all jumps are equal - resize (chop off the end to make this spot the last)
						Array.Resize(ref SqrJumpDistances, i);
						break;
					}
					
					// select random distance
					float val = UnityEngine.Random.Range(range, dist);
					
					// add jump
					SqrJumpDistances[i] = val * val;
				}
				
				JumpIndex = 0;
				SqrJumpStartDistance = SqrJumpDistances[0];
			}
		}
		
		if (FishEntry != null) // null when fish is populating area
		{
			LoadReferenceValues();
		}
		
		// The thrash behaviour is switched back on with every new wind.
		GetComponent<FishThrashBehavior>().enabled = true;
	}

	/// <summary>
	/// Every value is looked up per FishEntry, so FishEntry must be set first.
	/// </summary>
	private void LoadReferenceValues()
	{
		ReferenceRestTime = ReferenceFish.RestTime[FishEntry];
		ReferenceExhaustionTime = ReferenceFish.ExhaustionTime[FishEntry];
		ReferenceFightSpeed = ReferenceFish.FightSpeed[FishEntry];
		ReferenceFightForce = ReferenceFish.FightForce[FishEntry];
	}
	
	/// <summary>
	/// Puts the fish just behind the lure facing it (about 0.07 units back), opens the mouth blend
	/// shape and records the starting height relative to the boat before the fight is reset.
	/// </summary>
	void OnEnable()
	{
		transform.LookAt(Lure.transform);	// face the trap
		transform.position = Lure.transform.position + (transform.rotation*Vector3.back)*(Mathf.Sqrt(0.005f));	// move backwards from the trap
		
		GetComponent<Animator>().speed = 1;
		
		Mouth.SetBlendShapeWeight(0, 100);
		
		// calculate height
		deltaElevation = transform.position.y - Lure.AttachedLine.Boat.position.y;
		
		ResetFishFight();
	}
	
	void OnDisable()
	{
		GetComponent<Animator>().speed = 1;
	}
	
	/// <summary>
	/// Reads Lure.AttachedLine, so the lure has to be assigned before this runs.
	/// </summary>
	void SetLake(LakeController lake)
	{
		LakeArea = lake.LakeCastArea;
		FightArea = lake.LakeCastArea.PopulationArea;
		
		Vector3 boatPosition = Lure.AttachedLine.Boat.position;
		leftEdge = LakeArea.GetMaxLeftEdge() - boatPosition;
		rightEdge = LakeArea.GetMaxRightEdge() - boatPosition;
	}
	
	/// <summary>
	/// Holds a new vertical speed in [min, max] for 1 to 2 seconds.
	/// </summary>
	void ChangeRiseAngle(float min, float max)
	{
		riseTime = UnityEngine.Random.Range(1f, 2f);

		tryingToSwimInDirection3D.y = UnityEngine.Random.Range(min, max);
	}
	
	/// <summary>
	/// Returns the fish's remaining strength: 1 minus the exhaustion fraction, 1 while forced
	/// winning, 0 while the post-panic rest runs. With ReferenceExhaustionTime 6 and Exhaustion 3
	/// it returns 0.5.
	/// </summary>
	float UpdateExhaustion()
	{
		if (DoneFighting)
		{
			RestTimeRemaining -= Time.deltaTime; // make sure timer continues
			if (RestTimeRemaining <= 0) // rest > 0 is not really possible
			{
				// The rest after a panic has ended, so a new wind starts and the normal logic
				// below runs in this same frame.
				ResetFishFight();
			}
			else // if not exiting now and force breaks (won't work on big jumps but should still resist it)
			{
				return 0;
			}
		}
		
		// force break if reeling or jumping
		if (ForceFishWinning)
		{ 
			// Forced phases other than darting do not tire the fish; darting tires it normally so
			// the dash ends.
			if (Jumping || !Darting)
			{
				Exhaustion = 0;
			}
			else
			{
				Exhaustion += Time.deltaTime; // in this we will exhaust normally
			}
			
			return 1;
		}

		if (Exhaustion >= ReferenceExhaustionTime)
		{
			Darting = false;
			
			if (Panicky)
			{
				StartRestingAnimation();
				DoneFighting = true;
				// Random.Range with int arguments excludes its upper bound, so this is 10 to 14 s
				// times sqrt(PanickyCount), e.g. 20 to 28 s after four panics; WindMultiplier 0
				// removes all fighting force.
				RestTimeRemaining = UnityEngine.Random.Range(10, 15) * Mathf.Sqrt(PanickyCount);
				WindMultiplier = 0;
			}
			else if (!DoneFighting)
			{   
				if (RestTimeRemaining <= 0)
				{
					// With ReferenceRestTime 3, CurrentWind 2 and no panics the fish rests 4 s;
					// clearing the swim vectors stops it rising or sinking while it rests.
					RestTimeRemaining = ReferenceRestTime + CurrentWind - 1 + PanickyCount * 0.25f;
					tryingToSwimInDirection3D = tryingToSwimInDirection = Vector3.zero;
					StartRestingAnimation();
				}
				else
				{            
					RestTimeRemaining -= Time.deltaTime;
					
					if (RestTimeRemaining <= 0)
					{
						Exhaustion = 0;
						RestTimeRemaining = 0;
						pullTime = 0;
						riseTime = 0;
						
						
						// The next wind starts weaker: wind 3 gives a multiplier of about 0.577.
						CurrentWind += 1;
						WindMultiplier = 1 / Mathf.Sqrt(CurrentWind);
					}
				}
			}
		}
		else
		{
			if (ExhaustionForce > 0)
			{
				// For hard fish, I maintain exhaustion when minigame rolls.
				Exhaustion += (1 + ExhaustionForce) * Time.deltaTime;
			}
			else if (Panicky)
			{
				// this means 25% less exhaustion for panicky fish
				Exhaustion += Time.deltaTime * 0.75f; // exhaust more slowly
			}
			else if (Exhaustion < ReferenceExhaustionTime/2)
			{
				// A normal fish tires only up to half its limit; past that, only ExhaustionForce,
				// panic or a quick time event take it further.
				Exhaustion += Time.deltaTime * 1f;
			}
		}
		
		return 1 - Exhaustion / ReferenceExhaustionTime;
	}
	
	void StartRestingAnimation()
	{
		restingAnglePeriod = 0;
		restingThrashTime = UnityEngine.Random.Range(2f, 4f);
	}
	
	/// <summary>
	/// Clears exhaustion and rest so the fish fights on after landing, and arms the next planned
	/// jump; -1 turns jumps off, since no squared distance is below it.
	/// </summary>
	void StartJump()
	{
		jumpElapsed = 0;
		riseTime = pullTime = 0;
		
		Exhaustion = 0;
		RestTimeRemaining = 0;
		
		Jumping = true;
		returningToWaterAfterJump = false;
		
		JumpIndex += 1;
		if (SqrJumpDistances != null && JumpIndex < SqrJumpDistances.Length)
		{
			SqrJumpStartDistance = SqrJumpDistances[JumpIndex];
		}
		else
		{
			SqrJumpStartDistance = -1;
		}
	}
	
	Quaternion UpdateMovementAngle()
	{
		Quaternion look;
		
		// An exhausted fish faces along the reel pull (vertical part cut to 20%), or away from the
		// boat when the pull is negligible, and wiggles its yaw by up to 30 degrees.
		if (Exhaustion >= ReferenceExhaustionTime)
		{
			Vector3 pull = ReelPull;
			pull.y *= 0.2f;
			Vector3 origin = Lure.AttachedLine.Boat.position;
			Vector3 pos = transform.position - origin;	
			pos.y = 0; // we care about the lengths projected in the horizontal plane
			
			// Positive values are a calm phase counting down; negative values are a thrash phase
			// counting up, during which the wiggle runs four times faster.
			if (restingThrashTime > 0)
			{
				restingThrashTime -= Time.deltaTime;
				restingAnglePeriod += Time.deltaTime;
				
				if (restingThrashTime <= 0)
				{
					restingThrashTime = UnityEngine.Random.Range(-1.25f, -0.5f);
				}
			}
			else
			{
				restingThrashTime += Time.deltaTime;
				restingAnglePeriod += Time.deltaTime * 4f;
				if (restingThrashTime >= 0)
				{
					restingThrashTime = UnityEngine.Random.Range(2f, 4f);
				}
			}
			
			float subtraction = Mathf.Sin(restingAnglePeriod * 5f) * 30f;
			
			if (pull.sqrMagnitude < 0.0001f)
			{
				look = Quaternion.LookRotation(pos);
			}
			else
			{
				look = Quaternion.LookRotation(pull);
			}
			
			look = look * Quaternion.AngleAxis(subtraction, Vector3.up);
		}
		else
		{
			// Re-enabled every active frame.
			GetComponent<FishThrashBehavior>().enabled = true;
			
			pullTime -= Time.deltaTime;
			riseTime -= Time.deltaTime;
			
			if (pullTime <= 0)
			{
				float angle;
				Vector3 pull3D = transform.position - LakeArea.transform.position;
				
				// Turns away from whichever edge vector is nearer and rises at jump speed; the
				// infinite timers keep this heading until the jump lands and resets them.
				if (Jumping)
				{
					bool left = Vector3.SqrMagnitude(pull3D - leftEdge) < Vector3.SqrMagnitude(pull3D - rightEdge);
					angle = left ? UnityEngine.Random.Range(45, 90) : UnityEngine.Random.Range(-90, -45);

					tryingToSwimInDirection3D.y = SwimUpToJumpSpeed;
					pullTime = Mathf.Infinity;
					riseTime = Mathf.Infinity;
				}
				else
				{
					
					pullTime = UnityEngine.Random.Range(1f, 2f);
					
					if (ReachingMinimumDistance)
					{
						// if reaching minimum darting, ignore other angle directions
						angle = UnityEngine.Random.Range(-5, 5);
					}
					else
					{
						pull3D.y = 0;
						
						float dangerZoneDistance = LakeArea.MaxDistance * LakeArea.DangerZoneDistance;

						// The sign of each cross product's y tells which side of that edge line,
						// through the origin, the fish lies on.
						Vector3 cross = Vector3.Cross(pull3D, leftEdge);
						bool hitLeft = cross.y > 0;
						Vector3 cross2 = Vector3.Cross(pull3D, rightEdge);
						bool hitRight = cross2.y < 0;
						
						if (hitLeft && hitRight)
						{
							// Only one frame's delta is added each time a heading is picked, not
							// every frame.
							InvalidPositionTime += Time.deltaTime;
							if (InvalidPositionTime >= 1.9f)
							{
								Debug.LogWarning(String.Format(
									"Invalid Fish Position. Fish Values: Exhaustion: {0}; RestTimeRemaining: {1}; " + 
									"SqrPanickyDistance: {2}; Panicky: {3}; DoneFighting: {4}; CurrentWind: {5}; " +
									"WindMultiplier:{6}; SqrMinDistance: {7}; ReachingMinimumDistance: {8}; Darting: {9}; " + 
									"ReferenceRestTime: {10}; ReferenceExhaustionTime: {11}; " + 
									"ReferenceFightSpeed: {12}; ReferenceFightForce: {13}; ReelPull: {14}; ReelForce: {15}; " + 
									"ReelSpeed: {16}; FightingForce: {17}; ExhaustionForce: {18}",
									Exhaustion, RestTimeRemaining, 
									SqrPanickyDistance, Panicky, DoneFighting, CurrentWind,
									WindMultiplier, SqrMinDistance, ReachingMinimumDistance, Darting, 
									ReferenceRestTime, ReferenceExhaustionTime, 
									ReferenceFightSpeed, ReferenceFightForce, ReelPull, ReelForce, 
									ReelSpeed, FightingForce, ExhaustionForce));
							}
						}
						else
						{
							InvalidPositionTime = 0f;
						}
						
						// Beyond the danger zone the fish turns back towards yaw 180 and re-checks
						// after 0.1 s.
						if (pull3D.sqrMagnitude > dangerZoneDistance * dangerZoneDistance)
						{
							if (hitLeft)
							{
								angle = UnityEngine.Random.Range(135, 180);
							}
							else if (hitRight)
							{
								angle = UnityEngine.Random.Range(180, 225);
							}
							else
							{
								angle = UnityEngine.Random.Range(170, 190);
							}
							pullTime = 0.1f;
						}
						else if (hitLeft)
						{
							angle = UnityEngine.Random.Range(45, 90);
						}
						else if (hitRight)
						{
							angle = UnityEngine.Random.Range(-90, -45);
						}
						else
						{
							angle = UnityEngine.Random.Range(-70, 70);
						}
					}
				}
				
				// Yaw 0 is world forward; +90 points along +x and -90 along -x.
				Vector3 goTo = Quaternion.Euler(0f, angle, 0f) * Vector3.forward;

				tryingToSwimInDirection3D.x = tryingToSwimInDirection.x = goTo.x;
				tryingToSwimInDirection3D.z = tryingToSwimInDirection.z = goTo.z;
			}

			if (Jumping)
			{
				// Light probes are used on the mouth only while it is above the water surface.
				Mouth.lightProbeUsage = transform.position.y > 0 ? UnityEngine.Rendering.LightProbeUsage.BlendProbes : UnityEngine.Rendering.LightProbeUsage.Off;
			
				if (returningToWaterAfterJump)
				{
					Vector3 position = transform.position;
					if (position.y < JumpFinishDepth)
					{
						// The jump is over; zero timers make the next frame pick a fresh heading
						// and rise speed.
						Jumping = false;
						BigJump = UnityEngine.Random.value > 0.9f;
						
						// reset riseTime and pullTime
						riseTime = pullTime = 0;
					}
					else
					{
						tryingToSwimInDirection3D.y = FallDownAfterJumpSpeed;
						// Keeps riseTime positive so the random rise change below does not
						// override the fall.
						riseTime = 1;
					}
				}
				else
				{
					//	|tryingToSwimInDirection3D| should equal speed
					if (transform.position.y > 0 || jumpElapsed > 0)
					{
						jumpElapsed += Time.deltaTime;
						// jump up
						tryingToSwimInDirection3D.y = Mathf.Lerp(SwimUpToJumpSpeed, FallDownAfterJumpSpeed, JumpElapsedPercent);
						
						if (jumpElapsed >= (BigJump ? GameplayConfigurationConstants.Instance.FishBigJumpDuration : GameplayConfigurationConstants.Instance.FishLittleJumpDuration))
						{
							returningToWaterAfterJump = true;
						}
					}
				}
			} 
			
			if (riseTime <= 0)
			{
				ChangeRiseAngle(-1.5f, 1.5f);
			}
			
			Debug.DrawRay(transform.position, tryingToSwimInDirection3D * ReferenceFightSpeed);
			
			// Including the rise speed tilts the fish up or down.
			look = Quaternion.LookRotation(tryingToSwimInDirection3D);
		}
		
		return look;
	}
	
	void UpdateFightAnimationSpeed()
	{
		if (Fighting)
		{
			// A multiplier of 1.5 plays at 2.25x; forced winning always hits the 3x cap.
			GetComponent<Animator>().speed = Mathf.Min(3f, 
		                                           fightMultiplier * 3f / 2f);
		}
		else
		{
			GetComponent<Animator>().speed = Mathf.MoveTowards(GetComponent<Animator>().speed, 1, Time.deltaTime * 10f);
		}
	}
	
	void UpdatePosition()
	{
		// Panic doubles this through WindMultiplier 2, and the post-panic rest sets it to zero.
		FightingForce = fightMultiplier * WindMultiplier * ReferenceFightForce;
		
		float appliedPullSpeed;
		Vector3 appliedPullDirection;
		
		// always swim towards 'pull' vector during special subcases
		if (ForceFishWinning)
		{
			appliedPullSpeed = 5f;
			SpeedPercent = 1;
			appliedPullDirection = transform.rotation * Vector3.forward; // direction to head
		}
		else if (FightingForce > ReelForce)
		{
			// Fish force 3 against reel force 1 at wind 1 gives SpeedPercent 0.75 of
			// ReferenceFightSpeed.
			SpeedPercent = WindMultiplier * (FightingForce / (FightingForce + ReelForce));
			appliedPullSpeed = ReferenceFightSpeed* SpeedPercent;
			appliedPullDirection = transform.rotation * Vector3.forward; // direction to head
		}
		else if (FightingForce < ReelForce)
		{
			SpeedPercent = ReelForce / (FightingForce + ReelForce);
			appliedPullSpeed = ReelSpeed * SpeedPercent;
			appliedPullDirection = ReelPull.normalized;
		}
		else
		{
			appliedPullSpeed = 0;
			// Equal forces (for example both zero) leave the fish still, with -1 as SpeedPercent.
			SpeedPercent = -1;
			appliedPullDirection = Vector3.zero;
		}
		
		// only move in horizontal direction
		appliedPullDirection.y = 0;
		
		// smooth change of momentum
        totalPull = Vector3.SmoothDamp(totalPull, appliedPullDirection * appliedPullSpeed, ref totalPullVelocity, 0.2f);
		
		Vector3 boatPosition = Lure.AttachedLine.Boat.position;
		Vector3 oldPos = transform.position - boatPosition;
		oldPos.y = 0;	// we need to find horizontal distances only
		
		// Kept relative to the boat so deltaElevation can be written as its height.
		Vector3 newPos = transform.position - boatPosition + totalPull * Time.deltaTime;
		
		// calculate area distance
		Vector3 localPos_DontMove = transform.position - LakeArea.transform.position + totalPull * Time.deltaTime;
		localPos_DontMove.y = 0; // we only care about horizontal distance
		float sqrDistance = localPos_DontMove.sqrMagnitude;
		
		if (ReachingMinimumDistance)
		{
			// Only one of these triggers can fire per frame, and jumps and panic wait until the
			// minimum distance is reached.
			ReachingMinimumDistance = sqrDistance < SqrMinDistance;	// stop going away from lake once close to edge
		}
		else if (sqrDistance < SqrJumpStartDistance)
		{
			StartJump();
		}
		else if (sqrDistance < SqrPanickyDistance)
		{
			// enter panic
			
			Panicky = true;
			// SqrPanickyDistance is set to -1 below, so panic happens at most once per wind.
			PanickyCount += 1;
			
			// clamp the fish to one rise angle
			pullTime = 10000;
			// Locking both timers keeps the fish heading straight along world forward at a level
			// depth.
			riseTime = 10000;
			
			tryingToSwimInDirection3D = tryingToSwimInDirection = Vector3.forward;
			
			SqrPanickyDistance = -1;
			
			// stats that change
			ReferenceExhaustionTime = ReferenceFish.PanickyExhaustionTime[FishEntry];
			Exhaustion = 0;
			RestTimeRemaining = 0;
			WindMultiplier = 2f;
		}
		
		DistanceFromLakeEdge = LakeArea.MaxDistance * LakeArea.MaxDistance - sqrDistance;
		
		if (DistanceFromLakeEdge <= 0) // if out of range
		{
			// Projects the fish back onto the circle of radius MaxDistance around the lake centre,
			// and forces a new heading next frame.
			Vector3 moveTo = localPos_DontMove.normalized * LakeArea.MaxDistance;
			Vector3 diff = moveTo - localPos_DontMove;
			newPos += diff;
			
			pullTime = 0;
		}
		
		deltaElevation += tryingToSwimInDirection3D.y * Time.deltaTime;
		
		// update position
		newPos.y = deltaElevation;
		
		Vector3 absPos = newPos + boatPosition;
		
		// Outside the depth band, the rise speed is flipped if it is carrying the fish away from
		// the target depth; jumps are exempt.
		if (!Jumping && FightArea.IsPointInArea(absPos, ReferenceFish.Depth) == FishPopulationArea.OutsideFishPopulationAreaImportance.TurnBackNow)
		{
			Vector2 targetPos = FightArea.AbsoluteCenterAtDepth(ReferenceFish.Depth);
			
			if (targetPos.y > absPos.y && tryingToSwimInDirection3D.y < 0)
			{
				ChangeRiseAngle(0f, 1.5f);
			}
			else if (targetPos.y < absPos.y && tryingToSwimInDirection3D.y > 0)
			{
				ChangeRiseAngle(-1.5f, 0);
			}
		}
		
		transform.position = absPos;
	}
	
	void Update()
	{
		if (!PositionLocked)
		{
			float speed = UpdateExhaustion();
			Quaternion targetRotation = UpdateMovementAngle();
			
			Quaternion newRotation = Quaternion.RotateTowards(transform.rotation, targetRotation, 180f * Time.deltaTime);
			transform.rotation = newRotation;
		
			// Forced winning uses a huge multiplier so FightingForce beats any ReelForce.
			// Otherwise a fresh fish (speed 1) gets 1, a half-tired one gets 1.5, and a resting
			// one 0.1.
			fightMultiplier = ForceFishWinning ? 1e30f : (speed > 0 ? 2f - speed : 0.1f);
			UpdateFightAnimationSpeed();
		}
	}
	
	void LateUpdate()
	{
		if (!PositionLocked)
		{
			// Runs after Update so this frame's heading and exhaustion drive the movement.
			UpdatePosition();
		}
	}
}
