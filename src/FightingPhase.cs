/*
 * Runs the fight with a hooked fish: touch drags on the ring become reel force and sideways pull,
 * and these build line tension against a maximum. While tension is at that maximum, line HP
 * drains, and the maximum shrinks as HP falls. Update handles input, jumps, sound and the line,
 * which can switch to the line-snapped phase or release a badly hooked fish, then pushes forces to
 * the fish and redraws the ring. LateUpdate samples the fish's swim direction, then handles
 * jigging, quick-time events, tension and the lure, which ends in a catch, a line spit, or the
 * lure following the fish. HookedFish must be set, normally by StartFight, before either update
 * runs, since both assert it.
 */
using UnityEngine;
using Rebar.Util;

public class FightingPhase : InputPhase
{
	public const string LineSnappedNotification = "LineSnappedNotification";
	public const string LineSpitNotification = "LineSpitNotification";
	
	/// <summary>
	/// Fish pull codes come from GetFishPull; FishPullAway is -1, so the FishPull &gt;=
	/// FishPullLeft test in UpdateDartQTE excludes both it and FishPullNone.
	/// </summary>
	const int FishPullNone = 0;
	const int FishPullLeft = 1;
	const int FishPullRight = 2;
	const int FishPullAway = -1;

	public Reel ReferenceReel;
	/// <summary>
	/// Drag components smaller than this are zeroed in UpdateInput, and it is also the low end of
	/// the lerps in GetTensionMultiplier.
	/// </summary>
	public float RadialDeadZone = 2f;
	public float MaxRadialDistance = 6.5f;
	public float MaxPullDeltaDegrees = 0.1f;
	public float PullAngleSpread = 30f;
	public float BadHookTime = 20f;
	public float MinQTEStartTime = 0.5f;

	/// <summary>
	/// Edge distance at which the flee timer runs, widened by the timer itself: with the timer at
	/// 2.5 of 5 seconds the margin is 250 * 1.5 = 375.
	/// </summary>
	private const float maxDistanceMargin = 250f;
	
	protected Vector3 DeltaPos;
	
	private float reelForce;
	private float angleSpeed;
	private Vector3 minAngle;
	private Vector3 maxAngle;
	
	private float lineTension;
	private float hpLeft;
	private float maxTension;
	
	private float fishFleeDecaySpeed = .5f;
	private float fishDistanceFleeTime = 5f;
	private float fishDistanceFleeTimer;
	private float fishDistanceDecorationTime = .5f;
	/// <summary>
	/// At 100 the first frame inside the flee margin shows flee effects at once;
	/// ResetFishDistanceTimer sets it to 0 instead, delaying them by fishDistanceDecorationTime.
	/// </summary>
	private float fishDistanceDecorationTimer = 100;
	
	private bool badHook;
	
	private float fightDuration;
	
	public GameObject JumpSplashParticle;
	private int nextSplashParticleIdx;
	
	/// <summary>
	/// Recomputed per fish in SetHookedFish from the line's multipliers and the reel's tension
	/// rates.
	/// </summary>
	private float HPDecreaseMultiplier = 1f;
	private float TensionIncreaseMultiplier = 1f;
	private float TensionDecreaseMultiplier = 1f;
	
	/// <summary>
	/// Smoothed ring reeling display value and its SmoothDamp velocity.
	/// </summary>
	private float reelingPercent;
	private float reelingPercentVelocity;
	
	public override MusicSituation MusicSituation
	{
		get
		{
			// Falls back to normal music when there is no fish, no entry, or no swim component.
			if (HookedFish == null || HookedFish.FishEntry == null || HookedFish.GetComponent<FishSwimBehavior>() == null)
			{
				return global::MusicSituation.NormalFish;
			}
			
			if (HookedFish.FishEntry.Size.FishLevel == FishSize.Level.Legendary)
			{
				return global::MusicSituation.LegendaryFish;
			}
			
			if (HookedFish.GetComponent<FishSwimBehavior>().AwardedLure != null)
			{
				return global::MusicSituation.LuckyFish;
			}
			
			return global::MusicSituation.NormalFish;
		}
	}

	protected override bool InputActive
	{
		get
		{
			return Lake.Ring.Input.Touching;
		}
	}
	
	protected override bool InputBegan
	{
		get
		{
			return InputActive && base.InputBegan;
		}
	}

	public bool IsInputActive()
	{
		return InputActive;
	}

	public FishFightBehavior HookedFish
	{
		get;
		private set;
	}
	
	void SelectedEquipment()
	{
		ReferenceReel = Lake.Game.Player.SelectedReel;
		Lake.FishingLine.ReferenceLine = Lake.Game.Player.SelectedLine;
	}
	
