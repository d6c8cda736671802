/*
 * Drives a tutorial across a fishing session by reacting to each phase change that the parent
 * controller forwards. On the first cast it queues three challenge messages and keeps casting
 * input off until the last one closes. On the first jig it stops time for an advice message, then
 * loops an on-screen left/right pattern alongside a swiping finger. Notification observers,
 * registered for each jigging phase, count completed and failed patterns, and Update holds the
 * lure and fish area in place until two patterns are complete. Every phase switch first hides the
 * finger, cancels pending Invoke calls and drops observers, so nothing from the previous phase
 * keeps running.
 */
using UnityEngine;
using Rebar.Ui;
using Rebar.Util;

public class SecondTimeTutorials : TutorialsController.AbstractTutorialsDisplayer
{
    public GameObject JigPattern;
    public GameObject Left, Right;

    public TutorialFinger FingerPointer;

    /// <summary>
    /// One-shot flags: the challenge messages and the jig advice play only the first time their
    /// phase is entered on this instance.
    /// </summary>
    bool ChallengeShown, PatternShown;
    /// <summary>
    /// PatternsCompleted is never reset, so completions add up across jigging phases;
    /// PatternsFailed restarts at zero on each jigging phase.
    /// </summary>
    int PatternsCompleted = 0, PatternsFailed = 0;
    /// <summary>
    /// Time.time of the last failure that was counted, used to ignore bursts of failure
    /// notifications.
    /// </summary>
    float LastFailTime = 0;

    const int PatternsBeforeFight = 2;

    /// <summary>
    /// Captured when the jig advice closes; Update pulls the lure back toward the first and pins
    /// the fish area to the second.
    /// </summary>
    Vector3 lureInitialPosition, fishAreaInitialPosition;

	const string FIRST_CHALLENGE = "Your first challenge: {0}";
	const int FailedAttemptsBeforeMessage = 5;
	const float TimeBetweenCountedFails = 0.75f;
	
