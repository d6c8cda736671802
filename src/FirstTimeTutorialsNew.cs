/*
 * Scripts the first fishing tutorial one phase at a time. The SwitchedToPhase, Jigged and
 * SetFightingPosition overrides react to phase changes, jigs and fight drags, and Update polls the
 * current phase every frame. Private counters and flags (SuccessfulCasts, JigCount, ReadyToHook
 * and the QTE flags) carry progress between these entry points, so the same phase can act
 * differently on a later visit. The player makes three practice casts at hotspots taken from
 * PracticeHotspotTargets. The first two are forced to miss and reset to casting, and the third is
 * forced onto a hotspot and leads to jigging, hooking, reeling with a boost circle, netting and
 * the closing messages. Dialog completion callbacks re-enable input and start the next step.
 */
using Rebar.Ui;
using UnityEngine;

public class FirstTimeTutorialsNew : TutorialsController.AbstractTutorialsDisplayer
{
	/// <summary>
	/// Cast-area indices used in order for casts 0, 1 and 2. SuccessfulCasts indexes this array, so
	/// it needs at least SuccessfulCastsBeforeJigging entries.
	/// </summary>
	private static readonly int[] PracticeHotspotTargets = { 3, 1, 2 };
    /// <summary>
    /// Only the cast that brings SuccessfulCasts to this value goes on to jigging. Earlier casts
    /// are reset to the cast phase.
    /// </summary>
    private const int SuccessfulCastsBeforeJigging = 3;
    /// <summary>
    /// On this jig, input is disabled and the attraction dialogs play, after which the hook
    /// countdown starts.
    /// </summary>
    private const int JigCountBeforeAttractive = 9;

    public Animator Animator;

    public GameObject JiggingArrows;
    public GameObject HotspotPointer;
    
    // Finger stuff.
    public TutorialFinger FingerPointer;
    
    // Cast stuff.
    private bool WelcomeShown;
    private bool DraggedOnce;
    private bool DraggedToHotspot;
    
    // Jigging stuff.
    private bool CanPullDown;
    
    private bool _pullingDown;
    /// <summary>
    /// The setter calls Animator.SetBool only when the value changes, so Update can assign it every
    /// frame without repeated animator calls. Reeling and QTESucceeded follow the same pattern.
    /// </summary>
    private bool PullingDown
    {
        get { return _pullingDown; }
        set
        {
            if (_pullingDown != value)
            {
                Animator.SetBool("PullingDown", _pullingDown = value);
            }
        }
    }
    
    private int JigCount;
    private int SuccessfulCasts;
    private bool TriggerHook;
    /// <summary>
    /// Set after the attraction dialogs finish. From then on, each re-entry into jigging counts as
    /// a failed hook attempt.
    /// </summary>
    private bool ReadyToHook;
    /// <summary>
    /// Seconds left before TriggerHook is set. Update counts it down while in jigging.
    /// </summary>
    private float ReadyToHookTime;
    private int FailedHookAttempts;
    
    // QTE/Landing stuff.
    private bool _reeling;
    private bool Reeling
    {
        get { return _reeling; }
        set
        {
            if (_reeling != value)
            {
                Animator.SetBool("Reeling", _reeling = value);
            }
        }
    }

    /// <summary>
    /// True while Time.timeScale is held at 0 for the boost circle.
    /// </summary>
    private bool QTEActive;
    private bool _qteSucceeded;
    private bool QTESucceeded
    {
        get { return _qteSucceeded; }
        set
        {
            if (_qteSucceeded != value)
            {
                Animator.SetBool("QTESucceeded", _qteSucceeded = value);
            }
        }
    }

    /// <summary>
    /// Captured in ShowJigging. Update pulls the lure back toward the first position on the
    /// horizontal plane and pins the population area's center to the second.
    /// </summary>
    private Vector3 lureInitialPosition, fishAreaInitialPosition;
    
    /// <summary>
    /// Makes the hotspot at index active and moves the visible marker to that area's center.
    /// </summary>
    private void SwitchToHotspot(int index)
    {
        LakeController lc = Lake;
        lc.LakeCastArea.SetActiveHotspot(index, true);
        lc.ActiveHotspotMarker.transform.position = lc.LakeCastArea.GetAreaCenter(index);
    }