	public void StartFight(FishSwimBehavior fishSwim, bool goodHook)
	{
		// Pull bounds are the boat-to-lure vector rotated by plus and minus half the spread about
		// Y, e.g. ±15 degrees for a spread of 30; UpdateForcesOnFish turns toward minAngle when
		// angleSpeed is negative.
		Vector3 posDiff = Lure.transform.position - Lake.Boat.transform.position;
		minAngle = Quaternion.Euler(0, (PullAngleSpread / 2f), 0) * posDiff;
		maxAngle = Quaternion.Euler(0, -(PullAngleSpread / 2f), 0) * posDiff;
		
		hpLeft = Lake.FishingLine.ReferenceLine.HP;
		Lure.Hidden = true;
		
		reelForce = 0f;
		angleSpeed = 0f;

		QTEActive = false;
		fightDuration = 0f;
		
		badHook = !goodHook;
		
		maxTension = Lake.FishingLine.ReferenceLine.MaxTension;
		// A bad hook starts at half the maximum tension, so the line reaches its limit sooner.
		lineTension = goodHook ? 0f : Lake.FishingLine.ReferenceLine.MaxTension / 2f;
		
		// Flee time comes from the TackleBox value with a default of 10, replacing the field's
		// initial 5.
		fishDistanceFleeTime = (float)TackleBox.Instance.GetIntValue("Fish.Flee.Time", null, 10);

		// The population area is flattened to y = 0, and its offset from the fish is recorded
		// after the fish is set, so DoUpdateLurePosition can move the area along with the fish.
		Vector3 populationCenter = Lake.LakeCastArea.PopulationArea.Center;
		populationCenter.y = 0;
		Lake.LakeCastArea.PopulationArea.Center = populationCenter;
		
		SetHookedFish(fishSwim);
		PopulationCenterOffsetFromLure = populationCenter - HookedFish.transform.position;
		Lake.Game.FishHooked();
	}

	/// <summary>
	/// Swaps in a new hooked fish. If one is already hooked (a second bite mid-fight), any QTE is
	/// cancelled, the old fish is destroyed and the lure is recorded. The new fish loses its
	/// collider and switches from swimming to fighting, and lure, line and camera are retargeted to
	/// it before the multipliers are recomputed from the line and ReferenceReel.
	/// </summary>
	void SetHookedFish( FishSwimBehavior fishSwim )
	{
		if( HookedFish != null )
		{
			QTEReset();
			Destroy( HookedFish.gameObject );
			Lake.Game.Player.FinalLure = Lure.ReferenceLure;
		}
		fishSwim.MouthBitePercent = 1f;
		Destroy( fishSwim.gameObject.GetComponent<Collider>() );
		Lake.Status.CurrentFish = fishSwim;

		HookedFish = fishSwim.GetComponent<FishFightBehavior>();
		fishSwim.enabled = false;
		HookedFish.enabled = true;
		
		Lure.HookedFish = HookedFish;
		Lake.FishingLine.AttatchedTo = HookedFish.LureAttatch;
		((FishFightCameraController)CameraController).Target = HookedFish;
		
		FishingLine.LineWeightMultiplierInfo multiplierInfo = Lake.FishingLine.ReferenceLine.GetMultipliersForFish(HookedFish.FishEntry);
		
		HPDecreaseMultiplier = multiplierInfo.HPDecreaseMultiplier;
		TensionIncreaseMultiplier = ReferenceReel.LineTensionIncrease * multiplierInfo.LineTensionIncreaseMultiplier;
		TensionDecreaseMultiplier = ReferenceReel.LineTensionDecrease * multiplierInfo.LineTensionDecreaseMultiplier;
	}

	/// <summary>
	/// Shows the ring centred with zero tension and keeps the screen awake. The cut-line button
	/// shows only when the game can fail, and bites are subscribed to for FishBitMidFight.
	/// </summary>
	protected override void OnEnable() 
	{
		base.OnEnable();
		
		Lake.Ring.gameObject.SetActive(true);
		
		Lake.Ring.UpdatePosition(Vector2.zero, MaxRadialDistance);
		Lake.Ring.UpdateTension(0f);
		Lake.Findicator.gameObject.SetActive(true);

		Lake.Status.SetResetButtonToNothing();
		Lake.Status.CutLineVisible = Lake.Game.CanFail;
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		NotificationCenter.DefaultCenter.AddObserver( FishBitMidFight,
		                                             "FishBitLureNotification",
		                                             null,
		                                             false );
	}

	void OnDestroy() {
        NotificationCenter.DefaultCenter.RemoveObserver( this );
	}

	void FishBitMidFight( Rebar.Util.Notification note ) {
		// A bite is ignored while the hooked fish is in a jump.
		if( HookedFish.Jumping ) {
			return;
		}
		FishSwimBehavior fishBiting = (FishSwimBehavior) note.Sender;
		SoundManager.PlaySound( SoundEffect.SecondaryFishStrike );
		SetHookedFish( fishBiting );
	}

