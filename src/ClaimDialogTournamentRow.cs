/*
 * A tournament row that fetches its tournament by ID and fills itself in only when the result is
 * an AldedexTournament. Until then the row stays hidden, and it stays hidden if the result is
 * anything else. One Setup shows the player's current standing in a running tournament. The other
 * shows a finished tournament's result, prize and sponsorship bonus for an unclaimed award. The
 * fetched Tournament feeds the claim through GetRelevantTournament, runs the configured
 * after-tournament actions in OnAwardClaimed, and supplies an optional message shown before
 * claiming.
 */
using Rebar.Saving;
using Rebar.Sauron.TeamPlay;
using Rebar.Ui;
using Rebar.Util;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tournament row. It stays hidden until the tournament fetch returns a AldedexTournament and the
/// row is filled.
/// </summary>
public class ClaimDialogTournamentRow : ClaimDialogRow
{
    public Text CurrentPlace;
    public GameObject InProgress;
    public GameObject Completed;
    public GameObject Won;
    public GameObject Lost;
    public Text SponsorshipInfo;

    public AldedexTournament Tournament;

    public GameObject Setup(SaveGame saveGame, long tournamentID)
    {
        // Hidden until the fetch callback fills the row.
        gameObject.SetActive(false);
        InProgress.SetActive(true);
        Completed.SetActive(false);

        // note that this doesn't need a lat/lng to retrieve the tournament
        // since it should always be in the past
        saveGame.TeamPlay.Session.TournamentFactory.Get(tournamentID, GameTime.Now.AddMinutes(-5), null,
            (Response<Tournament> result, Tournament tournament) =>
            {
                var aldedexTournament = tournament as AldedexTournament;
                if (aldedexTournament == null)
                {
                    return;
                }

                // The callback may arrive after the row or its texts were destroyed; Unity's
                // truthiness check catches that.
                if (!this || !Location || !CurrentPlace)
                {
                    return;
                }

                Tournament = aldedexTournament;
                Location.text = Tournament.Title;
                TeamPlayPrizeGroup prize = Tournament.CurrentPlayerPrize();
                // A prize group shows its own text; without one, the row falls back to score and
                // rank.
                if (prize != null)
                {
                    CurrentPlace.text = prize.Display;
                }
                else
                {
                    // Returning here skips the SetActive at the end, so the row stays hidden.
                    if (Tournament.PlayerScore == null)
                    {
                        Debug.LogWarning("No player score present for active tournament in claim dialog?");
                        return;
                    }

                    // A score of zero reads as "No Entry"; otherwise a rank of 3 reads "Place 3".
                    if (Tournament.PlayerScore.Value == 0)
                    {
                        CurrentPlace.text = "No Entry";
                    }
                    else
                    {
                        int val = Tournament.PlayerScore.OverallRank;
                        CurrentPlace.text = "Place " + val;
                    }
                }
                gameObject.SetActive(true);
            }
        );

        return gameObject;
    }

    /// <summary>
    /// Replaces the base setup, so SharedSetup is not called; ClaimButton and ProgressBox keep
    /// their current state.
    /// </summary>
    public override GameObject Setup(SaveGame saveGame, UnclaimedAwardData data)
    {
        gameObject.SetActive(false);
        UnclaimedAward = data;
        InProgress.SetActive(false);
        Completed.SetActive(true);

        // note that this doesn't need a lat/lng to retrieve the tournament
        // since it should always be in the past
        saveGame.TeamPlay.Session.TournamentFactory.Get(long.Parse(data.ID), GameTime.Now.AddMinutes(-5), null,
            (Response<Tournament> result, Tournament tournament) =>
            {
                var aldedexTournament = tournament as AldedexTournament;
                if (aldedexTournament == null)
                {
                    return;
                }

                if (!this || !Location || !CurrentPlace || !Won || !Lost || !SponsorshipInfo || !Award)
                {
                    return;
                }

                Tournament = aldedexTournament;
                Location.text = Tournament.Title;
                TeamPlayPrizeGroup prize = Tournament.CurrentPlayerPrize();
                // Exactly one of Won and Lost shows, chosen by whether the player earned a prize.
                Won.SetActive(prize != null);
                Lost.SetActive(prize == null);
                if (prize != null)
                {
                    ToAward = saveGame.UnclaimedAwards.GetAward(data, Tournament);
                    int sponsorships = AldedexInventoryItems.GetSponsorships(saveGame.Inventory);

                    // The bonus text appears only when the player owns sponsorships and the award
                    // includes currency.
                    bool showSponsorship = sponsorships > 0 &&
                        (ToAward.GetPremiumCurrency() != null || ToAward.GetBasicCurrency() != null);
                    SponsorshipInfo.gameObject.SetActive(showSponsorship);
                    if (showSponsorship)
                    {
                        // Five percent per sponsorship: 3 sponsorships give 0.15, shown as about
                        // "Includes 15% Sponsorship" depending on culture.
                        float percent = 0.05f * sponsorships;
                        SponsorshipInfo.text = string.Format("Includes {0:P0} Sponsorship", percent);
                    }

                    Award.text = ToAward.GetList(" ");
                    // Passing true includes inactive children; each component gets the prize's
                    // view configuration keyed by its GameObject name.
                    foreach (ConfigurableUIComponent uiComponent in GetComponentsInChildren<ConfigurableUIComponent>(true))
                    {
                        uiComponent.ApplyConfiguration(prize.GetViewConfiguration(uiComponent.name));
                    }
                }
                // A lost tournament leaves ToAward unset, so ClaimAward shows the explanation
                // path, while Dismiss claims the award directly.
                Setup(saveGame);
                gameObject.SetActive(true);
            }
        );

        return gameObject;
    }

    public override AldedexTournament GetRelevantTournament()
    {
        return Tournament;
    }

    /// <summary>
    /// Uses Tournament and SaveGame, so it must run after the fetch and before SaveGame is cleared.
    /// </summary>
    protected override void OnAwardClaimed()
    {
        EvaluatorVariables eVars = new EvaluatorVariables();
        SaveGame.AddToContext(eVars);
        Tournament.AddToContext(eVars);
        if (ToAward != null)
        {
            ToAward.AddToContext(eVars);
        }

        // All actions are prepared against the shared context before any is evaluated.
        foreach (EvaluatedAction boost in TackleBox.Instance.AfterTournamentActions)
        {
            boost.PrepareEvaluateAction(SaveGame, eVars);
        }

        foreach (EvaluatedAction boost in TackleBox.Instance.AfterTournamentActions)
        {
            boost.EvaluateAction(SaveGame, eVars);
        }
    }

    public void Dismiss()
    {
        // The guard and the cleared fields make Dismiss run only once; unlike FinalizeClaimAward,
        // it posts no claimed notification and plays no sound.
        if (UnclaimedAward != null && SaveGame != null)
        {
            SaveGame.UnclaimedAwards.Claim(UnclaimedAward, Tournament);
            OnAwardClaimed();
            GetComponent<Animator>().SetTrigger("Disappear");
            UnclaimedAward = null;
            SaveGame = null;
        }
    }

    public override void ClaimAward()
    {
        // The message is queued even when the base claim then refuses or does nothing.
        if (!string.IsNullOrEmpty(Tournament.ClaimMessage))
        {
            MessageQueue.GameMessages.QueueAlert(
                Tournament.ClaimMessage,
                Tournament.ClaimMessageTitle,
                null,
                "OK");
        }

        base.ClaimAward();
    }
}
