/*
 * Runs the screen shown after a catch. SetFish sets up the banners and the challenge or objective
 * panel and builds one composite animation: a measurement bar, the fish scaling and moving into
 * place, an optional new-record banner, challenge progress, a completion notification and then a
 * queued message sequence. StartAnimateMeasurement starts that stored animation. The message
 * sequence ends with continue buttons, an ended-challenge dialog or nothing, depending on the game
 * type. KeepFish and ReleaseFish handle the player's choice. DoPressNext waits for any open static
 * dialog or overlay before it sends "PressedNext". Observers registered in OnEnable keep the
 * release-reward text current, and OnDisable removes them and clears the fish.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Ui;
using System;
using Rebar.Saving;
using Rebar.Config;
using Rebar.Util;

public class FishCaughtController : MonoBehaviour 
{
    public const string AnimationCompleteNotification = "FishCaughtAnimationComplete";
    private const string WeightFormat = "{0:0.00}";
    private const string LengthFormat = "{0:0}";

    public LakeController Lake;

    // Catch banner
    public Text FishNameText;
    public Text LegendaryFishTitleText;
    public Text LegendaryFishNameText;
    public GameObject NormalCatchBanner;
    public GameObject LegendaryCatchBanner;

    // Challenge Progress 
    public Text ChallengeTitle;
    public Text ChallengeText;
    public Image ChallengeProgressBar;
    public Text TimerText;
    public Image TimerClock;
    public GameObject Timer;

    public Text ReleaseAwardText;
    public Text KeepAwardSizeText;

    private DurationAction DoMeasurement;
    public MeasurementBar Measurement;
    
    public GameObject UnderHUD;
    public GameObject ObjectiveDisplay;

    public GameObject ContinueButtons;

    public Button KeepButton;
    public Button ReleaseButton;

    /// <summary>
    /// A null Fish means the catch has already been dealt with, and Keep or Release go straight to
    /// DoPressNext.
    /// </summary>
    private FishEntry Fish;

    void OnEnable()
    {
        Lake.EnableHUD();

        ContinueButtons.SetActive(false);

        // Any change to level or currency can change the throwback award, so the release text is
        // refreshed. RemoveObserver(this) in OnDisable drops all of these subscriptions.
        NotificationCenter.DefaultCenter.AddObserver(this.PayoutMayHaveChanged, "levelChanged");
        NotificationCenter.DefaultCenter.AddObserver(this.PayoutMayHaveChanged, "CurrencyGained");
        NotificationCenter.DefaultCenter.AddObserver(this.PayoutMayHaveChanged, "CurrencySpent");

        NotificationCenter.DefaultCenter.AddObserver(this.SlotFilled, "DailyCatchSlotFilled");
    }

    void OnDisable()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
        this.Fish = null;
        if (this.Lake)
        {
            this.Lake.DisableHUD();
        }
    }

    public void SetFish(GameObject fishGO, FishEntry fish, Lure lureFound, String name)
    {
        this.Fish = fish;
        TutorialGame tg = this.Lake.Game as TutorialGame;
        // Only the first tutorial step counts as the tutorial here. It hides the banners and HUD
        // and later gets no follow-up action.
        bool inTutorial = tg != null && tg.TutorialIndex == 0;

        if (inTutorial)
        {
            this.NormalCatchBanner.SetActive(false);
            this.LegendaryCatchBanner.SetActive(false);
            this.ObjectiveDisplay.SetActive(false);
            this.UnderHUD.SetActive(false);
        }
        else
        {
            this.FishNameText.text = name;
            this.LegendaryFishTitleText.text = "You caught the legendary " + fish.ReferenceFish.Name;
            this.LegendaryFishNameText.text = name;

            this.NormalCatchBanner.SetActive(!fish.IsLegendary);
            this.LegendaryCatchBanner.SetActive(fish.IsLegendary);
        }

        // Null when this lake has no record for the species. The check before the new-record step
        // treats that as a new record.
        FishEntry prevFish = Lake.Game.SaveGame.GameData.Fish.GetRecordsForLake(Lake.Game.Lake, fish.ReferenceFish);
        this.Measurement.Initialize(fish, prevFish);

        // Clears any actions still pending on this object before the new animation is built.
        this.GetActionRunner().RemoveAllActions();

        this.GetComponent<ShareController>().SetFish(fish);

        // Start the measure bar full into danger zone and slide down to the position
        DurationAction animation = this.Measurement.CreateBarAnimation(new[]{new float[]{0, 0.9f, 0.95f, 1.0f}});

        // The clamp range depends on the level. The default is 0 to 1.5, Medium 0 to 0.5, Large 0
        // to 0.9, Monster 1 to 1.5 and Legendary 1.15 to 1.5. For example, a Large fish with a
        // factor of 1.2 uses 0.9.
        float minScaleFactor = 0;
        float maxScaleFactor = 1.5f;
        switch (fish.Size.FishLevel)
        {
            case FishSize.Level.Medium:
                maxScaleFactor = 0.5f;
                break;
            case FishSize.Level.Large:
                maxScaleFactor = 0.9f;
                break;
            case FishSize.Level.Monster:
                minScaleFactor = 1;
                break;
            case FishSize.Level.Legendary:
                minScaleFactor = 1.15f;
                break;
        }
        float sf = Mathf.Clamp(fish.ReferenceFish.ScaleFactor[fish], minScaleFactor, maxScaleFactor);

        // Animate the fish's scale and position so they are standing up
        DurationAction moveAndScale = new ScaleAction(fishGO.transform, 1, Vector3.one * sf);

        // The bounds come from the first child Renderer and are scaled about their centre.
        // moveAmount is how far the bottom edge shifts.
        Bounds origBounds = fishGO.GetComponentInChildren<Renderer>().bounds;
        Bounds scaledBounds = origBounds;
        scaledBounds.extents *= sf;
        float moveAmount = scaledBounds.min.y - origBounds.min.y;
        // When shrinking, for example with extents.y 1 and sf 0.5, the bottom rises by 0.5 and the
        // fish moves down 0.5. When growing with sf 2, the bottom drops by 1 and the fish moves
        // down 0.5, half that drop.
        Vector3 moveAmountVector = moveAmount > 0 ? Vector3.down * moveAmount : Vector3.up * moveAmount / 2;

        moveAndScale &= new MoveAction(fishGO.transform, 1, fishGO.transform.position + moveAmountVector);
        moveAndScale = moveAndScale.EaseOut();
        animation &= moveAndScale;

        // A strictly larger size than the stored record triggers the new-record step.
        if (prevFish == null || fish.Size.CompareTo(prevFish.Size) > 0)
        {
            animation += new RunnableAction(() => 
                {
                    // Add the new record
                    this.Measurement.MakeCurrentNewRecord();

                    // Trigger showing the banner
                    this.GetComponent<Animator>().SetTrigger("ShowNewRecord");
                });
        }

        // Notify that we are complete
        animation += new RunnableAction(this.AnimationComplete);

        // The follow-up is chosen as follows. The tutorial gets none. A tournament shows its
        // objective and the game timer, then the continue buttons. A solo game with a finished
        // challenge shows the ended-challenge dialog. Any other case shows the continue buttons.
        Action afterMessages;
        if (inTutorial)
        {
            afterMessages = null;
        }
        else if (this.Lake.Game is TournamentGame)
        {
            afterMessages = this.ShowContinueButtons;

            this.ChallengeTitle.text = "Objective";
            this.ChallengeText.text = ((TournamentGame)this.Lake.Game).Tournament.Condition;
            this.ChallengeProgressBar.fillAmount = 0;

            // The timer's total is elapsed plus remaining game time.
            this.SetTimer(this.Lake.Game.TimeElapsed, this.Lake.Game.TimeElapsed + this.Lake.Game.TimeRemaining);
        }
        else if (SetupChallenge(ref animation))
        {
            afterMessages = this.DisplayEndedChallenge;
        }
        else
        {
            afterMessages = this.ShowContinueButtons;
        }

        // The message sequence is queued only when the animation reaches this step.
        animation += new RunnableAction(() => this.QueueMessageSequence(lureFound, name, afterMessages), 1);

        // The animation is stored, not started. StartAnimateMeasurement runs it.
        this.DoMeasurement = animation;

        // Levels not listed here leave KeepAwardSizeText unchanged from its previous value.
        switch (fish.Size.FishLevel)
        {
            case FishSize.Level.Medium:
                this.KeepAwardSizeText.text = "Reward: Med";
                break;
            case FishSize.Level.Large:
                this.KeepAwardSizeText.text = "Reward: Lg";
                break;
            case FishSize.Level.Monster:
                this.KeepAwardSizeText.text = "Reward: XL";
                break;
            case FishSize.Level.Legendary:
                this.KeepAwardSizeText.text = "Reward: XXL";
                break;
            default:
                break;
        }

        // Fills the release-reward text once for the new fish. Later refreshes come from the
        // notifications.
        PayoutMayHaveChanged(null);
    }

    private void PayoutMayHaveChanged(Notification note)
    {
        if (this.Fish == null)
        {
            this.ReleaseAwardText.text = string.Empty;
        }
        else
        {
            // The text is empty when there is no fish or no award for throwing it back.
            AwardData ad = this.Lake.SaveGame.DailyCatch.GetAwardForImmediateThrowback(this.Fish);
            if (ad != null)
            {
                this.ReleaseAwardText.text = ad.GetList(separator: " ");
            }
            else
            {
                this.ReleaseAwardText.text = string.Empty;
            }
        }
    }

    void AnimationComplete()
    {
        NotificationCenter.DefaultCenter.PostNotification(FishCaughtController.AnimationCompleteNotification, this);
    }

    /// <summary>
    /// Animate the measurement bar.
    /// This should be triggered after the fish fly's into the screen
    /// </summary>
	public void StartAnimateMeasurement () 
	{
        this.AddAction(this.DoMeasurement);
	}

    /// <summary>
    /// Returns true only when a challenge has just finished. When the caught fish counts toward the
    /// challenge, the progress-bar fill and a sound are joined to the passed animation.
    /// </summary>
    bool SetupChallenge(ref DurationAction action )
    {
        SoloGame thisGame = (SoloGame)this.Lake.Game;
        ChallengeData finishedChallenge = thisGame.FinishedChallenge;

        this.ChallengeText.transform.parent.gameObject.SetActive(true);

        float challengePercent;
        SoundEffect? completeSound = null;

        if (finishedChallenge != null)
        {
            this.ChallengeTitle.text = finishedChallenge.Title;
            bool completed = finishedChallenge.IsCompletedSuccessfully(thisGame.SaveGame);

            this.ChallengeText.text = completed ? "Challenge Complete" : "Challenge Failed";
            completeSound = completed ? SoundEffect.ChallengeComplete : SoundEffect.ChallengeFailed;
            
            // totalNeeded is floored at 1. A completed bar starts one step short of full and fills
            // to 1. For example, a total of 5 starts at 0.8. A failed bar starts at 0 and targets
            // 0.
            int totalNeeded = thisGame.CurrentChallenge.Challenge.DisplayTotal;
            if (totalNeeded <= 0)
            {
                totalNeeded = 1;
            }
            float priorCount = completed ? (totalNeeded - 1) : 0;
            challengePercent = completed ? 1 : 0 ;
            
            this.ChallengeProgressBar.fillAmount = priorCount / totalNeeded;
            this.SetTimer(finishedChallenge.ElapsedTime, finishedChallenge.Challenge.TimeAllowed);
        }
        else
        {
            ChallengeData challenge = thisGame.CurrentChallenge;
            this.ChallengeTitle.text = challenge.Title;

            bool counted = thisGame.LastFishCaughtCountsTowardChallenge;

            // If the fish does not count, the goal text is shown. If it does, the remaining text
            // is shown.
            this.ChallengeText.text = !counted
                ? challenge.Challenge.GetGoalText(null, thisGame.SaveGame)
                : challenge.GetRemainingText(thisGame.SaveGame);

            this.SetTimer(challenge.ElapsedTime, challenge.Challenge.TimeAllowed);

            float? value = challenge.Challenge.GetCurrentDisplayValue(challenge, thisGame.SaveGame);
            int totalNeeded = challenge.Challenge.DisplayTotal;
            if (totalNeeded > 0)
            {
                challengePercent = value.Value / totalNeeded;
                // When counted, the bar starts one unit below the current value and animates up to
                // it. For example, value 3 of 5 starts at 0.4 and fills to 0.6. With no display
                // total, the value is used directly as a fraction clamped to 0 to 1.
                this.ChallengeProgressBar.fillAmount = (value.Value - (counted ? 1 : 0)) / totalNeeded;
            }
            else
            {
                challengePercent = Mathf.Clamp01(value.Value);
                this.ChallengeProgressBar.fillAmount = Mathf.Clamp01(value.Value);
            }
        }

        if (thisGame.LastFishCaughtCountsTowardChallenge)
        {
            // The generic portion sound is used only when no complete or failed sound was set.
            completeSound = completeSound == null ? SoundEffect.ChallengePortionComplete : completeSound;
            action &= new ImageFillAction(this.ChallengeProgressBar, 0.5f, challengePercent).EaseOut();
        }

        if (completeSound != null)
        {
            action &= new PlaySoundEffectAction(completeSound.Value);
        }

        return finishedChallenge != null;
    }

    void SetTimer(float elapsed, float total)
    {
        // The timer is hidden when there is no time limit. Elapsed time is capped at the total.
        // For example, with a total of 300 and 75 elapsed, it shows "03:45" and a fill of 0.75.
        // Only the minutes and seconds components are shown.
        if (total > 0)
        {
            this.Timer.SetActive(true);

            if (elapsed > total)
                elapsed = total;

            TimeSpan timeRemaining = TimeSpan.FromSeconds(total - elapsed);

            this.TimerText.text = timeRemaining.Minutes.ToString("00") + ":" + timeRemaining.Seconds.ToString("00");
            this.TimerClock.fillAmount = (total - elapsed)/total;
        }
        else
        {
            this.Timer.SetActive(false);
        }
    }

    private void DisplayEndedChallenge()
    {
        SoloGame thisGame = (SoloGame)this.Lake.Game;
        ChallengeData challengeData = thisGame.FinishedChallenge;
        // The finished challenge is read before it is consumed, so the dialog still has its data.
        thisGame.ConsumeFinishedChallenge();

        string dialogTitle;
        bool complete = challengeData.IsCompletedSuccessfully(thisGame.SaveGame);

        if (complete)
        {
            dialogTitle = "Challenge Complete!";
        }
        else
        {
            dialogTitle = "Challenge Failed";
        }

        // A first challenge is one where the claim-dialog tutorial is still unseen. Its funnel
        // events fire, and its dialog gets no claim button.
        bool firstChallenge = !thisGame.SaveGame.Tutorials.HasSeenTutorial(Tutorial.ClaimDialog);

        if (firstChallenge)
        {
            UserFunnel.ActivateFunnelEvent(UserFunnelEvent.ChallengeComplete);
        }

        bool showButtonToOpenClaimDialog = complete && !firstChallenge;

        MessageQueue.GameMessages.QueueMessage(
            new PrefabDialogMessage("CompletedChallengeDialog", (createdObj) =>
            {
                Dialog dlg = createdObj.GetComponent<Dialog>();
                dlg.Title.text = dialogTitle;
                dlg.MessageBox.text = challengeData.Challenge.Name;

                if (!showButtonToOpenClaimDialog)
                {
                    // Removes the first button, the one that opens the claim dialog, for failed or
                    // first challenges.
                    UnityEngine.Object.Destroy(dlg.Buttons[0].gameObject);
                }
            }), (result) =>
            {
                if (firstChallenge)
                {
                    UserFunnel.ActivateFunnelEvent(UserFunnelEvent.FinishedFirstChallenge);
                }

                // OK opens the claim dialog for this lake.
                if (result.Result == DialogResult.OK)
                {
                    ClaimDialog.Show(this.Lake);
                }
            });

        // In a tutorial game, an invisible message is queued behind the dialog and advances via
        // DoPressNext. Otherwise, the continue buttons appear at once, without waiting for the
        // dialog.
        if (thisGame is TutorialGame)
        {
            MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(0), 
                r =>
                {
                    this.DoPressNext();
                });
        }
        else
        {
            this.ShowContinueButtons();
        }
    }

    private void ShowContinueButtons()
    {
        ContinueButtons.SetActive(true);
        this.Lake.SaveGame.Tutorials.Step( TutorialStep.FishCaught, this.Lake );
    }

    void QueueMessageSequence(Lure lureFound, string fishName, Action runAfter)
    {
        // If we found a lure then display a dialog when the measure animation is over
        if (lureFound != null)
        {
            // The queue order is the lure dialog, then the invisible message whose callback shows
            // the great-catch alert and the level-up check, then runAfter.
            MessageQueue.GameMessages.QueueMessage( new PrefabDialogMessage("LureWonDialog", (go) => { go.GetComponent<LureWonDialog>().Initialize(lureFound); }));
        }

        // The message queue does not handle immediately showing a new message properly because it waits until next Update,
        // so we queue in an empty message that will allow it to show the lure dialog first.
        MessageQueue.GameMessages.QueueMessage( new InvisibleActionMessage(0), delegate(MessageQueue.MessageResult result)
        {
            if (this.Lake.Game.LastFishWasGreatCatch)
            {
                MessageQueue.GameMessages.QueueAlert("This " + fishName + " made it onto the weekly leaderboard, and you gained some <color=white>~</color>. Congrats!", "Great Catch!", null, "Awesome");
            }

            LevelUpController.DisplayIfNecessary(this.Lake.SaveGame, (ignore) =>
            {
                if (runAfter != null)
                {
                    runAfter();
                }
            });
        });
    }

    /// <summary>
    /// Called by button presses from the action menu.
    /// </summary>
    public void ReleaseFish()
    {
        this.Lake.SaveGame.Tutorials.Step( TutorialStep.FishReleased, this.Lake );
        
        if (this.Fish == null)
        {
            DoPressNext();
        }
        else
        {
            // Large fish and above need a Yes/No confirmation before their award is claimed.
            if (this.Fish.Size.FishLevel >= FishSize.Level.Large)
            {
                MessageQueue.GameMessages.QueueMessage(
                    string.Format("Are you sure you want to release this {0} {1}?", this.Fish.Size.FishLevel, this.Fish.ReferenceFish.Name),
                    "Confirm Release",
                    delegate(MessageQueue.MessageResult result)
                                                       {
                                                           if (result.Result == DialogResult.OK)
                                                           {
                                                               this.AwardAndRelease();
                                                           }
                                                       },
                    "Yes", "No");
            }
            else
            {
                AwardAndRelease();
            }
        }
    }

    void AwardAndRelease()
    {
        // Claims the throwback award and advances. Fish is left set here.
        this.Lake.SaveGame.DailyCatch.ClaimAwardForImmediateThrowback(this.Fish);
        this.Lake.Input.SendMessage("PressedNext");
    }

    /// <summary>
    /// Called by button presses from the action menu.
    /// </summary>
    public void KeepFish()
    {
        this.Lake.SaveGame.Tutorials.Step( TutorialStep.FishKept, this.Lake );

        if (this.Fish == null)
        {
            DoPressNext();
            return;
        }

        // When any slot accepts the fish, nothing else happens here.
        if (this.Lake.SaveGame.DailyCatch.SaveFishForLaterRedemptionInAnySlot(this.Fish, this.Lake.Game))
        {
            return;
        }
        else 
        {
            // Open a dialog for the player to choose where to put the fish.
            ClaimDialog.ShowDailyCatch(this.Lake, toPlace: this.Fish);

            bool availabelToUnlock = false;
            bool ready = false;

            // Scans the six slots. A locked slot whose store item is unlocked and not hidden marks
            // a slot that can be unlocked. An unlocked slot whose fish has a redemption percent of
            // at least 1 marks a fish as ready.
            for (int i = 0; i < 6; i++)
            {
                if (this.Lake.SaveGame.DailyCatch.GetSlotStatus(i) == DailyCatchManager.SlotStatus.Locked)
                {

                    InventoryItem invItem = this.Lake.SaveGame.DailyCatch.GetInventoryItemForSlot(i);
                    if (invItem == null)
                    {
                        
                        continue;
                    }
                    else
                    {
                        StoreItem si = invItem.GetStoreItem(this.Lake.SaveGame);

                        if (si != null && si.GetUnlocked(this.Lake.SaveGame) && !si.GetHidden(this.Lake.SaveGame))
                        {
                            availabelToUnlock = true;
                        }
                    }
                }
                else 
                {
                    //this mess finds and checks the redemption percent of every slot in daily catch...
                    if (this.Lake.SaveGame.DailyCatch.GetCurrentRedemptionPercent(
                        this.Lake.SaveGame.DailyCatch.GetFishInSlot(i))
                        >= 1)
                    {
                        ready = true;
                    }
                }
            }

            string gusEntry;

            // A ready fish takes priority over an unlockable slot when the alert text is picked.
            if (ready)
            {
                gusEntry = "DAILY_CATCH_FULL_FISH_READY";
            }
            else 
            {
                if (availabelToUnlock)
                {
                    gusEntry = "DAILY_CATCH_FULL_FISH_NOT_READY_UNLOCKABLE";
                }
                else 
                {
                    gusEntry = "DAILY_CATCH_FULL_FISH_NOT_READY";
                }
            }
            MessageQueue.GameMessages.QueueGUSAlert(TutorialScript.Instance[gusEntry]);
        }        
    }

    /// <summary>
    /// Called when a daily catch slot was filled from another dialog
    /// </summary>
    /// <param name='notification'></param>
    void SlotFilled(Notification notification)
    {
        // The fish counts as handled, and DoPressNext is invoked by name 0.1 s later.
        this.Fish = null;
        this.Invoke("DoPressNext", 0.1f);
    }

    void DoPressNext()
    {
        // The old observer is dropped first, so repeated calls do not stack duplicates. While a
        // static dialog is open, its hiding re-enters through SlotFilled, which retries 0.1 s
        // later.
        NotificationCenter.DefaultCenter.RemoveObserver(this, "StaticDialogHidden");
        if (StaticDialog.ActiveStaticDialog)
        {
            NotificationCenter.DefaultCenter.AddObserver(this.SlotFilled, "StaticDialogHidden");
        }
        else if (Overlay.ActiveOverlay.Owner is OverlaySceneController)
        {
            // If the active overlay is owned by an OverlaySceneController, the retry waits until
            // that overlay is dismissed.
            Overlay.ActiveOverlay.AddOnDismissOverlayCallback((owner) => { this.SlotFilled(null); });
        }
        else if (this.enabled)
        {
            this.Lake.Input.SendMessage("PressedNext");
        }
    }
}