	protected override void OnDisable() 
	{
		base.OnDisable();
		
		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		// defensive check since this can be called after GameObject destroyed
		if(Lake && Lake.Ring && Lake.Status && Lake.FishingLine && Lake.Findicator && Lake.Tutorials && ReelingSounds)
		{
			// An open QTE is forced to resolve here so the ring and the fish get an outcome.
			if(QTEActive)
			{
				QTECheck(true);
			}
			
			Lake.Status.Fighting = false;
			Lake.Status.CutLineVisible = false;
	
			Lake.FishingLine.TensionPercent = 0f;
			Lake.FishingLine.ReelInPercent = 0f;
	
			// Restores the GUI if a jump left it hidden.
			if(!Lake.Status.gameObject.activeSelf)
			{
				SetGUIVisibility(true);
			}
			
			Lake.Ring.gameObject.SetActive(false);
			
			ReelingSounds.CurrentSpeed = -1f;
			ReelingSounds.FishTakingOff = false;
		}
		
		NotificationCenter.DefaultCenter.RemoveObserver( this, "FishBitLureNotification", null );
	}
	
	protected override void OnEndInput()
	{
		base.OnEndInput();
		
		// Releasing the touch forces any QTE to end; unless the ring reports completion or the
		// fish is panicky, it counts as a failure.
		if(QTEActive)
		{
			QTECheck(true);
		}

		Lake.Ring.UpdatePosition(Vector2.zero, MaxRadialDistance);
		
		Lake.Status.Fighting = false;
	}
	
	//Update input drag, angle drag, fish position, ext...
	protected override void Update()
	{
		base.Update();

		Debug.Assert( HookedFish, "Hooked Fish is not set while updating fighting phase." );
		
		// Drives both the bad-hook timeout and MinQTEStartTime.
		fightDuration += Time.deltaTime;
		
		if(QTEActive)
		{
			// Counts the QTE down; once it reaches zero, QTECheck forces an end.
			QTERemaining -= Time.deltaTime;
			QTECheck(QTERemaining <= 0f);
		}
		
		Lake.Status.Fighting = InputActive;
		
		UpdateForcesFromInput();
		UpdateJumping();
		UpdateSound();
		UpdateLine();
		
		// UpdateLine may switch phase; if that leaves this component disabled, forces and display
		// are skipped for the frame.
		if (!enabled)
		{
			return;
		}
		
		UpdateForcesOnFish();
		UpdateReelDisplay();
	}
	
	void UpdateForcesFromInput()
	{
		if(InputActive)
		{
			if(!QTEActive)
			{
				UpdateInput();
					
				// Factor runs from 1 to 2 with the clamped upward drag: y = 3.25 of 6.5 gives 1.5,
				// and a negative y gives 1. Reel force is therefore always at least the reel's
				// Force while touching.
				float distance = 1f + Mathf.InverseLerp(0f, MaxRadialDistance, DeltaPos.y);
				reelForce = distance * ReferenceReel.Force;
				// Sideways drag becomes a per-frame rotation in radians: x = 6.5 with 0.1 degrees
				// gives 0.975 degrees per second. During a QTE, reelForce and angleSpeed keep
				// their last values.
				angleSpeed = (DeltaPos.x * 1.5f) * MaxPullDeltaDegrees * Mathf.Deg2Rad * Time.deltaTime;
			}
		}
		else
		{
			// Without touch, tension decays toward zero at TensionDecreaseMultiplier per second,
			// reel force drops to zero and the angle speed winds down.
			DeltaPos = Vector3.zero;
			lineTension = Mathf.MoveTowards(lineTension, 0f, TensionDecreaseMultiplier * Time.deltaTime);
			reelForce = 0f;
			angleSpeed = Mathf.MoveTowards(angleSpeed, 0f, MaxPullDeltaDegrees * Mathf.Deg2Rad * Time.deltaTime);
		}
	}
	