	private void OnDestroy()
	{
		// Observers added in SwitchedToPhase would otherwise stay registered with the shared
		// notification center after this object is gone.
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

    // Use this for initialization
    void Start()
    {
        // Detaching with worldPositionStays false makes the finger's local transform its world
        // transform, so it no longer follows this object.
        FingerPointer.gameObject.transform.SetParent(null, false);
        FingerPointer.Hide();

    }

    public override void SwitchedToPhase(GenericPhase phase)
    {
        FingerPointer.Hide();
        // Stops a pending ShowJigPattern scheduled in an earlier jigging phase.
        CancelInvoke();
        NotificationCenter.DefaultCenter.RemoveObserver(this);

        if (phase is CastLinePhase)
        {
            if (!ChallengeShown)
            {
                UserFunnel.ActivateFunnelEvent(UserFunnelEvent.WelcomeToExcelsior);
                FingerPointer.Initialize(Lake.Camera2D);
                ChallengeShown = true;

                var castPhase = (CastLinePhase)phase;
                // Input stays off until the third queued message's callback turns it back on, so
                // all three are shown before the player can cast.
                castPhase.InputDisabled = true;

                MessageQueue.GameMessages.QueueGUSAlert(TutorialScript.Instance["COMPLETE_CHALLENGES"], 0, GUSFlags.ExplicitNonModal, (MessageQueue.MessageResult result) =>
                {
                    UserFunnel.ActivateFunnelEvent(UserFunnelEvent.CompleteChallenges);
                });


                MessageQueue.GameMessages.QueueAlert(string.Format(FIRST_CHALLENGE, ((TutorialGame)Lake.Game).CurrentChallenge.GetGoalText(Lake.SaveGame)), "Challenges", (result) =>
                {
                    UserFunnel.ActivateFunnelEvent(UserFunnelEvent.ChallengeMessage);
                });

                MessageQueue.GameMessages.QueueGUSAlert(TutorialScript.Instance["HOTSPOT_REMINDER"], 0, GUSFlags.ExplicitNonModal, (result) =>
                {
                    UserFunnel.ActivateFunnelEvent(UserFunnelEvent.HotspotReminder);
					castPhase.InputDisabled = false;
                });

            }
			else if (GUSDialog.ActiveMessage == TutorialScript.Instance["ADJUST_SWIPE_SPEED"])
			{
				// On later casts, clears the swipe-speed hint if JigPatternFailed left it on
				// screen.
				GUSDialog.MakeGUSSay(null, 0);
			}
        }

        else if (phase is BeforeJiggingPhase)
        {
            UserFunnel.ActivateFunnelEvent(UserFunnelEvent.Cast4);
        }
        else if (phase is JiggingPhase)
        {
            NotificationCenter.DefaultCenter.AddObserver(JigPatternCompleted, "JigPatternFinishedNotification");
            NotificationCenter.DefaultCenter.AddObserver(JigPatternFailed, "JigPatternFailedNotification");

            PatternsFailed = 0;

            if (!PatternShown)
            {
                // Time stays stopped while the advice is up and is resumed in its callback.
                phase.StopTime();

                MessageQueue.GameMessages.QueueGUSAlert(TutorialScript.Instance["JIG_PATTERN_ADVICE"], 0, GUSFlags.None, (MessageQueue.MessageResult result) =>
                {
                    phase.ResumeTime();
                    lureInitialPosition = phase.Lure.transform.position;
                    fishAreaInitialPosition = Lake.LakeCastArea.PopulationArea.Center;

                    PatternShown = true;

                    // The pattern's elements are joined with "..." for the spoken text; a pattern
                    // of two entries A and B reads "A...B".
                    var pattern = phase.Lure.ReferenceLure.Pattern;
                    var strings = new string[pattern.Length];

                    var ph = (phase as JiggingPhase);
                    ph.UnlockCurrentLurePattern();

                    for (int i = 0; i < pattern.Length; i++)
                        strings[i] = pattern[i].ToString();

                    var patternString = string.Join("...", strings);
                    GUSDialog.MakeGUSSay(TutorialScript.Instance["JIG_PATTERN_DISPLAY"].Format(patternString), 0, GUSFlags.None, null);
                    // Starts the looping demonstration after 1 second; later jigging phases skip
                    // the advice and come straight to the Invoke below.
                    Invoke("ShowJigPattern", 1);
                });
            }
            else
                Invoke("ShowJigPattern", 1);
        }

        else if (phase is HookPhase)
        {
            FingerPointer.SwipeUpFast();
            GUSDialog.MakeGUSSay(null, 0);
        }

        else if (phase is FightingPhase)
        {
            UserFunnel.ActivateFunnelEvent(UserFunnelEvent.HookFish2);
            FingerPointer.StartFighting(Lake);
        }

        else if (phase is NetPhase)
            UserFunnel.ActivateFunnelEvent(UserFunnelEvent.NiceCatch);
    }

    /// <summary>
    /// The finger's onFinish calls this method again, so the demonstration loops until Hide stops
    /// the finger's coroutines on the next phase switch. Display returns null for an already active
    /// panel, so later passes don't fade it in again.
    /// </summary>
    void ShowJigPattern()
    {
        Display(JigPattern, 0.25f);

        // Clearing old actions keeps a previous pass's highlight sequence from overlapping the new
        // one.
        JigPattern.GetActionRunner().RemoveAllActions();
        Left.SetActive(false);
        Right.SetActive(false);

        // Highlights alternate Left, Right, Left, Right, with a 0.25 s step before the first and
        // 0.45 s steps after it, and both end hidden.
        JigPattern.AddAction(new RunnableAction(() => ShowLeft(), 0.25f)
                   + new RunnableAction(() => ShowRight(), 0.45f)
                   + new RunnableAction(() => ShowLeft(), 0.45f)
                   + new RunnableAction(() => ShowRight(), 0.45f)
                   + new RunnableAction(() => 
                   {
                       Right.SetActive(false);
                   }, 0.45f));


        var left = new Vector2(0.33f, 0.4f);
        var right = new Vector2(0.66f, 0.4f);

        // Five viewport points at 0.4 of screen height give four swipes, right to left and back,
        // each 0.25 s, with 0.2 s between them and a 1 s wait at the end.
        FingerPointer.ShowSwipe(4, 4, 0.25f, 0.2f, 1, ShowJigPattern, right, left, right, left, right);
    }

    void ShowLeft() { Left.SetActive(true); Right.SetActive(false); }
    void ShowRight() { Left.SetActive(false); Right.SetActive(true); }

    void JigPatternFailed(Notification note)
    {
        // Failures within 0.75 s of the last counted one are ignored. Failures at 10.0, 10.5 and
        // 11.0 count the first and the third, because 10.0 < 11.0 − 0.75 but not 10.0 < 10.5 −
        // 0.75.
        if (LastFailTime < Time.time - TimeBetweenCountedFails)
        {
            LastFailTime = Time.time;
            PatternsFailed++;

            // The equality test makes the hint appear once, on the fifth counted failure, until a
            // completion resets the count.
            if (PatternsFailed == FailedAttemptsBeforeMessage)
                GUSDialog.MakeGUSSay(TutorialScript.Instance["ADJUST_SWIPE_SPEED"], 0);
        }
    }

    void JigPatternCompleted(Notification note)
    {
        PatternsCompleted++;

        // A completion after the hint clears it and restarts failure counting; in that case the
        // StartReeling branch is skipped, even when the completion count has been reached.
        if (PatternsFailed >= FailedAttemptsBeforeMessage)
        {
            GUSDialog.MakeGUSSay(null, 0);
            PatternsFailed = 0;
        }

        else if (PatternsCompleted >= PatternsBeforeFight)
        {
            UserFunnel.ActivateFunnelEvent(UserFunnelEvent.StartReeling);
            GUSDialog.MakeGUSSay(null, 0);
        }
    }

    // Update is called once per frame
    void Update()
    {
        var jp = CurrentPhase as JiggingPhase;

        // Until two patterns are done, fish cannot be drawn in: attraction is zeroed, the lure is
        // pulled back toward its start at 1 unit per second, and the fish area is reset every
        // frame.
        if (jp != null && PatternsCompleted < PatternsBeforeFight)
        {
            jp.Lure.AttractionRadius = 0;
            var deltaPos = (Vector3.MoveTowards(jp.Lure.transform.position,  lureInitialPosition,
                                                Time.deltaTime)) - jp.Lure.transform.position;
            // Only the horizontal position is corrected; the lure's height is left as it is.
            deltaPos.y = 0;
            jp.Lure.TranslateWithoutLooking(deltaPos);

            Lake.LakeCastArea.PopulationArea.Center = fishAreaInitialPosition;
        }
    }
}
