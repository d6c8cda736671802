/*
 * Handles aiming and casting. A touch that starts on the targeting reticle drags it across the
 * water plane, panning the camera near the screen edges. Any other touch is treated as a flick,
 * whose speed and angle become a CastResult. A valid flick disables this phase and plays the
 * fisherman's cast. When that cast calls back, the lure is spawned and arced to the landing point,
 * the fish area is moved around it and populated, fishing starts, and the phase switches to
 * BeforeJiggingPhase. SelectedEquipment must run first, because flicks are refused until the rod
 * and lure prefabs exist and the tutorials allow casting.
 */
using UnityEngine;
using System;
using Rebar.Ui;
using Rebar;
using System.Collections.Generic;

public class CastLinePhase : InputPhase
{
    /// <summary>
    /// Total width in degrees of accepted flick directions, centred on zero; with 90, only angles
    /// from -45 to 45 pass GetCastResult.
    /// </summary>
    public float FlickAreaAngleSpread = 90.0f;
    public float FlickMinDistance = 0.1f;
    /// <summary>
    /// Bounds handed to CheckFlicked; the normalized speed it reports is multiplied by the rod's
    /// maximum distance to get the cast distance.
    /// </summary>
    public float FlickMaxDistance = 0.75f;
    public float FingerTrailDurationOnCast = 0.75f;
    /// <summary>
    /// Tested against the offset between the raised touch and the reticle, not against the touch
    /// itself; the touch grabs the reticle when that offset lies inside this rect.
    /// </summary>
    public Rect ViewportReticleTouchArea;
    [Range(0.01f, 0.49f)]
    public float EdgePanStart = 0.3f;
    [Range(0f, 0.1f)]
    public float EdgePanBuffer = 0.08f;
    public float CastHeight = 10;
    [Range(0f, 0.5f)]
    public float ReticleOffsetFromTouch = 0.05f;

    /// <summary>
    /// Offset from reticle to touch at grab time, so the reticle keeps its place relative to the
    /// finger while dragged.
    /// </summary>
    private Vector2 ReticleDragOffset;

    /// <summary>
    /// Remembers that the touch began on the reticle, because OnEndInput clears DraggingReticle
    /// before Update looks for a flick.
    /// </summary>
    private bool WasDraggingReticle = false;
    private bool CanCast = false;

    /// <summary>
    /// Horizontal plane at height zero, used as the water surface for reticle raycasts.
    /// </summary>
    private Plane waterSurface = new Plane(Vector3.up, 0);

    private float Pan;
    /// <summary>
    /// Pan angle at the moment the finger entered an edge zone; zero means not yet captured, so
    /// panning interpolates from where it started.
    /// </summary>
    private float StartPanAngle = 0;

    private Lure ChosenLure;
    private Rod ChosenRod;
    private GameObject LurePrefab;
    private FishPopulator Populator;
    private TrailRenderer Trail;


    public TargetingReticle TargetingReticle { get; private set; }
    public bool DraggingReticle { get; set;  }

    public bool IsInputEnded()
    {
        return this.InputEnded;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        this.Lake.DisableHUD();

        // The reticle is destroyed in OnDisable, so each enable creates a fresh one.
        if (!this.TargetingReticle)
        {
            TargetingReticle = GameObject.Instantiate(this.Lake.TargetingReticle).GetComponent<TargetingReticle>();
            TargetingReticle.Initialize(this.Lake, ReticleOffsetFromTouch);
        }

        this.TargetingReticle.transform.position = this.Lake.LakeCastArea.CastTarget;

        this.Lake.Findicator.SetShowFishNotLure(false);
        this.Lake.Findicator.gameObject.SetActive(true);
        this.Lake.Findicator.ReticlePosition.gameObject.SetActive(true);
        this.Lake.Findicator.Fish.gameObject.SetActive(false);
        this.Lake.Findicator.Line.gameObject.SetActive(false);

        Vector3 boatToTarget = this.Lake.Boat.transform.position - this.Lake.LakeCastArea.CastTarget;
        boatToTarget.y = 0;
        this.Lake.Findicator.SetMaxDistance(this.Lake.LakeCastArea.MaxDistance);
        this.Lake.Findicator.SetReticlePosition(boatToTarget.magnitude);
        this.Lake.Status.SetResetButtonToGear();
        this.Lake.Status.CurrentFish = null;

        this.Lake.WaterTransition.enabled = true;

        this.Lake.Findicator.AccuracyDisplayer.gameObject.SetActive(true);
        this.Lake.Findicator.AccuracyDisplayer.SetCastArea(this.Lake.LakeCastArea);

        // A lure from the previous cast is destroyed and its fish cleared before a new populator
        // is made for this cast.
        if (this.Lure)
        {
            Destroy(this.Lure.gameObject);
        }

        this.DepopulateLake();

        Populator = new FishPopulator(this.Lake.Game);

        ((StaticCameraController)this.CameraController).Orbit = this.Lake.Fisherman.CameraPivot;
    }