	void UpdateJumping()
	{
		if (HookedFish.Jumping)
		{
			// The GUI is shown only while the camera is below y = 0.
			bool active = Lake.Camera3D.transform.position.y < 0f;
			SetGUIVisibility(active);
			
			// At most two splashes per jump: index 0 when the mouth rises above the water in the
			// first half, index 1 when it falls back below in the second half; the index resets
			// once the jump ends.
			if(nextSplashParticleIdx < 2)
			{
				float jumpPercent = HookedFish.JumpElapsedPercent;
				Bounds fishBounds = HookedFish.Mouth.bounds;
				
				bool topSplash = (jumpPercent < 0.5f && fishBounds.max.y > 0 && nextSplashParticleIdx == 0);
				bool bottomSplash = (jumpPercent > 0.5f && fishBounds.min.y < 0 && nextSplashParticleIdx == 1);
				
                if (topSplash || bottomSplash)
				{
					// The first splash applies the big or little jump slow-motion scale, and the
					// second restores 1.0.
					float timeScale = nextSplashParticleIdx != 0 ? 1.0f :
						HookedFish.BigJump ? GameplayConfigurationConstants.Instance.FishBigJumpTimeScale :
						GameplayConfigurationConstants.Instance.FishLittleJumpTimeScale;

					GetComponentInChildren<TimeScaleController>().SetSlowMotion(timeScale, 0.1f);
					
					++nextSplashParticleIdx;
					
					var splashParticle = GameObject.Instantiate(JumpSplashParticle) as GameObject;
					
					splashParticle.transform.parent = HookedFish.transform.parent;
					splashParticle.transform.position = new Vector3(HookedFish.transform.position.x,0f,HookedFish.transform.position.z);
					
					// Splash strength is 100 for a big jump and 25 otherwise.
					Lake.Splasher.MoveAndSplash(splashParticle.transform.position, HookedFish.BigJump ? 100 : 25);
					
					// Leaving the water forces the input to end, resolving any QTE.
					if (nextSplashParticleIdx == 1)
					{
						OnEndInput();
					}
				}
			}
		}
		else
		{
			nextSplashParticleIdx = 0;
		}
	}

	void SetGUIVisibility(bool active)
	{
		Lake.Status.PauseButtonVisible = active;
		Lake.Status.gameObject.SetActive(active);
		Lake.Ring.gameObject.SetActive(active);
		Lake.Findicator.gameObject.SetActive(active);
		Lake.Tutorials.gameObject.SetActive(active);
	}
	
	void UpdateSound()
	{
		float lineTensionPercent = lineTension / maxTension;
		// High-tension sound plays above 90% of the current maximum.
		FishingSounds.SetHighTension(lineTensionPercent > 0.9f);
		
		ReelingSounds.CurrentSpeed = HookedFish.SpeedPercent;
		ReelingSounds.FishTakingOff = HookedFish.TakingOff;
	}
	
	void UpdateReelDisplay()
	{
		float targetReelingPercent = 0f;
		if (HookedFish.Fighting)
		{
			if (InputActive)
			{
				Vector3 posDiff = StartPosition - CurrentPosition;
				// While the fish fights, the upward drag is clamped to 1/8 to 1/4 of the maximum
				// and divided by half of it, giving 0.25 to 0.5 (0.8125 to 1.625 over 3.25 with
				// 6.5); releasing shows -1. Otherwise touching gives 0.5 to 1 and releasing gives
				// 0.
				targetReelingPercent = Mathf.Clamp(posDiff.y, MaxRadialDistance / 8f, MaxRadialDistance / 4f) / (MaxRadialDistance / 2f);
			}
			else
			{
				targetReelingPercent = -1f;
			}
		}
		else
		{
			if (InputActive)
			{
				targetReelingPercent = Mathf.Clamp((StartPosition - CurrentPosition).y, MaxRadialDistance / 4f, MaxRadialDistance / 2f) / (MaxRadialDistance / 2f);
			}
		}
		
		// Eases the ring value toward the target over about 0.2 seconds.
		reelingPercent = Mathf.SmoothDamp(reelingPercent, targetReelingPercent, ref reelingPercentVelocity, 0.2f);
		
		Lake.Ring.SetReelingPercentage(reelingPercent);
		
		if (InputActive)
		{
			Vector3 deltaPos = Lake.Tutorials.SetFightingPosition(StartPosition - CurrentPosition);
			Lake.Ring.UpdatePosition(deltaPos, MaxRadialDistance / 2f);
		}
		else
		{
			Lake.Ring.UpdatePosition(Vector2.zero, MaxRadialDistance);
		}
		
		Lake.Ring.UpdateTension(Lake.FishingLine.TensionPercent);
	}
	
