/*
 * Runs the tournament progress screen. On enable it reads the delegate's TournamentGame, sets the
 * countdown, objective and buttons, and fills a reusable list of fish rows. Button handlers add
 * time through a rewarded video, submit the score (through a contact dialog first if the
 * tournament asks for one), forfeit, or keep fishing, and report back through Delegate.
 * SetFishCaught highlights and scrolls to the caught fish's row and turns on sharing. PressedBack
 * picks one of these actions from the current state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;
using Rebar.Sauron.TeamPlay;

public class TournamentProgressController : MonoBehaviour
{
    const int MaximumAddTimeCount = 3;

    /// <summary>
    /// Must be assigned before the object is enabled, since OnEnable calls it first and reads Game
    /// from it.
    /// </summary>
    public TournamentProgressControllerDelegate Delegate;
    public Text Objective;
    public Button GetTime;
    public Button Submit;
    public Button Forfeit;
    public Button KeepFishing;
    public GameObject ShareButtons;
    public GameObject Rows;
    public CountdownTimer CountdownTimer;
    public Text MoreTimeUsesRemaining;

    AldedexTournament Tournament;
    bool haveFish;
    /// <summary>
    /// Keeps the value from the previous enable, so the completion event is only sent when
    /// submitting first becomes possible.
    /// </summary>
    bool CanSubmit;
    bool CanKeepFishing;
    

    void OnEnable()
    {
        Delegate.ProgressControllerEnabled();

        TournamentGame game = Delegate.Game;

        Tournament = game.Tournament;
        CountdownTimer.ToDate = Tournament.EndDate;
        this.Objective.text = Tournament.Condition;

        // update UI
        CanKeepFishing = Delegate.Game.TimeRemaining > 0 && Tournament.State == TournamentState.Active;
        // KeepFishing and GetTime are never shown together. Time must remain and the tournament
        // must be Active to keep fishing; otherwise the player is offered more time.
        KeepFishing.gameObject.SetActive(CanKeepFishing);
        GetTime.gameObject.SetActive(!CanKeepFishing);

        // For example, 2 uses already taken gives "1 Use Left". At 3, the button stops being
        // interactable and shows "0 Uses Left".
        int usesRemaining = MaximumAddTimeCount - game.TimeAddedCount;
        GetTime.interactable = usesRemaining > 0;
        MoreTimeUsesRemaining.text = usesRemaining == 1 ? "1 Use Left" : usesRemaining + " Uses Left";

        if (!CanSubmit && game.CanSubmit)
        {
            if (Tournament != null && game.SaveGame != null)
            {

                AnalyticsEvents.TournamentEvent(game.SaveGame, Tournament, "Tournament Completed");
            }
        }

        CanSubmit = game.CanSubmit;

        Submit.gameObject.SetActive(CanSubmit);
        Forfeit.gameObject.SetActive(!CanSubmit);

        // update list of fish
        TournamentProgressFishRow[] rows = Rows.GetComponentsInChildren<TournamentProgressFishRow>(true);
        // Existing rows, inactive ones included, are reused. The loop runs until the fish run out
        // and at least DisplayCount rows are filled. For example, 2 fish with DisplayCount 5 gives
        // 5 rows, three of them with a null fish; 7 fish gives 7 rows. Extra rows are cloned from
        // rows[0] under the same parent, so at least one template row must exist.
        int index = 0;
        int displayCount = Tournament.DisplayCount;
        IEnumerator<FishEntry> fishEnumerator = game.GetTournamentFish().GetEnumerator();
        while (true)
        {
            bool hasFish = fishEnumerator.MoveNext();
            // The enumerator keeps being advanced after it runs out, and each such call reports no
            // fish, which pads the list with empty rows.
            if (!hasFish && index >= displayCount)
            {
                break;
            }

            TournamentProgressFishRow row;
            if (index < rows.Length)
            {
                row = rows[index];
            }
            else
            {
                row = Instantiate(rows[0]);
                row.transform.SetParent(rows[0].transform.parent, false);
            }

            row.gameObject.SetActive(true);
            row.Initialize(index, hasFish ? fishEnumerator.Current : null);
            index++;
        }

        // hide the unused rows
        for (; index < rows.Length; index++)
        {
            // Rows left over from an earlier, longer list are hidden, not destroyed.
            rows[index].gameObject.SetActive(false);
        }

        // Once SetFishCaught has run, the share buttons stay visible on later enables.
        if (!haveFish)
        {
            ShareButtons.SetActive(false);
        }
    }

    public void SetFishCaught(FishEntry fish)
    {
        TournamentProgressFishRow row = Rows.GetComponentsInChildren<TournamentProgressFishRow>(true).FirstOrDefault((e) => e.Fish == fish);
        if (row != null)
        {
            row.DisplayNew();
            Transform rowParent = row.transform.parent;
            if (rowParent.childCount > 1)
            {
                int siblingIndex = row.transform.GetSiblingIndex();
                // A vertical position of 1 is the top, so the first sibling maps to 1.0 and the
                // last to 0.0. For example, index 2 of 5 children gives 1 - 2/4 = 0.5. The
                // childCount guard prevents a division by zero. The ScrollRect must sit two levels
                // above Rows.
                float normalizedPosition = 1.0f - ((float)siblingIndex) / (rowParent.childCount - 1);
                Rows.transform.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = normalizedPosition;
            }
        }

        ShareController s = GetComponent<ShareController>();
        s.SetFish(fish);
        ShareButtons.SetActive(true);

        haveFish = true;
    }

    public void GetMoreTimePressed()
    {
        // AddTime is passed as the loader's callback, and it checks the use limit again itself.
        IncentivizedVideoLoader rewardedAd = new IncentivizedVideoLoader("addTournamentTime", AddTime);
        rewardedAd.LoadVideo();
    }

    void AddTime()
    {
        TournamentGame game = Delegate.Game;
        if (game.TimeAddedCount < MaximumAddTimeCount)
        {
            SoundManager.PlaySound(SoundEffect.TournamentMulligan);

            // The tournament's own extra time is used when it is positive. Otherwise the
            // "Tournament.ExtraTime" setting is evaluated with timeAddedCount, defaulting to 300.
            float amount = game.Tournament.ExtraTime.Seconds;
            if (amount <= 0.0f)
            {
                amount = TackleBox.Instance.GetIntValue("Tournament.ExtraTime", new EvaluatorVariables()
                {
                    {"timeAddedCount", game.TimeAddedCount},
                }, 300);
            }

            game.AddTime(amount);

            // The buttons are switched here directly, because OnEnable does not run again while
            // the screen stays open.
            CanKeepFishing = true;
            GetTime.gameObject.SetActive(false);
            KeepFishing.gameObject.SetActive(true);

            Delegate.TimeAdded();
        }
    }

    public void SubmitPressed()
    {
        // The dialog is prefilled with the player's saved name, email and country, and the score
        // is only submitted when it closes with OK.
        if (Tournament.AsksContactInfo)
        {
            PrefabLoader.Load("TournamentSubmissionDialog", (loadedObject) =>
            {
                TournamentSubmissionDialog submissionDialog = Instantiate(loadedObject).GetComponent<TournamentSubmissionDialog>();
                submissionDialog.Tournament = Tournament;
                submissionDialog.transform.SetParent(MessageQueue.DialogRoot.transform, false);

                SaveGame saveGame = Delegate.Game.SaveGame;
                submissionDialog.SaveGame = saveGame;
                if (!string.IsNullOrEmpty(saveGame.GameData.Player.TournamentName))
                {
                    submissionDialog.InputName.text = saveGame.GameData.Player.TournamentName;
                }

                if (!string.IsNullOrEmpty(saveGame.GameData.Player.TournamentEmail))
                {
                    submissionDialog.InputEmail.text = saveGame.GameData.Player.TournamentEmail;
                }

                if (!string.IsNullOrEmpty(saveGame.GameData.Player.TournamentCountry))
                {
                    submissionDialog.CountryCaption.text = saveGame.GameData.Player.TournamentCountry;
                }

                submissionDialog.Callback = (Dialog dialog, DialogResult result) =>
                {
                    if (result == DialogResult.OK)
                    {
                        AnalyticsEvents.TournamentEvent(saveGame, Tournament, "Submitted Data for Tournament");
                        DoSubmitScore();
                    }
                };
            });
        }
        else
        {
            DoSubmitScore();
        }
    }

    void DoSubmitScore()
    {
        TournamentGame game = Delegate.Game;
        if (game.CanSubmit)
        {
            // Disabling Submit blocks a second submission; it is only enabled again on failure.
            Submit.interactable = false;
            float displayDelay = 0.1f;
            PrefabDialogMessage submittingMessage = new PrefabDialogMessage("WaitDialog", (loadedObject) =>
            {
                WaitDialog dialog = loadedObject.GetComponent<WaitDialog>();
                dialog.TitleText = "Submitting Score";
                dialog.Message = "Submitting your entry to the tournament. Please wait...";
                dialog.CancelButtonVisible = false;
                // The closure captures displayDelay, so only the first load of the wait dialog is
                // delayed; any later load shows it at once.
                dialog.DisplayDelay = displayDelay;
                displayDelay = 0.0f;
            });

            MessageQueue.GameMessages.QueueMessage(submittingMessage, null);

            game.SubmitScore((response, tournament) =>
            {
                // A null tournament is treated as failure: the error is shown, Submit is enabled
                // again and the wait message is removed.
                if (tournament == null)
                {
                    TeamPlay.DisplayError(response, "Your score could not be submitted.");
                    Submit.interactable = true;

                    MessageQueue.GameMessages.Remove(submittingMessage, DialogResult.Dismissed);
                }
                else
                {
                    // On success, the OverallMVPs scores are refreshed before the wait message is
                    // removed and the tournament is finished. This happens whatever the refresh
                    // returns.
                    TeamPlayCallback<Tournament> refreshOverallMVPsCallback = (response2, tournament2) =>
                    {
                        game.Tournament.RefreshScores(TimeUtil.BestGuessCurrentDateTime, LeaderboardType.OverallMVPs, (response3, tournament3) =>
                        {
                            MessageQueue.GameMessages.Remove(submittingMessage, DialogResult.Dismissed);
                            Delegate.FinishedTournament();
                        });
                    };

                    if (!response.Headers.IncludesRequestResult)
                    {
                        // in case we didn't get the updated list of fish back in the cache,
                        // manually refresh the list of tournament fish and then
                        // get MVPs again and close
                        game.Tournament.Refresh(response.Headers.ActionID, refreshOverallMVPsCallback);
                    }
                    else
                    {
                        // The response already carries the request result, so the extra refresh is
                        // skipped.
                        refreshOverallMVPsCallback(response, tournament);
                    }
                }
            });
        }
    }

    public void ForfeitPressed()
    {
        MessageQueue.GameMessages.QueueMessage("Are you sure you want to leave the tournament? Your entry fee will not be refunded.", "Leave Tournament?", (result) =>
        {
            // Only OK leaves the tournament; "No" just closes the prompt.
            if (result.Result == DialogResult.OK)
            {
                Delegate.FinishedTournament();
            }
        },
        "Yes", "No");
    }

    public void KeepFishingPressed()
    {
        Delegate.KeepFishing();
    }

    public void PressedBack()
    {
        // The order matches the buttons shown: keep fishing first, then submit, and forfeit only
        // when neither is possible.
        if (CanKeepFishing)
        {
            KeepFishingPressed();
        }
        else if (CanSubmit)
        {
            SubmitPressed();
        }
        else
        {
            ForfeitPressed();
        }
    }
}
