/*
 * Steers one fish each frame. It switches between idle wandering, interest in a lure, a strike and
 * bite, and swimming back into its bounding area. Update chooses the attraction state from the
 * lure's GetAttraction result and the fish's position in the area. It then picks a target point
 * and a reference point (the mouth when chasing the lure, otherwise the body), turns toward the
 * target, and moves forward by speed times frame time. Per-species, per-size speeds and durations
 * are cached in Start, so the fish entry must be set before Start runs. State changes and the
 * first bite frame are posted through NotificationCenter.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;
using System.Linq;

/// <summary>
/// Fish movement behavior.
/// </summary>
public class FishSwimBehavior : MonoBehaviour {

	public const string FishChangedAttractionStateNotification = "FishChangedAttractionStateNotification";
	public const string FishChangedAttractionStateKey = "FishChangedAttractionStateKey";
	public const string FishBitLureNotification = "FishBitLureNotification";

	/// <summary>
	/// This is a squared distance, about 0.071 units, compared with squared magnitudes so no square
	/// root is needed.
	/// </summary>
	public const float SquareDistanceToEat = 0.005f;

	#region Scene Elements

	public SkinnedMeshRenderer Body;

	public Transform LureAttach;

	public FishDecorations Decorations;

	#endregion

	/// <summary>
	/// Forward speed for this frame, set by the branch Update takes; zero stops all movement.
	/// </summary>
	private float fishSpeed;

	// Delayed tail movement
	protected float moveDuration, pauseDuration;
	protected float direction, rise;
	private float timer;
	private float waitTime;

	private LureBehavior lure;
	/// <summary>
	/// Seconds since the bite started; zero also means a strike has not yet reached the lure.
	/// </summary>
	private float biteTimeElapsed;

	/// <summary>
	/// For this many seconds after a bite ends, the fish ignores the lure.
	/// </summary>
	float boredDuration = 3;
	float boredTimeElapsed;

	/// <summary>
	/// Once interest starts, a None result from the lure is ignored for this many seconds.
	/// </summary>
	float interestDuration = 5;
	float interestTimeRemaining;

	/// <summary>
	/// While interested, the circling target near the lure is re-picked after this many seconds or
	/// once it is reached.
	/// </summary>
	float attractionIdleTime = 4;
	float remainingAttractionIdleTime;
	Vector3 attractionIdleTarget;

	private bool idling = true;

	#region Active Properties

	[SerializeField]
	private FishEntry fishEntry;

	public bool IsBiting { get; private set; }

	public LureBehavior.AttractionType CurrentAttraction { get; set; }

	/// <summary>
	/// Scales ReferenceWaitAtLureTime in Biting; it is set from the game in SetLake.
	/// </summary>
	private float WaitAtLureTimeModifier = 1;

	public FishEntry FishEntry {
		get { return this.fishEntry; }
	}

	private Fish ReferenceFish {
		get { return this.FishEntry.ReferenceFish; }
	}

	private Lure awardedLure;

	public Lure AwardedLure {
		get { return this.awardedLure; }
	}

	/// <summary>
	/// Storing an awarded lure also starts the glow decoration on this fish.
	/// </summary>
	public void SetAwardedLure(Lure value) {
		this.awardedLure = value;
		this.Decorations.DoGlow(this);
	}

	#endregion Active Properties

	#region Reference Properties, read at runtime but never changed

	private float ReferenceAttackSpeed, ReferenceInterestSpeed, ReferenceIdleSpeed,
		ReferenceStoppedSpeed, ReferenceBasePerceptionRadius, ReferenceTurnDamping, ReferenceBiteDuration, ReferenceWaitAtLureTime;

	#endregion Reference Properties

	#region Bounding Volume

	public FishPopulationArea BoundingArea;

	private AudioSource GetGameplayAudioSource() {
		// Returns the existing AudioSource or adds a looping, fully 3D one that fades linearly
		// from 1 to 5 units with no doppler.
		var ambientAudioSource = GetComponent<AudioSource>();
		if (ambientAudioSource == null) {
			ambientAudioSource = gameObject.AddComponent<AudioSource>();
			ambientAudioSource.spatialBlend = 1;
			ambientAudioSource.minDistance = 1;
			ambientAudioSource.maxDistance = 5;
			ambientAudioSource.dopplerLevel = 0;
			ambientAudioSource.rolloffMode = AudioRolloffMode.Linear;
			ambientAudioSource.loop = true;
			ambientAudioSource.volume = 0.8f;
		}
		return ambientAudioSource;
	}

	#endregion

	protected virtual void SetActiveLure(LureBehavior newLure) {
		this.lure = newLure;
	}

	/// <summary>
	/// Takes the lake's cast population area as the fish's bounds and the game's lure wait
	/// modifier.
	/// </summary>
	private void SetLake(LakeController lake) {
		this.BoundingArea = lake.LakeCastArea.PopulationArea;

		this.WaitAtLureTimeModifier = lake.Game.WaitAtLureTimeModifier;
	}

	void Start() {
		if (this.fishEntry == null || ReferenceFish == null) {
			// Not sure how this happens but it does
			this.fishEntry = new FishEntry(Fish.DefaultFish, new FishSize(FishSize.Level.Medium, UnityEngine.Random.value));
		}

		ReadReferenceValues();

		// Random starting yaw so fish spawned together do not face the same way.
		RotateFacingDirection(0, UnityEngine.Random.Range(0f, 360f), 0);

		Animator animator = GetComponent<Animator>();
		// turnParamID stays 0 when there is no Animator or no TurnAmount parameter; TurnAmount
		// then reads 0 and ignores writes.
		var turnParam = animator != null ? Array.Find(animator.parameters, p => p.name == "TurnAmount") : null;
		if (turnParam != null)
			this.turnParamID = turnParam.nameHash;
		ResetTurnValues();
	}

	/// <summary>
	/// Each value is indexed by the fish entry, so it depends on both species and size; they are
	/// read once from Start.
	/// </summary>
	protected void ReadReferenceValues() {
		this.ReferenceAttackSpeed = this.ReferenceFish.AttackSpeed[this.FishEntry];
		this.ReferenceInterestSpeed = this.ReferenceFish.InterestedSpeed[this.FishEntry];
		this.ReferenceIdleSpeed = this.ReferenceFish.IdleSpeed[this.FishEntry];
		this.ReferenceStoppedSpeed = this.ReferenceFish.StoppedSpeed[this.FishEntry];
		this.ReferenceBasePerceptionRadius = this.ReferenceFish.BasePerceptionRadius[this.FishEntry];
		this.ReferenceTurnDamping = this.ReferenceFish.TurnDamping[this.FishEntry];
		this.ReferenceBiteDuration = this.ReferenceFish.BiteDuration[this.FishEntry];
		this.ReferenceWaitAtLureTime = this.ReferenceFish.WaitAtLureTime[this.FishEntry];
	}

	private int turnParamID;

	private float TurnAmount {
		get {
			if (turnParamID != 0)
				return GetComponent<Animator>().GetFloat(turnParamID);
			return 0;
		}
		set {
			if (turnParamID != 0)
				GetComponent<Animator>().SetFloat(turnParamID, value);
		}
	}

	/// <summary>
	/// Sets all values that would need to be updated when the fish's size or species is changed.
	/// </summary>
	protected void SetFishEntry(FishEntry fish) {
		this.fishEntry = fish;
		transform.localScale = Vector3.one * this.ReferenceFish.ScaleFactor[this.FishEntry];
	}

	public bool IsOnScreen {
		get { return transform.IsInCameraFrustum(Camera.main); }
	}

	public bool CanSeeLure {
		get {
			return this.lure != null && this.lure.transform.IsInFrustum(this.transform, 90, 1, 0.001f, 100);
		}
	}

	#region Mouth Bite

	private bool StrikeNextFrame;

	/// <summary>
	/// Interpolates between no mouth biteness and fully closed biteyness.
	/// </summary>
	/// <value>The percent closed.</value>
	public float MouthBitePercent {
		get {
			// Blend shape 0 uses a 0 to 100 weight, which is mapped here to 0 to 1.
			return Body.GetBlendShapeWeight(0) / 100f;
		}
		set {
			Body.SetBlendShapeWeight(0, value * 100f);
		}
	}

	#endregion

	protected virtual void Update() {
		if (this.BoundingArea == null) {
			// No parent because we never want to be culled
			this.BoundingArea = gameObject.AddComponent<FishPopulationArea>();
			this.BoundingArea.Size = new Vector3(5, 2, 5);
		}

		this.timer += Time.deltaTime;
		this.boredTimeElapsed += Time.deltaTime;
		this.interestTimeRemaining -= Time.deltaTime;

		// Compute our actions
		var insideBoundingArea = this.BoundingArea.IsPointInArea(transform.position);
		// The fish drops any attraction while still bored after a bite or with no lure. It also
		// drops it when not fully inside its area, unless it is already striking.
		if (this.boredTimeElapsed < boredDuration || this.lure == null ||
			(this.CurrentAttraction != LureBehavior.AttractionType.Strike && insideBoundingArea != FishPopulationArea.OutsideFishPopulationAreaImportance.None)) {
			ChangeAttractionState(LureBehavior.AttractionType.None);
		} else {
			var attraction = this.lure.GetAttraction(this, this.ReferenceBasePerceptionRadius);

			if (this.interestTimeRemaining <= 0 || attraction != LureBehavior.AttractionType.None) {
				ChangeAttractionState(attraction);
			}
		}

		// A hard return applies in every state except Strike. A soft return applies only when the
		// fish is not attracted.
		var hardReturn = insideBoundingArea == FishPopulationArea.OutsideFishPopulationAreaImportance.TurnBackNow;
		var softReturn = this.CurrentAttraction == LureBehavior.AttractionType.None && insideBoundingArea == FishPopulationArea.OutsideFishPopulationAreaImportance.SoftReturn;
		var shouldSlowlyReturn = hardReturn || softReturn;

		// Attractor moving
		Vector3 attractionPoint, attractionDirection;

		if (shouldSlowlyReturn && this.CurrentAttraction != LureBehavior.AttractionType.Strike) {
			attractionDirection = transform.position;
			if (this.BoundingArea.IsPointInArea(this.attractionIdleTarget) != FishPopulationArea.OutsideFishPopulationAreaImportance.None) {
				// Try to find one a few times before giving up
				for (int i = 0; i < 10; ++i) {
					this.attractionIdleTarget = this.BoundingArea.RandomPositionInside;

					// Do not want anyone to see the movement pattern if we end up getting bored and time out
					if (this.attractionIdleTarget.IsInCameraFrustum(Camera.main))
						break;
				}
			}
			attractionPoint = this.attractionIdleTarget;
		} else if (this.lure != null && this.CurrentAttraction != LureBehavior.AttractionType.None) {
			attractionDirection = this.LureAttach.position;
			attractionPoint = this.lure.CenterOfLure;
		} else {
			attractionDirection = transform.position;
			// The far point keeps the remaining distance large, so the movement clamp below never
			// shortens an idle step.
			attractionPoint = new Vector3(10000, 10000, 10000);
		}

		var attractorPosition = attractionPoint;

		bool motive = this.CurrentAttraction != LureBehavior.AttractionType.None || shouldSlowlyReturn;

		if (this.CurrentAttraction != LureBehavior.AttractionType.Strike) {
			// Mouth biting
			if (this.Body != null)
				this.MouthBitePercent = 0.25f + Mathf.PingPong(Time.time, 0.75f);
		}

		if (motive) {
			this.idling = false;

			var displacement = attractionPoint - attractionDirection;

			// The bite begins once the fish is already biting, was snapped onto the lure last
			// frame, or has its mouth within eating distance. It also begins if the body is nearer
			// the lure than the mouth, meaning it has swum past.
			if (this.CurrentAttraction == LureBehavior.AttractionType.Strike &&
				(this.IsBiting || this.StrikeNextFrame || displacement.sqrMagnitude <= SquareDistanceToEat ||
					(attractionPoint - transform.position).sqrMagnitude < displacement.sqrMagnitude)) {
				this.StrikeNextFrame = false;

				this.TurnAmount = 0;

				// Orient towards the lure
				Debug.DrawLine(attractionDirection, attractorPosition, Color.green);

				this.Biting();

				// Needed to return early from a frame callback if the fish dies
				if (!this.enabled)
					return;

				if (this.Body != null)
					this.MouthBitePercent = Mathf.InverseLerp(this.ReferenceBiteDuration / 4, this.ReferenceBiteDuration, this.biteTimeElapsed);

				transform.LookAt(lure.CenterOfLure);
			} else {
				Color gizmoColor;

				if (this.CurrentAttraction != LureBehavior.AttractionType.Strike) {
					this.biteTimeElapsed = 0;
					if (shouldSlowlyReturn) {
						gizmoColor = Color.red;
					} else {
						gizmoColor = Color.blue;
						// While interested, the fish circles toward points from the lure rather
						// than heading at the lure itself.
						this.remainingAttractionIdleTime -= Time.deltaTime;
						displacement = this.attractionIdleTarget - attractionDirection;
						if (this.remainingAttractionIdleTime <= 0 || displacement.sqrMagnitude <= 1e-6f) {
							this.remainingAttractionIdleTime = attractionIdleTime;
							this.attractionIdleTarget = this.lure.GetRandomPointBetweenStrikeAndAttraction(this);
							displacement = this.attractionIdleTarget - attractionDirection;
						}
						attractorPosition = this.attractionIdleTarget;
						if (this.Body != null)
							this.MouthBitePercent = Mathf.MoveTowards(this.MouthBitePercent, 0, 15 * Time.deltaTime);
					}

					this.fishSpeed = this.ReferenceInterestSpeed;
				} else {
					gizmoColor = Color.yellow;
					this.remainingAttractionIdleTime = 0;
					this.fishSpeed = this.ReferenceAttackSpeed;
				}

				if (this.CurrentAttraction == LureBehavior.AttractionType.Strike) {
					// Orient straight towards the lure
					this.TurnAmount = 0;

					transform.LookAt(lure.CenterOfLure);
				} else {
					if (displacement.sqrMagnitude > 1e-6f) {
						var desiredLook = Quaternion.LookRotation(displacement);
						// TurnAmount follows the angle to the target, 0 at 0 degrees and 1 at 90
						// or more, and changes by at most 3 per second.
						this.TurnAmount = Mathf.MoveTowards(this.TurnAmount,
							Mathf.InverseLerp(0, 90,
								Quaternion.Angle(desiredLook, transform.rotation)),
							Time.deltaTime * 3);
						
						// Don't overshoot
						var deltaRotation = Time.deltaTime * this.ReferenceTurnDamping;
						this.FacingDirection = Quaternion.RotateTowards(this.FacingDirection, desiredLook, deltaRotation);
					} else {
						this.TurnAmount = 0;
					}
				}

				Debug.DrawLine(attractionDirection, attractorPosition, gizmoColor);
			}
		} else {
			this.idling = true;

			Debug.DrawRay(attractionDirection, this.FacingDirection * Vector3.forward * transform.localScale.x);
		}

		// By default, the fish will move in one direction for a while,
		// then slow down and turn for a while before moving on again.
		// The durations and the turn amounts are picked at random.
		if (this.idling) {
			// Swim phase: straight at idle speed. pauseDuration is re-rolled every frame, so the
			// pause uses the last roll.
			if (this.timer < this.moveDuration) {
				this.TurnAmount = Mathf.MoveTowards(this.TurnAmount, 0, Time.deltaTime * 3);
				this.fishSpeed = this.ReferenceIdleSpeed;
				this.pauseDuration = UnityEngine.Random.Range(0.125f, 0.75f);
				this.waitTime = 0;
			} else {
				this.waitTime += Time.deltaTime;
				this.TurnAmount = Mathf.MoveTowards(this.TurnAmount, 1, Time.deltaTime * 3);

				// Pause phase: slow to stopped speed while pitching and yawing at the chosen
				// rates, then start a new cycle with fresh values.
				this.RotateFacingDirection(rise * Time.deltaTime, this.direction * Time.deltaTime, 0);
				this.fishSpeed = this.ReferenceStoppedSpeed;
				if (this.waitTime > this.pauseDuration) {
					this.timer = 0;
					ResetTurnValues();
				}
			}
		}

		if (this.fishSpeed > 0) {
			// How far the fish will travel this frame
			var distanceToTravelThisFrame = this.fishSpeed * Time.deltaTime;

			// Avoids expensive Mathf.Sqrts
			var squareDistToTravelThisFrame = distanceToTravelThisFrame * distanceToTravelThisFrame;
			// Distance to travel between the desired destination and the current position
			var squareDistRemaining = (attractorPosition - attractionDirection).sqrMagnitude;

			// Tries to place fish on the food if it is within reach this frame
			if (squareDistRemaining <= squareDistToTravelThisFrame) {
				// A strike that reaches the lure before biting moves the fish so LureAttach sits
				// on the lure center, then skips moving forward. StrikeNextFrame then makes the
				// next frame bite.
				if (this.CurrentAttraction == LureBehavior.AttractionType.Strike && this.biteTimeElapsed == 0) {
					// If fish is within the bite limit for the given strike
					// Do not clamp to closesPointOnBounds to give the illusion
					// of more eating distance
					transform.position += lure.CenterOfLure - this.LureAttach.position;

					this.StrikeNextFrame = true;
					return;
				} else {
						// Shortens the step so the reference point stops on the target instead of
						// passing it.
						distanceToTravelThisFrame = Mathf.Sqrt(squareDistRemaining);
				}
			}
			
			TravelForward(distanceToTravelThisFrame);
		}
	}

	/// <summary>
	/// Default implementation requried for FishScenery.
	/// </summary>
	protected virtual void TravelForward(float distanceToTravel) {
		// CharacterController.Move applies collisions, so the fish can travel less than asked
		// along its facing.
		GetComponent<CharacterController>().Move(transform.rotation * new Vector3(0, 0, distanceToTravel));
	}

	protected virtual Quaternion FacingDirection {
		get {
			return transform.rotation;
		}
		set {
			transform.rotation = value;
		}
	}

	protected virtual void RotateFacingDirection(float xAngle, float yAngle, float zAngle) {
		transform.Rotate(xAngle, yAngle, zAngle);
	}

	protected virtual void ResetTurnValues() {
		// Picks a swim time of 1.25 to 4 s and a yaw rate within plus or minus TurnDamping degrees
		// per second. It also picks a pitch rate within plus or minus 15.
		moveDuration = UnityEngine.Random.Range(1.25f, 4f);
		pauseDuration = UnityEngine.Random.Range(0.05f, 0.25f);
		var maxTurnDamping = this.ReferenceTurnDamping;
		direction = UnityEngine.Random.Range(-maxTurnDamping, maxTurnDamping);
		rise = UnityEngine.Random.Range(-15f, 15f);
	}

	private void Biting() {
		if (!IsBiting) {
			IsBiting = true;
			biteTimeElapsed = 0;
			// The notification is posted only on the first frame of a bite.
			NotificationCenter.DefaultCenter.PostNotification(FishBitLureNotification, this);
		}

		this.fishSpeed = 0;
		this.biteTimeElapsed += Time.deltaTime;

		// Assigning idling in the condition ends the bite once bite time plus scaled wait has
		// passed. For example, 1 + 2 × 1.5 = 4 s. The idle block then runs this same frame, and
		// the reset bored timer makes the next Update drop the attraction.
		if (this.idling = this.biteTimeElapsed >= this.ReferenceBiteDuration + this.ReferenceWaitAtLureTime * this.WaitAtLureTimeModifier) {
			this.boredTimeElapsed = 0;
			this.IsBiting = false;
		}
	}

	protected virtual void OnDrawGizmos() {
		if (this.FishEntry == null)
			return;
		
		Color color = Color.blue;
		if (CanSeeLure) {
			color.r = 1;
		}
		color.a = 0.35f;
		Gizmos.color = color;
		float attraction = 1;
		if (this.lure != null) {
			// The perception sphere shrinks as the attached line's visibility rises; with no
			// reference line, the line has no effect on it.
			attraction = this.lure.AttachedLine.ReferenceLine != null ? 1 - this.lure.AttachedLine.ReferenceLine.Visibility : 1;
			Gizmos.DrawSphere(transform.position, this.ReferenceBasePerceptionRadius * this.lure.ReferenceLure.AttractionForFish(ReferenceFish) * attraction);
		}

		if (CurrentAttraction == LureBehavior.AttractionType.Interest) {
			Gizmos.color = Color.black;
			Gizmos.DrawWireSphere(transform.position, this.ReferenceBasePerceptionRadius * this.lure.ReferenceLure.AttractionForFish(ReferenceFish) * attraction);
		}
	}


	/// <summary>
	/// Runs only when the state actually changes. It releases this fish's claim on the lure and
	/// resets any bite before applying the new state.
	/// </summary>
	void ChangeAttractionState(LureBehavior.AttractionType type) {
		if (this.CurrentAttraction != type) {
			if (this.lure != null && this.lure.StrikingFish == this)
				this.lure.StrikingFish = null;
			this.IsBiting = false;
			this.biteTimeElapsed = 0;

			// The interest timer and sonar effect start only when going from None to Interest, not
			// when falling back from Strike.
			if (type == LureBehavior.AttractionType.Interest && this.CurrentAttraction == LureBehavior.AttractionType.None) {
				this.Decorations.DoEchoTheDolphinSonar(this);

				this.interestTimeRemaining = interestDuration;
			} else if (type == LureBehavior.AttractionType.Strike) {
				// Strike claims the lure as its striking fish; the claim is cleared on the next
				// state change.
				this.lure.StrikingFish = this;
				this.Decorations.DoDartEffect(this);
			}

			this.CurrentAttraction = type;

			NotificationCenter.DefaultCenter.PostNotification(
				FishChangedAttractionStateNotification, 
				this, 
				new Dictionary<string, object>() { { FishChangedAttractionStateKey, this.CurrentAttraction } });
		}
	}
}