	void UpdateLine()
	{
		Lake.FishingLine.RodPulling = InputActive;
		Lake.FishingLine.FishPulling = HookedFish.Fighting;
		
		float lineTensionPercent = lineTension / maxTension;

		Lake.FishingLine.TensionPercent = lineTensionPercent;
		// At or past maximum tension the device vibrates and HP drains by tension percent times
		// the multiplier per second, except during jumps. The maximum then scales from 75% to 100%
		// of base with remaining HP: base 100, HP 10, hpLeft 5 gives 87.5.
		if (lineTension >= maxTension)
		{
			Lake.SaveGame.Prefs.Vibrate();
			if (!HookedFish.Jumping)
				hpLeft -= lineTensionPercent * HPDecreaseMultiplier * Time.deltaTime;
			
			float baseMaxTennsion = Lake.FishingLine.ReferenceLine.MaxTension;
			maxTension = Mathf.Lerp(baseMaxTennsion * 0.75f, baseMaxTennsion, hpLeft / Lake.FishingLine.ReferenceLine.HP);
			
			// A snap happens only when the game can fail; per-fight state is reset before the
			// phase switch.
			if (hpLeft <= 0f && Lake.Game.CanFail)
			{
                NotificationCenter.DefaultCenter.PostNotification( LineSnappedNotification, this );
				
				ResetPerFightVariables();
				
				LineSnappedPhase lineSnappedPhase = SwitchToPhase<LineSnappedPhase>();
				lineSnappedPhase.SetFish(HookedFish, Lake.SaveGame);
				
				return;
			}
		}
		// After BadHookTime seconds, a badly hooked fish goes back to swimming, the lure reappears
		// and the escape is reported.
		if ( badHook && fightDuration >= BadHookTime )
		{
			HookedFish.enabled = false;
			HookedFish.GetComponent<FishThrashBehavior>().enabled = false;
			HookedFish.GetComponent<FishSwimBehavior>().enabled = true;
			
			Lure.Hidden = false;
			Lure.HookedFish = null;
			((FishFightCameraController)CameraController).Target = null;
			
			Lake.FishEscaped( HookedFish.FishEntry );
		}
	}
	
	void UpdateInput()
	{
		// Each axis is clamped to ±MaxRadialDistance, then zeroed inside the dead zone: with the
		// defaults, (1.5, 8) becomes (0, 6.5).
		DeltaPos = StartPosition - CurrentPosition;
		DeltaPos.x = Mathf.Clamp(DeltaPos.x, -MaxRadialDistance, MaxRadialDistance);
		DeltaPos.y = Mathf.Clamp(DeltaPos.y, -MaxRadialDistance, MaxRadialDistance);
		
		if (Mathf.Abs(DeltaPos.x) < RadialDeadZone)
			DeltaPos.x = 0f;
		
		if (Mathf.Abs(DeltaPos.y) < RadialDeadZone)
			DeltaPos.y = 0f;
	}
	
	void UpdateForcesOnFish()
	{
		Vector3 boatPosition = Lake.Boat.transform.position;
		boatPosition.y = 0f;
		
		// The lure's offset from the boat turns toward a pull bound by |angleSpeed| radians
		// without changing length, then moves toward the boat by reelForce * Speed * deltaTime;
		// the fish receives that shift as ReelPull.
		Vector3 targetAngle = angleSpeed < 0f ? minAngle : maxAngle;
		Vector3 pulledPosition = Vector3.RotateTowards(Lure.transform.position - boatPosition, targetAngle, Mathf.Max(Mathf.Abs(angleSpeed), 0f), 0f) + boatPosition;
		pulledPosition = Vector3.MoveTowards(pulledPosition, boatPosition, reelForce * ReferenceReel.Speed * Time.deltaTime);
		
		HookedFish.ReelPull = pulledPosition - Lure.transform.position;
		HookedFish.ReelForce = reelForce;
		HookedFish.ReelSpeed = ReferenceReel.Speed;
	}
	
	/// <summary>
	/// QTE length depends on the fish's size level; other levels leave QTERemaining unchanged. The
	/// ring prompt side follows whether the fish pulls left.
	/// </summary>
	public void QTEStart()
	{
		if (QTEActive)
			return;
		
		QTEActive = true;
		
		switch (HookedFish.FishEntry.Size.FishLevel)
		{
		case FishSize.Level.Medium:
			QTERemaining = GameplayConfigurationConstants.Instance.MediumQTEDuration;
			break;
			
		case FishSize.Level.Large:
			QTERemaining = GameplayConfigurationConstants.Instance.LargeQTEDuration;
			break;
			
		case FishSize.Level.Monster:
			QTERemaining = GameplayConfigurationConstants.Instance.MonsterQTEDuration;
			break;
			
		case FishSize.Level.Legendary:
			QTERemaining = GameplayConfigurationConstants.Instance.LegendaryQTEDuration;
			break;
		}
		
		Lake.Ring.ActivateQTE(FishPull == FishPullLeft);
	}
	
	void QTEEnd(bool success)
	{
		// When the game cannot fail, a failure is dropped unless the shadow ring is in place and
		// time is running, so the QTE stays open.
		if (!success && !Lake.Game.CanFail)
		{
			if (!Lake.Ring.QTEShadowRingInPlace || Time.timeScale == 0f)
				return;
		}
		
		if (!QTEActive)
			return;
		
		Lake.Ring.DeactivateQTE(success);
		QTEActive = false;
		QTERemaining = 0f;
		
		HookedFish.RespondToQuickTimeEvent(success);
		
		if (!success && Lake.Game.CanFail)
		{
			// A failed QTE maxes tension, so the next UpdateLine starts draining HP.
			lineTension = maxTension;
		}
		
		SoundManager.PlaySound(success ? SoundEffect.FightActionSuccess : SoundEffect.FightActionFail);
	}
	