    public void HookedShown()
    {
        GUSDialog.MakeGUSSay(TutorialScript.Instance["TOUCH_AND_HOLD"]);
        FingerPointer.StartFighting(Lake);
    }

    public void StartedReeling() {
        UserFunnel.ActivateFunnelEvent(UserFunnelEvent.TouchReel);
        GUSDialog.MakeGUSSay(TutorialScript.Instance["PULL_TO_REEL"]);
    }

    /// <summary>
    /// Until this runs, SetFightingPosition zeroes every fight drag.
    /// </summary>
    public void PullDownShown()
    {
        CanPullDown = true;
    }

    /// <summary>
    /// Assumes the current phase is a FightingPhase; the cast throws otherwise.
    /// </summary>
    private void DoTriggerQTE() {
        ((FightingPhase)CurrentPhase).QTEStart();
        GUSDialog.MakeGUSSay(TutorialScript.Instance["BOOST_CIRCLE"]);
    }

    public void ShowFindicatorNote()
    {
        GUSDialog.MakeGUSSay(TutorialScript.Instance["FINDICATOR_NOTE"]);
    }

    public override void SwitchedToPhase(GenericPhase phase)
    {
        LakeController lc = Lake;
        
        CastLinePhase castPhase = phase as CastLinePhase;
        BeforeJiggingPhase beforeJigging = phase as BeforeJiggingPhase;
        JiggingPhase jigPhase = phase as JiggingPhase;
        HookPhase hookPhase = phase as HookPhase;
        FightingPhase fightingPhase = phase as FightingPhase;
        NetPhase netPhase = phase as NetPhase;
        FishCaughtPhase fcPhase = phase as FishCaughtPhase;
        WelcomePhase welcomePhase = phase as WelcomePhase;
        
        // Set on every switch, so leaving the fight clears the flag.
        Animator.SetBool("Fighting", fightingPhase != null);

        if (welcomePhase != null)
        {
            LakeCastArea lca = Lake.LakeCastArea;
            // Aims the cast target straight ahead of the cast area at MaxDistance *
            // MinSecretHotspotDistance, then resets to the first phase.
            lca.SetCastTarget(lca.transform.position + lca.transform.rotation * Vector3.forward * (lca.MaxDistance * lca.MinSecretHotspotDistance), 100);
            lc.ResetToFirstPhase();
        }
        else if (castPhase != null)
        {
            if (!(WelcomeShown))
            {
                ShowWelcomeMessage(castPhase);
            }
            else
            {
                ShowCasting(castPhase);
            }
        }
        else if (beforeJigging != null)
        {
            CastResult castRes = beforeJigging.Lure.CastResult;
            // SuccessfulCasts is only incremented on entering jigging, so with the constant at 3
            // this is true for the third cast (counter 2). That cast becomes a Normal hotspot
            // result whose distance runs from the cast target to the area's origin.
            if (SuccessfulCasts >= SuccessfulCastsBeforeJigging-1) {
                // On our last successful cast, always land a nice fish.
                float dist = Vector3.Distance(lc.LakeCastArea.CastTarget, lc.LakeCastArea.transform.position);
                beforeJigging.Lure.CastResult = new CastResult(castRes.Location, 1f, 1, 1, HotspotType.Normal, dist);
            }
            else {
                // For earlier casts the dialog is cleared and the result becomes a None hotspot
                // with value 0 and the original distance.
                GUSDialog.MakeGUSSay();
                beforeJigging.Lure.CastResult = new CastResult(castRes.Location, 0f, 1, 1, HotspotType.None, castRes.Distance);
            }
            HotspotPointer.gameObject.SetActive(false);
        }
        else if (jigPhase != null)
        {
            // Re-entering jigging after ReadyToHook means the previous hook attempt failed.
            if (ReadyToHook)
            {
                // Start jigging up and down until the hook triggers.
                Display(JiggingArrows, 0.25f, 0);
                SwipeLeft();

                FailedHookAttempts++;
                ReadyToHookTime = 3f;
                // Tests the low two bits, so the reminder plays on attempts 3, 7, 11 and so on.
                if ((FailedHookAttempts & 3) == 3)
                {
                    GUSDialog.MakeGUSSay(TutorialScript.Instance["HOOK_REMINDER"], 0.25f);
                }
            }
            else
            {
                // Casts are counted when jigging begins, not when the line is thrown.
                ++SuccessfulCasts;
                if (SuccessfulCasts >= SuccessfulCastsBeforeJigging) {
            		// Only the third cast shows CASTING_SPEED with input off. Its callback either
            		// ends the tutorial or re-enables input and starts the swipe loop. Later
            		// re-entries just show the arrows again.
            		if (SuccessfulCasts == SuccessfulCastsBeforeJigging) {
                        UserFunnel.ActivateFunnelEvent(UserFunnelEvent.Cast3);
                        jigPhase.InputDisabled = true;
                        
                        GUSDialog.MakeGUSSay(TutorialScript.Instance["CASTING_SPEED"], 0.25f, GUSFlags.ExplicitNonModal, delegate() {
                            if (((TutorialGame)Controller.Lake.Game).QuitAfterCasting) {
                                Controller.Lake.EndTutorial();
                            }
                            else {
                            UserFunnel.ActivateFunnelEvent(UserFunnelEvent.CastingSpeed);
                            Display(JiggingArrows, 0.25f, 0f);
                            Animator.SetBool("PracticeCastShown", true);
                            jigPhase.InputDisabled = false;
                            GUSDialog.MakeGUSSay(TutorialScript.Instance["SWIPE_TO_ATTRACT"], 0.5f);
            				SwipeLeft();
                            }
                        });
            		}
                    else {
                        Display(JiggingArrows, 0.25f, 0f);
                    }
                    // Runs on each jigging entry from the third cast onward. It hides the
                    // attraction pattern and, through ShowJigging, resets JigCount and recaptures
                    // positions.
                    jigPhase.AttractionPattern = JiggingPhase.AttractionPatternDisplayType.None;
                    ShowJigging(jigPhase);
            	}
                else {
            		// The first two casts return straight to casting, where ShowCasting picks the
            		// next practice hotspot. Counter 1 and 2 map to the matching funnel events.
            		lc.ResetToFirstPhase(GameFishingEndReason.ResetAfterCast, null);
                    UserFunnel.ActivateFunnelEvent(
                        (SuccessfulCasts == 1) ? UserFunnelEvent.SuccessfulCast1 : UserFunnelEvent.SuccessfulCast2
                    );
            	}
            }
        }
        else if (hookPhase != null)
        {
            UserFunnel.ActivateFunnelEvent(UserFunnelEvent.FishAttackLure);
            GUSDialog.MakeGUSSay();
            // Clearing TriggerHook makes Update set the attraction radius back to 0 on the next
            // jigging visit.
            TriggerHook = false;
            FingerPointer.SwipeUpFast();
        }
        else if (fightingPhase != null)
        {
            UserFunnel.ActivateFunnelEvent(UserFunnelEvent.HookFish1);
            FingerPointer.Hide();
            GUSDialog.MakeGUSSay(TutorialScript.Instance["HOOKED"]);
        }
        else if (netPhase != null)
        {
            UserFunnel.ActivateFunnelEvent(UserFunnelEvent.FishCaught);
            FingerPointer.Hide();
            GUSDialog.MakeGUSSay();
        }
        else if (fcPhase != null)
        {
            MessageQueue.GameMessages.QueueGUSAlert(TutorialScript.Instance["FISH_CAUGHT"], 1f, GUSFlags.ExplicitNonModal);
            // The second alert's callback marks the fishing tutorial as seen and advances the
            // FishCaughtPhase.
            MessageQueue.GameMessages.QueueGUSAlert(TutorialScript.Instance["PRO_ANGLER"], 0, GUSFlags.ExplicitNonModal, delegate(MessageQueue.MessageResult result) {
        		UserFunnel.ActivateFunnelEvent(UserFunnelEvent.ProAngler);
        		Lake.SaveGame.Tutorials.SetHasSeenTutorial(Tutorial.Fishing, true);
            	((FishCaughtPhase)CurrentPhase).PressedNext();
            });
        }
    }