    public void DepopulateLake()
    {
        // Remove any still hanging about.
        foreach (Transform child in this.Lake.LakeCastArea.PopulationArea.transform)
        {
            if (child.GetComponent<FishFightBehavior>())
            {
                Destroy(child.gameObject);
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        this.CancelInvoke();

        if (this.TargetingReticle)
        {
            Destroy(this.TargetingReticle.gameObject);
        }
    }

    /// <summary>
    /// Loads the selected lure and rod prefabs through callbacks. Until those callbacks run,
    /// LurePrefab and the fisherman's rod stay null, and OnBeginInput refuses flicks. The lure
    /// preview instance is destroyed after 0.1 seconds. The current target is passed back to
    /// SetCastTarget together with the new rod's maximum distance.
    /// </summary>
    public void SelectedEquipment()
    {
        this.ChosenLure = this.Lake.Game.Player.SelectedLure;
        this.ChosenRod = this.Lake.Game.Player.SelectedRod;

        this.Lake.Findicator.AccuracyDisplayer.SetRod(this.ChosenRod);

        ChosenLure.LoadPrefab(delegate(GameObject loadedObject)
        {
            this.LurePrefab = loadedObject;
            GameObject prefabPreview = Instantiate(this.LurePrefab);
            Destroy(prefabPreview, 0.1f);
        });

        ChosenRod.LoadPrefab(delegate(GameObject loadedObject)
        {
            this.Lake.Fisherman.Rod = Instantiate(loadedObject).GetComponent<RodBehavior>();
            this.Lake.FishingLine.Rod = this.Lake.Fisherman.Rod.Nub;
        });

        this.Lake.LakeCastArea.SetCastTarget(this.Lake.LakeCastArea.CastTarget, ChosenRod.MaxDistance);
    }

    /// <summary>
    /// The multiplier scales the active hotspot's radius; the rod's own radius multiplier is passed
    /// on separately.
    /// </summary>
    public bool ReticleInHotspot(float hotspotRadiusCheckMultiplier = 1f)
    {
        int hotspot = this.Lake.LakeCastArea.ActiveHotspot;
        float radius = this.Lake.LakeCastArea.GetHotSpotRadius(hotspot);
        Vector3 spotCenter = this.Lake.LakeCastArea.GetAreaCenter(hotspot);
        return LakeCastArea.InHotspot(Lake.LakeCastArea.CastTarget, spotCenter, radius * hotspotRadiusCheckMultiplier, ChosenRod.HotspotRadiusMultiplier);
    }

    public void SnapToHotspot()
    {
        TargetingReticle.transform.position = Lake.LakeCastArea.GetAreaCenter(Lake.LakeCastArea.ActiveHotspot);
    }

    protected override void OnBeginInput()
    {
        // Touches are ignored while any message queue is active, and CanCast keeps its previous
        // value.
        if (MessageQueue.ActiveQueue != null)
        {
            return;
        }

        Vector2 reticleViewportPosition = this.Lake.Camera3D.WorldToViewportPoint(this.TargetingReticle.transform.position);
        Vector2 revealPosition = this.Lake.Camera3D.ScreenToViewportPoint(Input.mousePosition);
        revealPosition.y = revealPosition.y + ReticleOffsetFromTouch; // So the user can see what they're aiming at.
        // Worked example, in viewport units: a reticle at (0.5, 0.4) and a touch at (0.52, 0.38)
        // with an offset of 0.05 give (0.02, 0.03). The touch grabs the reticle if
        // ViewportReticleTouchArea contains that point.
        ReticleDragOffset = revealPosition - reticleViewportPosition;

        DraggingReticle = ViewportReticleTouchArea.Contains(ReticleDragOffset);
        WasDraggingReticle = DraggingReticle;

        CanCast = true;

        // Not grabbing reticle.
        if (!DraggingReticle)
        {
            // A flick can start only when the rod and lure prefabs have loaded and the tutorials
            // allow casting.
            if (this.Lake.Fisherman.Rod == null || this.LurePrefab == null || !this.Lake.Tutorials.CanCast)
            {
                CanCast = false;
                return;
            }
        }

        if (!DraggingReticle)
        {
            // For a flick, the fisherman winds up. The swipe trail is created once, reused, and
            // moved to the touch in 2D camera world space.
            this.Lake.Fisherman.SwingBackToCast();

            if (!Trail)
            {
                this.Trail = GameObject.Instantiate(this.Lake.SwipeTrailRenderer).GetComponent<TrailRenderer>();
            }

            Vector3 startPoint = this.Lake.Camera2D.ScreenToWorldPoint(Input.mousePosition);
            startPoint.z = 0f;
            Trail.transform.position = startPoint;
        }
    }

    protected override void OnEndInput()
    {
        // Every release of a touch that did not grab the reticle calls ChangeMind, whether or not
        // a cast follows in Update.
        if (!DraggingReticle)
        {
            this.Lake.Fisherman.ChangeMind();
        }

        DraggingReticle = false;
    }

    protected override void Update()
    {
        base.Update();

        // Fling if not holding reticle.
        if (CanCast && !DraggingReticle && !this.WasDraggingReticle && this.InputEnded)
        {
            if (Trail)
            {
                // The trail is set to destroy itself once finished, even if the flick gives no
                // cast.
                Trail.autodestruct = true;
            }

            CastResult result = this.GetCastResult();
            if (result != null)
            {
                // Disabling the phase stops further Update calls, so the cast fires once. The lure
                // spawns and the phase switches only from the fisherman's cast callback.
                this.enabled = false;
                this.Lake.WaterTransition.enabled = false;
                float anglePercent = this.Lake.LakeCastArea.GetAnglePercent(result.Location);

                if (Trail)
                {
                    this.UpdateTrail(result);
                    this.Trail.time = this.FingerTrailDurationOnCast;
                }

                this.Lake.Fisherman.Cast(anglePercent, delegate
                {
                    this.CastLure(result);
                    this.SwitchToPhase<BeforeJiggingPhase>();
                });
            }
        }

        // While the finger is held, a grabbed reticle follows it; otherwise the trail follows it
        // and is tinted from the cast the flick would produce so far.
        if (this.InputActive)
        {
            if (DraggingReticle)
            {
                this.UpdateReticle();
            }
            else if (this.Trail != null)
            {
                this.UpdateTrail(this.GetCastResult());
            }
        }
    }

    public void ResetPan()
    {
        this.StartPanAngle = 0;
        this.Pan = 0;
        ((StaticCameraController)this.CameraController).Pan = 0;
    }

    /// <summary>
    /// Raycasts the raised touch to the water plane and pans the camera when the finger is in a
    /// side zone. It then moves the cast target and reticle to the hit point and updates the
    /// indicator's distance. A ray that misses the water changes nothing.
    /// </summary>
    private void UpdateReticle()
    {
        float hit;
        Vector2 revealPosition = (Vector2)this.CurrentPosition - ReticleDragOffset;
        revealPosition.y = revealPosition.y + ReticleOffsetFromTouch; // So the user can see what they're aiming at.
        Ray touchToWater = this.Lake.Camera3D.ViewportPointToRay(revealPosition);
        if (waterSurface.Raycast(touchToWater, out hit))
        {
            // Pan if dragging to side of screen.
            bool changedRay = true;
            float maxPanAngle = this.Lake.LakeCastArea.PanAngleSpread;
            if (this.CurrentPosition.x < this.EdgePanStart)
            {
                // A start pan of exactly zero looks the same as one not yet captured, so it is
                // read again on the next frame.
                if (this.StartPanAngle == 0)
                {
                    this.StartPanAngle = this.Pan;
                }

                // Worked example: with EdgePanStart 0.3, EdgePanBuffer 0.08, PanAngleSpread 30 and
                // a start pan of 0, a finger at x 0.19 is halfway through the zone. That gives
                // Lerp(-30, 0, 0.5) = -15. Min stops the pan from easing back while the finger
                // stays in the zone.
                this.Pan = Mathf.Min(this.Pan, Mathf.Lerp(-maxPanAngle, this.StartPanAngle, Mathf.InverseLerp(this.EdgePanBuffer, this.EdgePanStart, this.CurrentPosition.x)));
            }
            else if (this.CurrentPosition.x > 1f - this.EdgePanStart)
            {
                if (this.StartPanAngle == 0)
                {
                    this.StartPanAngle = this.Pan;
                }

                // Mirror of the left side: the pan moves toward +PanAngleSpread, and Max keeps it
                // from easing back.
                this.Pan = Mathf.Max(this.Pan, Mathf.Lerp(this.StartPanAngle, maxPanAngle, Mathf.InverseLerp(1f - this.EdgePanStart, 1f - this.EdgePanBuffer, this.CurrentPosition.x)));
            }
            else
            {
                changedRay = false;
                this.StartPanAngle = 0;
            }

            ((StaticCameraController)this.CameraController).Pan = this.Pan;

            if (changedRay)
            {
                // After a pan the ray is rebuilt from the same viewport point, and the target
                // moves only if that ray still hits the water; without a pan the earlier hit
                // distance is used.
                touchToWater = this.Lake.Camera3D.ViewportPointToRay(revealPosition);
            }

            if (!changedRay || waterSurface.Raycast(touchToWater, out hit))
            {
                Vector3 targetPosition = touchToWater.GetPoint(hit);
                this.Lake.LakeCastArea.SetCastTarget(targetPosition, ChosenRod.MaxDistance);
                this.TargetingReticle.transform.position = this.Lake.LakeCastArea.CastTarget;

                // Update findicator display.
                Vector3 boatToTarget = this.Lake.Boat.transform.position - this.Lake.LakeCastArea.CastTarget;
                boatToTarget.y = 0;
                this.Lake.Findicator.SetReticlePosition(boatToTarget.magnitude);
            }
        }
    }

    /// <summary>
    /// Positions are viewport coordinates, which the edge-pan thresholds and ReticleDragOffset are
    /// measured in.
    /// </summary>
    protected override bool UseViewportCoordinates
    {
        get { return true; }
    }

    private void UpdateTrail(CastResult currentResult)
    {
        if (currentResult != null)
        {
            Vector3 midPoint = this.Lake.Camera2D.ScreenToWorldPoint(Input.mousePosition);
            midPoint.z = 0f;
            this.Trail.transform.position = midPoint;
            Color trailColor;
            // Tint priority: any angle inaccuracy gives a red-leaning orange, then speed accuracy
            // below 1 gives yellow and above 1 gives red, and an exact cast gives green. A null
            // result leaves the trail untouched.
            if (currentResult.AngleAccuracy != 1)
            {
                trailColor = Color.Lerp(Color.yellow, Color.red, .8f);
            }
            else if (currentResult.SpeedAccuracy < 1)
            {
                trailColor = Color.yellow;
            }
            else if (currentResult.SpeedAccuracy > 1)
            {
                trailColor = Color.red;
            }
            else
            {
                trailColor = Color.green;
            }

            this.Trail.material.SetColor("_TintColor", trailColor);
        }
    }

    /// <summary>
    /// Worked example: with the default spread of 90, a flick angle of 30 is within ±45 and
    /// normalizes to 30 / 45 ≈ 0.67. A normalized speed of 0.5 with a rod MaxDistance of 40 asks
    /// the cast area for a 20-unit cast. Flicks that CheckFlicked rejects return null.
    /// </summary>
    private CastResult GetCastResult()
    {
        float normalizedSpeed;
        if (this.CheckFlicked(this.FlickMinDistance, this.FlickMaxDistance, out normalizedSpeed))
        {
            float angle = this.GetCurrentAngle();

            // Check if out of range.
            if (Mathf.DeltaAngle(-FlickAreaAngleSpread / 2, angle) < 0 ||
                Mathf.DeltaAngle(FlickAreaAngleSpread / 2, angle) > 0)
            {
                return null;
            }

            // Valid cast.
            float actualDistance = normalizedSpeed * this.ChosenRod.MaxDistance;
            float range = FlickAreaAngleSpread / 2;
            float normalizedAngle = angle / range;

            return this.Lake.LakeCastArea.GetCastResult(normalizedAngle, actualDistance, ChosenRod.TargetRadius, ChosenRod.AngleRange, ChosenRod.AccuracyModifier, ChosenRod.HotspotRadiusMultiplier);
        }

        return null;
    }

    /// <summary>
    /// Runs from the fisherman's cast callback and relies on LurePrefab, the rod's Nub and
    /// Populator set up earlier.
    /// </summary>
    private void CastLure(CastResult castResult)
    {
        GameObject lureObject = GameObject.Instantiate(this.LurePrefab);

        // Calculate tween points.
        Vector3 startTween = this.Lake.Fisherman.Rod.Nub.position;
        Vector3 endTween = castResult.Location;
        Vector3 middleTween = (endTween + startTween) / 2;
        // Normal and SmartZone hotspots arc to a fixed height of 16. Otherwise the peak varies
        // ±15% around CastHeight with speed accuracy: an accuracy of 1 gives an offset of 0.5 and
        // exactly CastHeight, which is 10 by default. Lerp clamps, so an accuracy of 2 or more
        // caps the peak at 11.5.
        float heightOffset = castResult.SpeedAccuracy / 2;
        if (castResult.Hotspot == HotspotType.Normal || castResult.Hotspot == HotspotType.SmartZone)
        {
            middleTween.y = 16f;
        }
        else
        {
            middleTween.y = Mathf.Lerp(CastHeight * 0.85f, CastHeight * 1.15f, heightOffset);
        }

        lureObject.transform.position = startTween;
        lureObject.transform.LookAt(endTween);

        // Setup fish notifications.
        Vector3 hotspotTarget = castResult.Hotspot != HotspotType.None ? castResult.Location : Lake.LakeCastArea.CastTarget;
        Vector3 boatToTarget = this.Lake.Boat.transform.position - hotspotTarget;
        boatToTarget.y = 0;
        this.Lake.Findicator.SetFishPosition(0, 0);

        // Setup lure.
        LureBehavior lure = lureObject.GetComponent<LureBehavior>();
        lure.OriginalLure = this.ChosenLure;
        lure.CurrentGame = this.Lake.Game;
        lure.ReferenceLakeStatusTime = this.Lake.Game.ReferenceTime;
        this.Lake.Game.Player.FinalLure = this.ChosenLure;

        // Setup line.
        this.Lake.FishingLine.AttatchedTo = lure.transform;
        if (this.Lake.WaterTransition.DepthOfField)
        {
            this.Lake.WaterTransition.DepthOfField.focalTransform = lure.transform; // Make lure in focus, while background and rod isn't.
        }

        lure.AttachedLine = this.Lake.FishingLine;
        lure.CastResult = castResult;
        this.Lake.FishingLine.Cast(castResult);

        // Handle all the fishy things.
        // NOTE: FishSchoolers listen for this message and update their positions.
        base.BroadcastMessage("LureCreated", lure);

        // Setup lake.
        FishPopulationArea lake = this.Lake.LakeCastArea.PopulationArea;
        // Pushes the population area's centre half its depth beyond the landing point, away from
        // the boat, and keeps its height. Example: boat at the origin, landing at (0, 0, 20) and
        // Size.z of 10 put it at z 25.
        Vector3 lakePositionAcrossLure = castResult.Location + (castResult.Location - this.Lake.Boat.transform.position).normalized * (lake.Size.z / 2);
        lakePositionAcrossLure.y = lake.transform.position.y;
        lake.transform.position = lakePositionAcrossLure;
        // If the area's top lies deeper than the lure's buoyant depth, its Center becomes (0, 1,
        // 0); otherwise it is zero.
        if (lakePositionAcrossLure.y + (lake.Size.y / 2) < -ChosenLure.BuoyantDepth)
        {
            lake.Center = new Vector3(0, 1f, 0);
        }
        else
        {
            lake.Center = Vector3.zero;
        }

        lake.SetCastResult(castResult);

        // Fish are created for this cast result and placed in the area. Then every receiver in the
        // area is given the lure and the lake.
        List<FishSpawnProperties> population = Populator.CreatePopulation(castResult);
        Populator.PopulateLake(lake, population);

        lake.BroadcastMessage("SetActiveLure", lure, SendMessageOptions.DontRequireReceiver);
        lake.BroadcastMessage("SetLake", this.Lake, SendMessageOptions.DontRequireReceiver);

        // Animate movement.
        var animDuration = UnityEngine.Mathf.Lerp(0.75f, 1.75f, castResult.Distance / this.Lake.LakeCastArea.MaxDistance);
        DurationAction moveAmount = new MoveAction(lureObject.transform, animDuration, startTween, middleTween, endTween, false);
        var endPosition = endTween;
        endPosition.y = -ChosenLure.BuoyantDepth;
        moveAmount += new MoveAction(lureObject.transform, 0.25f, endTween, endPosition, false);
        lureObject.AddAction(moveAmount, false);

        // Start fishing.
        this.Lake.Game.StartFishing(castResult);
    }

    /// <summary>
    /// While this phase is active, Reset returns to equipment selection.
    /// </summary>
    void Reset()
    {
        if (this.enabled)
        {
            this.SwitchToPhase<ChooseEquipmentPhase>();
        }
    }
}