	/// <summary>
	/// Cancels a QTE with no fish response or sound; used when the hooked fish is swapped.
	/// </summary>
	void QTEReset()
	{
		if (!QTEActive)
			return;
		
		Lake.Ring.DeactivateQTE(false);
		QTEActive = false;
		QTERemaining = 0f;
	}
	
	/// <summary>
	/// A panicky fish always counts as a success; otherwise the ring decides, and forceEnd turns an
	/// unfinished QTE into a failure.
	/// </summary>
	void QTECheck(bool forceEnd)
	{
		if (HookedFish.Panicky)
		{
			QTEEnd(true);
		}
		else
		{
			bool success;
			bool done = Lake.Ring.CheckQTERing(out success);
			if (done)
			{
				QTEEnd(success);
			}
			else if (forceEnd)
			{
				QTEEnd(false);
			}
		}
	}
	
	/// <summary>
	/// Offset from the hooked fish to the population centre, set in StartFight.
	/// </summary>
	Vector3 PopulationCenterOffsetFromLure;
	void UpdateLurePosition()
	{
		Vector3 lureLocation = HookedFish.LureAttatch.position;
		Vector3 boatToLure = lureLocation - Lake.Boat.transform.position;
		boatToLure.y = 0f;

		if( ! (Lake.Game is TutorialGame) ) {
			UpdateFishDistanceFlight();
		}
		
		// Squared thresholds: 0.09 means within 0.3 units, and 0.83 about 0.91 units once the fish
		// is done fighting; either catches the fish, and otherwise the lure follows the fish's
		// attach point.
		if (boatToLure.sqrMagnitude < .09f || (HookedFish.DoneFighting && boatToLure.sqrMagnitude < .83f))
		{
			FishCaught();
		}
		else
		{
			DoUpdateLurePosition(boatToLure, lureLocation);
		}
	}
	
	void UpdateFishDistanceFlight()
	{
		if (HookedFish.DistanceFromLakeEdge <= maxDistanceMargin * (1f + fishDistanceFleeTimer / fishDistanceFleeTime))
		{
			int lurePull = GetLurePull();
			// Codes 2, 3 and 4 are touches whose vertical offset is not negative; these reset the
			// flee timer, and anything else lets it run toward a line spit.
			if (lurePull == 2 || lurePull == 3 || lurePull == 4)
			{
				ResetFishDistanceTimer();
			}
			else
			{
				fishDistanceFleeTimer += Time.deltaTime;
				if (fishDistanceFleeTimer >= fishDistanceFleeTime)
				{
					EndFightDueToLineSpit();
				}
				else
				{
					fishDistanceDecorationTimer += Time.deltaTime;
					// In the final second the decoration timer runs three times as fast, so the
					// effects repeat more often.
					if (fishDistanceFleeTime - fishDistanceFleeTimer < 1f)
					{
						fishDistanceDecorationTimer += Time.deltaTime * 2f;
					}
					if (fishDistanceDecorationTimer >= fishDistanceDecorationTime)
					{
						Lake.SaveGame.Tutorials.Step(TutorialStep.AboutToFlee);
						HookedFish.ShowDistanceFlightEffects(fishDistanceFleeTimer / fishDistanceFleeTime);
						fishDistanceDecorationTimer = 0f;
					}
				}
			}
		}
		else
		{
			// Outside the margin the timer decays at half speed and never goes below zero.
			fishDistanceFleeTimer -= Time.deltaTime * fishFleeDecaySpeed;
			fishDistanceFleeTimer = Mathf.Clamp(fishDistanceFleeTimer, 0f, float.PositiveInfinity);
		}
	}

	void ResetFishDistanceTimer()
	{
		fishDistanceFleeTimer = 0f;
		fishDistanceDecorationTimer = 0f;
	}

	void EndFightDueToLineSpit()
	{
        NotificationCenter.DefaultCenter.PostNotification( LineSpitNotification, this );
		ResetPerFightVariables();

		LineSpitPhase lineSpitPhase = SwitchToPhase<LineSpitPhase>();
		lineSpitPhase.SetFish(HookedFish, Lake.SaveGame);
	}
	
	/// <summary>
	/// Called before switching to the snapped or spit phase so the next fight starts from full HP
	/// and zero tension.
	/// </summary>
	void ResetPerFightVariables()
	{
		lineTension = 0f;
		hpLeft = Lake.FishingLine.ReferenceLine.HP;

		fishDistanceFleeTimer = 0f;
		fishDistanceDecorationTimer = 100f;
	}
	