    private void SwipeLeft()
    {
        // SwipeLeft, SwipeRight and SwipeDown each pass the next one as the completion callback,
        // looping left, right, down, left. The last two points are swapped between left and right
        // and run downward for SwipeDown.
        FingerPointer.ShowSwipe(4, 4, 0.25f, 0f, 0.5f, SwipeRight, new Vector2(0.66f, 0.4f), new Vector2(0.33f, 0.4f));
    }
    
    private void SwipeRight()
    {
        FingerPointer.ShowSwipe(4, 4, 0.25f, 0f, 0.5f, SwipeDown, new Vector2(0.33f, 0.4f), new Vector2(0.66f, 0.4f));
    }

    private void SwipeDown()
    {
        FingerPointer.ShowSwipe(4, 4, 0.25f, 0f, 0.5f, SwipeLeft, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.3f));
    }

    private void ShowWelcomeMessage(CastLinePhase castPhase) {
        castPhase.InputDisabled = true;
        // Shortens the first practice area to half its distance and the second to three quarters.
        // The third is unchanged.
        Lake.LakeCastArea.CastAreas[PracticeHotspotTargets[0]].Distance *= 0.5f;
        Lake.LakeCastArea.CastAreas[PracticeHotspotTargets[1]].Distance *= 0.75f;
        FingerPointer.transform.SetParent(null, false);
        // WelcomeShown and input are only restored once the welcome dialog finishes.
        GUSDialog.MakeGUSSay(TutorialScript.Instance["WELCOME"], 1f, GUSFlags.None, delegate() {
            WelcomeShown = true;
			castPhase.InputDisabled = false;
        	ShowCasting(castPhase);
        });
    }
    
    private void ShowCasting(CastLinePhase castPhase) {
        // Guards the PracticeHotspotTargets index once the practice casts are done.
        if (SuccessfulCasts < SuccessfulCastsBeforeJigging) {
        	SwitchToHotspot(PracticeHotspotTargets[SuccessfulCasts]);
        }
        
        HotspotPointer.transform.SetParent(Lake.AboveWaterContainer.transform, false);
        HotspotPointer.transform.position = Lake.LakeCastArea.GetAreaCenter(Lake.LakeCastArea.ActiveHotspot);
        HotspotPointer.transform.localScale = Vector3.one;
        HotspotPointer.SetActive(true);

        // Cleared so Update's edge detection fires again when the reticle reaches the new hotspot.
        DraggedToHotspot = false;
        switch (SuccessfulCasts)
        {
            case 0:
                GUSDialog.MakeGUSSay(TutorialScript.Instance["DRAG_TO_HOTSPOT_1"], 2f, GUSFlags.BottomRight | GUSFlags.NoBackground);
                break;
            case 1:
                // On the second cast the drag prompt waits for SWIPE_RESPONSE to finish. The
                // return skips the immediate ShowDragToHotspot call below.
                GUSDialog.MakeGUSSay(TutorialScript.Instance["SWIPE_RESPONSE"], 0, GUSFlags.None, delegate() {
                    GUSDialog.MakeGUSSay(TutorialScript.Instance["DRAG_TO_HOTSPOT_2"], 0f, GUSFlags.BottomRight | GUSFlags.NoBackground);
                    ShowDragToHotspot(castPhase);
                });
                return;
            case 2:
                GUSDialog.MakeGUSSay(TutorialScript.Instance["DRAG_TO_HOTSPOT_3"], 0.25f, GUSFlags.BottomRight | GUSFlags.NoBackground);
                break;
        }
        
        ShowDragToHotspot(castPhase);
    }

    private void ShowDragToHotspot(CastLinePhase castPhase)
    {
    	FingerPointer.Initialize(Lake.Camera2D);
        FingerPointer.ShowDragToTarget(castPhase.TargetingReticle.ViewportPointer, HotspotPointer.transform, castPhase.ReticleOffsetFromTouch);
    }
    
    private void ShowJigging(JiggingPhase jigPhase)
    {
        JigCount = 0;
        // Doubles the multiplier each time ShowJigging runs.
        jigPhase.Lure.JigScaleMultiplier *= 2f;
		lureInitialPosition = jigPhase.Lure.transform.position;
        fishAreaInitialPosition = Lake.LakeCastArea.PopulationArea.Center;
    }
    
    public override void Jigged()
    {
        JigCount++;

        // Jig 1 fires a funnel event and jig 4 clears the dialog. Jig 9 hides the arrows, disables
        // input and chains two dialogs, then arms ReadyToHook with a 2 second countdown and
        // re-enables input.
        if (JigCount == 1) {
            UserFunnel.ActivateFunnelEvent(UserFunnelEvent.SwipeToJig);
        }
        else if (JigCount == 4) {
            GUSDialog.MakeGUSSay();
        }
        
        else if (JigCount == JigCountBeforeAttractive)
        {
		    Hide(JiggingArrows, 0.25f, false);
            ((InputPhase)CurrentPhase).InputDisabled = true;
            FingerPointer.Hide();
            GUSDialog.MakeGUSSay(TutorialScript.Instance["FISH_GET_ATTRACTED"], 0.25f, GUSFlags.ExplicitNonModal, delegate() {
                UserFunnel.ActivateFunnelEvent(UserFunnelEvent.FishGetAttracted);
        	GUSDialog.MakeGUSSay(TutorialScript.Instance["SWIPE_TO_HOOK"], 0.25f, GUSFlags.ExplicitNonModal, delegate() {
                UserFunnel.ActivateFunnelEvent(UserFunnelEvent.PlayerReadyToHook);
                    Display(JiggingArrows);
                    SwipeLeft();
                        ReadyToHook = true;
                        ReadyToHookTime = 2f;
                        ((InputPhase)CurrentPhase).InputDisabled = false;
                });
            });
        }
    }

    public override Vector3 SetFightingPosition(Vector3 deltaPos)
    {
        // Before PullDownShown, both axes are zeroed. After it, PullingDown follows whether |y|
        // reaches the dead zone, and x stays locked until the boost circle is active or has
        // succeeded.
        if (!CanPullDown)
        {
            deltaPos.x = 0;
            deltaPos.y = 0;
        }
        else
        {
            FightingPhase fight = (FightingPhase)CurrentPhase;
            
            PullingDown = Mathf.Abs(deltaPos.y) >= fight.RadialDeadZone;
            
            if(!QTESucceeded && !QTEActive)
            {
                deltaPos.x = 0;
            }
        }
        return deltaPos;
    }

    private void Update()
    {
        GenericPhase cp = CurrentPhase;
        
        if (cp is CastLinePhase)
        {
            CastLinePhase castPhase = (CastLinePhase)cp;

            // DragTarget fires once, on the first frame the reticle is dragged.
            if (!DraggedOnce && castPhase.DraggingReticle) {
                UserFunnel.ActivateFunnelEvent(UserFunnelEvent.DragTarget);
            	DraggedOnce = true;
        	}
            
            bool inHotspot = castPhase.ReticleInHotspot(0.5f);
            
            // DraggedToHotspot flips only when the hotspot test changes, so the sound, dialog and
            // funnel event fire once per entry. Leaving the hotspot restores the drag prompt.
            if(DraggedToHotspot != inHotspot) {
                DraggedToHotspot = !DraggedToHotspot;
                
                if (DraggedToHotspot) {
                    SoundManager.PlaySound(SoundEffect.QTESuccess);
                    // The key suffix is the cast number, 1 to 3.
                    GUSDialog.MakeGUSSay(TutorialScript.Instance["SWIPE_TO_CAST_" + (SuccessfulCasts+1)], 0.25f, GUSFlags.NoBackground);

                    HotspotPointer.GetComponentInChildren<ParticleSystem>().Play();
                    castPhase.DraggingReticle = false;
                    FingerPointer.SwipeUpSlowRepeat();
                    // Offsets the enum by 2 per cast: cast 0 gives DragTarget1Success, cast 1
                    // gives +2, cast 2 gives +4.
                    UserFunnel.ActivateFunnelEvent(UserFunnelEvent.DragTarget1Success + SuccessfulCasts*2);
                }
                else {
                    GUSDialog.MakeGUSSay();
                    FingerPointer.ShowDragToTarget(castPhase.TargetingReticle.ViewportPointer, HotspotPointer.transform, castPhase.ReticleOffsetFromTouch);
                }
            }
            
            // On the first cast, dragging stays off once the hotspot is reached.
            if (DraggedToHotspot && SuccessfulCasts == 0)
            {
                castPhase.DraggingReticle = false;
            }
        }
        else if (cp is BeforeJiggingPhase)
        {
            FingerPointer.Hide();
            // For casts that will be reset (counter 0 or 1), the water transition is disabled.
            if (SuccessfulCasts < SuccessfulCastsBeforeJigging - 1) {
                Lake.WaterTransition.enabled = false;
            }
        }
        else if (cp is JiggingPhase)
        {
            JiggingPhase jigPhase = (JiggingPhase)cp;

			// MoveTowards moves at most Time.deltaTime units, so the lure drifts back at up to 1
			// unit per second. Zeroing y keeps the movement horizontal.
			Vector3 lureMove = Vector3.MoveTowards(jigPhase.Lure.transform.position, lureInitialPosition, Time.deltaTime) - jigPhase.Lure.transform.position;
			lureMove.y = 0;
			jigPhase.Lure.TranslateWithoutLooking(lureMove);
            Lake.LakeCastArea.PopulationArea.Center = fishAreaInitialPosition;
            
            if (ReadyToHookTime > 0)
            {
                ReadyToHookTime -= Time.deltaTime;
                if(ReadyToHookTime <= 0f)
                {
                    TriggerHook = true;
                }
            }
            // Radius 10 once the countdown has expired, otherwise 0.
            cp.Lure.AttractionRadius = TriggerHook ? 10 : 0;
        }
        else if (CurrentPhase is FightingPhase)
        {
            FightingPhase phase = (FightingPhase)CurrentPhase;
            phase.HookedFish.SqrJumpStartDistance = 0f;
            
            Reeling = Lake.Ring.Input.Touching;

            if(!QTESucceeded) {
                if(!phase.HookedFish.ForceFishWinning) {
                    // While the boost circle has not succeeded and the fish is not forced to win,
                    // the fight is reset whenever the lure comes within sqrt(232) ≈ 15.2 units of
                    // the boat.
                    float sqrDist = (phase.HookedFish.LureAttatch.position - Lake.Boat.transform.position).sqrMagnitude;
                    if(sqrDist < 232f) {
                        phase.HookedFish.ResetFishFight();
                    }
                }

                // Time is frozen when the shadow ring is in place and restored when it leaves. A
                // success then sets QTESucceeded, which frees x in SetFightingPosition and enables
                // CanDart.
                if (!QTEActive && Lake.Ring.QTEShadowRingInPlace) {
                    Time.timeScale = 0;
                    QTEActive = true;
                }
                else if (QTEActive && !Lake.Ring.QTEShadowRingInPlace) {
                    Time.timeScale = 1;
                    QTEActive = false;
                    
                    if (Lake.Ring.LastQTESuccess) {
                        QTESucceeded = true;
                        UserFunnel.ActivateFunnelEvent(UserFunnelEvent.BoostCircleSuccess);
                        GUSDialog.MakeGUSSay(TutorialScript.Instance["BOOST_CIRCLE_SUCCESS"]);
                    }
                }
    		}
        }
    }

    public override bool CanCast {
        // Uses a 1f hotspot test, while Update's feedback uses 0.5f.
        get { return CurrentPhase is CastLinePhase && ((CastLinePhase)CurrentPhase).ReticleInHotspot(1f); }
    }

    public override bool CanDart {
        get { return QTESucceeded; }
    }
}