	void FishCaught()
	{
		HookedFish.enabled = false;

		Lake.FishingLine.Caught(Lake.Fisherman.DisplayFishPosition.position);
		SwitchToPhase<NetPhase>().SetFish(HookedFish.gameObject);
		Lake.Findicator.gameObject.SetActive(false);
	}
	
	void DoUpdateLurePosition(Vector3 relativeToBoat, Vector3 LureLocation)
	{
		float distance = relativeToBoat.magnitude;
		Lure.transform.position = LureLocation;
		
		// Depth is passed as the negated lure height.
		Lake.Findicator.SetFishPosition(distance, -LureLocation.y);
		
		// Equals 1 at the boat and 0 at 4 or more units; a distance of 1 gives 0.75.
		Lake.FishingLine.ReelInPercent = 1f - Mathf.Clamp01(distance / 4f);

		float y = Lake.LakeCastArea.PopulationArea.Center.y;
		Vector3 populationCenter = PopulationCenterOffsetFromLure + HookedFish.transform.position;
		populationCenter.y = y;
		Lake.LakeCastArea.PopulationArea.Center = populationCenter;
	}
	
	void UpdateTension()
	{
		// Infinite tension and zero HP make the next UpdateLine snap the line when the game can
		// fail.
		if (HookedFish.ForceLineSnap) 
		{
			lineTension = float.PositiveInfinity;
			hpLeft = 0f;
			return;
		}
		
		float exhaustionForce;
		if (HookedFish.Fighting && FishPull != FishPullNone)
		{
			float fishForce = HookedFish.FightingForce;
			float deltaForce = Mathf.Abs(fishForce - reelForce);
			float sumForce = fishForce + reelForce;
			// For non-negative forces, (sum − |difference|) / 20 equals the smaller force divided
			// by 10: fish 30 and reel 10 give 1. The sign after the multiplier chooses the
			// increase or decrease rate.
			float tensionForce = (sumForce - deltaForce) / 20f;
			exhaustionForce = tensionForce;
			
			int lurePull = GetLurePull();
			exhaustionForce *= GetExhaustionMultiplier(lurePull);
			tensionForce *= GetTensionMultiplier(lurePull);

			if (Lake.Game.CanFail && !HookedFish.Jumping)
			{
				lineTension += tensionForce * (tensionForce > 0f ? TensionIncreaseMultiplier : TensionDecreaseMultiplier) * Time.deltaTime;
			}
		}
		else
		{
			exhaustionForce = 0f;
			lineTension = Mathf.MoveTowards(lineTension, 0f, TensionDecreaseMultiplier * Time.deltaTime);
		}
		
		HookedFish.ExhaustionForce = exhaustionForce;
	}
	
	/// <summary>
	/// A sideways component decides left or right first; only with x exactly 0 does a positive z
	/// mean away, and otherwise the result is FishPullNone.
	/// </summary>
	int GetFishPull(Vector3 fishSwimDir)
	{
		int fishPull = FishPullNone;
		if (fishSwimDir.x < 0f)
		{
			fishPull = FishPullLeft;
		}
		else if (fishSwimDir.x > 0f)
		{
			fishPull = FishPullRight;
		}
		else if (fishSwimDir.z > 0f)
		{
			fishPull = FishPullAway;
		}
		return fishPull;
	}
	
	/// <summary>
	/// 0 means no touch, or no sideways drag with a downward y; 1 is x&gt;0 with y&lt;0, 2 is
	/// x&gt;0 with y&gt;=0, 3 is x=0 with y&gt;=0, 4 is x&lt;0 with y&gt;=0, and 5 is x&lt;0 with
	/// y&lt;0.
	/// </summary>
	int GetLurePull()
	{
		if (!InputActive)
			return 0;
		
		if (DeltaPos.x > 0f)
		{
			if (DeltaPos.y >= 0f)
				return 2;
			else
				return 1;
		}
		
		if (DeltaPos.x < 0f)
		{
			if (DeltaPos.y >= 0f)
				return 4;
			else
				return 5;
		}
		
		if (DeltaPos.y >= 0f)
			return 3;
		else
			return 0;
	}
	
	/// <summary>
	/// Exhaustion gets one more than the tension multiplier when a left-pulling fish meets codes 4
	/// or 5 or a right-pulling fish meets codes 1 or 2.
	/// </summary>
	float GetExhaustionMultiplier(int lurePull)
	{
		switch (FishPull)
		{
		case FishPullLeft:
			switch (lurePull)
			{
			case 4:
			case 5:
				return GetTensionMultiplier(lurePull) + 1f;
			}
			break;
			
		case FishPullRight:
			switch (lurePull)
			{
			case 1:
			case 2:
				return GetTensionMultiplier(lurePull) + 1f;
			}
			break;
		}
		return GetTensionMultiplier(lurePull);
	}
	
	/// <summary>
	/// Sideways entries scale with |DeltaPos.x| from the dead zone to the maximum: 2 gives 1.0,
	/// 4.25 gives 1.5 and 6.5 gives 2.0; unmatched cases return 1.
	/// </summary>
	float GetTensionMultiplier(int lurePull)
	{
		switch (FishPull)
		{
		case FishPullNone:
			return lurePull == 0 ? -2f : -1f;
			
		case FishPullLeft:
			switch (lurePull)
			{
			case 0:
				return 0f;
				
			case 1:
				return Mathf.Lerp(0f, -0.25f, Mathf.InverseLerp(RadialDeadZone, MaxRadialDistance, Mathf.Abs(DeltaPos.x)));
				
			case 2:
				return 0f;
				
			case 3:
				return 0.33f;
				
			case 4:
			case 5:
				return Mathf.Lerp(1.0f, 2.0f, Mathf.InverseLerp(RadialDeadZone, MaxRadialDistance, Mathf.Abs(DeltaPos.x)));
			}
			break;
			
		case FishPullRight:
			switch (lurePull)
			{
			case 0:
				return 0f;
				
			case 1:
			case 2:
				return Mathf.Lerp(1.0f, 2.0f, Mathf.InverseLerp(RadialDeadZone, MaxRadialDistance, Mathf.Abs(DeltaPos.x)));
				
			case 3:
				return 0.33f;
				
			case 4:
				return 0f;
				
			case 5:
				return Mathf.Lerp(0f, -0.25f, Mathf.InverseLerp(RadialDeadZone, MaxRadialDistance, Mathf.Abs(DeltaPos.x)));
			}
			break;
			
		case FishPullAway:
			switch (lurePull)
			{
			case 0:
				return -0.125f;
				
			case 1:
				return 1.0f;
				
			case 2:
				return 1.5f;
				
			case 3:
				return 2.0f;
				
			case 4:
				return 1.5f;
				
			case 5:
				return 1.0f;
			}
			break;
		}
		return 1f;
	}
	
	int LastFrameFishPull;
	int FishPull;
	bool QTEActive;
	float QTERemaining;
	/// <summary>
	/// LastFrameFishPull is saved last so that UpdateBait and UpdateDartQTE compare against the
	/// previous frame.
	/// </summary>
	void LateUpdate()
	{
		Debug.Assert( HookedFish, "Hooked Fish is not set while late updating fighting phase." );
		
		FishPull = GetFishPull(HookedFish.SwimDirection);
		
		UpdateBait();
		
		if (Lake.Tutorials != null && Lake.Tutorials.CanDart)
		{
			UpdateDartQTE();
		}
		
		UpdateTension();
		UpdateLurePosition();
		
		LastFrameFishPull = FishPull;
	}
	
	void UpdateBait()
	{
		Lure.UpdateAttractionRadius();
		
		// jigging
		if (FishPull != LastFrameFishPull)
		{
			Lure.Jigged(.25f);
		}
	}
	
	void UpdateDartQTE()
	{
		if (QTEActive || HookedFish.Panicky)
		{
			return;
		}
		
		// A change of direction into left or right after MinQTEStartTime starts a QTE.
		if (FishPull != LastFrameFishPull && FishPull >= FishPullLeft && fightDuration > MinQTEStartTime)
		{
			QTEStart();
		}
	}
	
	void Reset()
	{
		// Offers to cut the line only while enabled, with time running and the fish not jumping.
		// Time stays stopped and the pause button hidden until the dialog closes, and a positive
		// answer marks the tutorial seen and cuts the line.
		if (enabled && Time.timeScale > 0f && (HookedFish == null || !HookedFish.Jumping))
		{
			StopTime();
			Lake.Status.PauseButtonVisible = false;
			
			Dialog.DialogDismissedCallback dialogDismissed = delegate(Dialog dialog, DialogResult result) {
				Lake.Status.PauseButtonVisible = true;
				ResumeTime();
				
				if (result == DialogResult.Positive)
				{
					Lake.SaveGame.Tutorials.SetHasSeenTutorial(Tutorial.CutLine, true);
								
					Lake.Findicator.gameObject.SetActive(false);
					Lake.CutLine();

					SoundManager.PlaySound(SoundEffect.PlayerCutLine);
				}
			};
			
	        if (!Lake.SaveGame.Tutorials.HasSeenTutorial( Tutorial.CutLine ))
	        {
				Dialog.ShowAlert(MessageQueue.DialogRoot,
	    						 "Are you sure you want to cut the line and lose your lure?",
								 "Cut Line",
								 "Yes",
								 "No",
								 null,
								 dialogDismissed);
			}
			else
			{
				Dialog.ShowAlert(MessageQueue.DialogRoot,
	    						 "Cut Line?",
								 null,
								 "Yes",
								 "No",
								 null,
								 dialogDismissed);
			}
		}
	}
}
