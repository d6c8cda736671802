/*
 * Drives the tournament detail poster. `Initialize` stores the owner, lake and tournament for the
 * button handlers. It re-enables every entry control, fills the texts and counts down to the
 * buffered end, disabling entry when the countdown finishes. It then shows one entry panel based
 * on payment, video fee and first entry, and fills the reward rows. Enabling the poster hides the
 * overlay's bottom bar; `Later` shows the bar again and asks the owner to hide the poster.
 * Standings, prizes, entry and Facebook-share handlers each call back into the owner or the
 * tournament.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rebar;
using Rebar.Saving;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using System.Linq;
using Facebook.Unity;

public class TournamentPoster : MonoBehaviour
{
	public Text Title;
	public Text Location;
	public Text Objective;
	public Text[] Costs;
	public CountdownTimer CountdownTimer;
	public Text RemainingText;
	public Text EnterText;
	public Button[] CostButtons;
	public Button ShareButton;
	public Button EnterButton;
	public GameObject LockedTripCost;
	public GameObject LockedTripCostOrShare;
	public GameObject LockedTripVideo;
	public GameObject UnlockedTrip;
	
	public GameObject[] RewardRows;
	
	GlobeMapController Owner;
	AldedexTournament Tournament;
	Lake Lake;
	
	public void Initialize(GlobeMapController owner, Lake lake, AldedexTournament tournament)
	{
		Owner = owner;
		Lake = lake;
		Tournament = tournament;
		// Re-enabled here because the countdown-finished handler below disables these controls.
		foreach (var c in CostButtons)
		{
			c.interactable = true;
		}
		ShareButton.interactable = true;
		EnterButton.interactable = true;
		Title.text = tournament.Title;
		Location.text = lake.Name;
		Objective.text = tournament.Condition;
		foreach (var c in Costs)
		{
			c.text = tournament.EntryFeeCurrency.ToString(tournament.EntryFee);
		}
		RemainingText.text = "Remaining";
		// When the countdown ends, all entry controls are disabled whatever the state; the timer
		// text changes only for `Expired` or `ProcessingResults`.
		CountdownTimer.OnCountdownFinished += () =>
		{
			RemainingText.text = string.Empty;
			if (tournament.DisplayState(GameTime.Now) == AldedexTournament.UIState.Expired)
			{
				CountdownTimer.Timer.text = "Expired";
			}
			else if (tournament.DisplayState(GameTime.Now) == AldedexTournament.UIState.ProcessingResults)
			{
				CountdownTimer.Timer.fontSize = 80;
				CountdownTimer.Timer.text = "PROCESSING RESULTS";
				CountdownTimer.Timer.alignment = TextAnchor.MiddleCenter;
			}
			foreach (var c in CostButtons)
			{
				c.interactable = false;
			}
			ShareButton.interactable = false;
			EnterButton.interactable = false;
		};
		CountdownTimer.ToDate = tournament.BufferedEndDate;
		// A paid player sees only the unlocked panel, labelled "Replay" once already in the
		// tournament and "Enter" otherwise.
		if (owner.SaveGame.GameData.TeamPlay.PaidForTournament(tournament.TournamentID))
		{
			LockedTripCost.SetActive(false);
			LockedTripCostOrShare.SetActive(false);
			LockedTripVideo.SetActive(false);
			UnlockedTrip.SetActive(true);
			if (!owner.SaveGame.GameData.TeamPlay.IsInTournament(tournament.TournamentID))
			{
				EnterText.text = "Enter";
			}
			else
			{
				EnterText.text = "Replay";
			}
		}
		else
		{
			// An unpaid player gets exactly one panel: video when the fee is a video,
			// cost-or-share on a first entry, otherwise cost only.
			bool isIncentivizedVideo = tournament.EntryFeeIsVideo;
			bool firstEntry = owner.SaveGame.GameData.TeamPlay.GetNumberOfEntriesInTournament(tournament.TournamentID) == 0;
			LockedTripCostOrShare.SetActive(!isIncentivizedVideo && firstEntry);
			LockedTripCost.SetActive(!isIncentivizedVideo && !firstEntry);
			LockedTripVideo.SetActive(isIncentivizedVideo);
			UnlockedTrip.SetActive(false);
		}
		
		TeamPlayPrizeGroup[] tappedLevelPrizes = tournament.Winnings;
			
		int i;

		// Rows pair with prize groups by index, up to whichever list is shorter.
		for (i = 0; i < tappedLevelPrizes.Length && i < RewardRows.Length; ++i)
		{
			AwardData iterPrize = tappedLevelPrizes[i].Prizes;
			GameObject iterRewardProto = RewardRows[i];
			
			iterRewardProto.SetActive(true);
			
			// Only active Text children are found. Extra awards clone the first Text, so with 2
			// Texts and 3 awards the third is a new clone; spare Texts show "-". A row that gets
			// more awards than Texts must have at least one Text.
			Text[] iterRewardRowTexts = iterRewardProto.GetComponentsInChildren<Text>();

			int cur = 0;
			foreach(var award in iterPrize)
			{
				Text text;
				if (cur >= iterRewardRowTexts.Length)
				{
					text = UnityEngine.Object.Instantiate(iterRewardRowTexts[0]);
					text.transform.SetParent(iterRewardProto.transform, false);
				}
				else
				{
					text = iterRewardRowTexts[cur];
				}
				text.text = award.GetDisplayString();
				cur++;
			}
			for (; cur < iterRewardRowTexts.Length; ++cur)
			{
				iterRewardRowTexts[cur].text = "-";
			}
		}
		
		// Rows beyond the number of prize groups are hidden.
		for(; i < RewardRows.Length; ++i)
		{
			RewardRows[i].gameObject.SetActive(false);
		}
		
		foreach (ConfigurableUIComponent comp in GetComponentsInChildren<ConfigurableUIComponent>(true))
		{
			comp.ApplyConfiguration(Tournament.GetViewConfiguration(comp.name));
		}
	}
	
	void OnEnable()
	{
		Overlay.ActiveOverlay.BottomBar.gameObject.SetActive(false);
	}
	
	public void Later()
	{
		// Only an active poster restores the bottom bar and asks the owner to hide itself.
		if (this.gameObject.activeSelf)
		{
			Overlay.ActiveOverlay.BottomBar.gameObject.SetActive(true);
			Owner.HideTournamentPoster();
		}
	}
	
	public void ViewCurrentStandings()
	{
		// When `AuthenticateIfNecessary` returns true, the handler stops here.
		if (Owner.AuthenticateIfNecessary(false))
		{
			return;
		}
		
		var waitMessage = new PrefabDialogMessage("WaitDialog", loadedObject => 
		{
			WaitDialog dialog = loadedObject.GetComponent<WaitDialog>();
			dialog.CancelButtonVisible = true;
			dialog.TitleText = "LOADING...";
			dialog.Message = "Checking current standings...";
		});

		// Set if the wait dialog is closed first, such as by its cancel button. A late response
		// then neither removes the dialog nor opens the standings.
		bool dismissed = false;
		MessageQueue.GameMessages.QueueMessage(waitMessage, result => 
		{
			dismissed = true;
		});
		
		// 5 minute buffer because we're pulling results from the main DB, not the recent DB
		Tournament.RefreshScores(GameTime.Now.AddMinutes(-5), LeaderboardType.OverallMVPs, (response, tournament2) =>
		{
			if (!dismissed)
			{
				MessageQueue.GameMessages.Remove(waitMessage, DialogResult.Dismissed);
				TournamentStandingsDialog.Show(Tournament);
			}
		});
	}
	
	public void ViewAllPrizes()
	{
		if (Owner.AuthenticateIfNecessary(false))
		{
			return;
		}
		
		MessageQueue.GameMessages.QueueMessage(new PrefabDialogMessage("TournamentPrizesDialog", go =>
		{
			go.GetComponent<TournamentPrizesDialog>().Initialize(Tournament, this);
		}));
	}
	
	public void Enter()
	{
		// The alert is shown only when it is enabled and has text. Proceed joins, Cancel is
		// recorded for analytics, and any other result does nothing.
		if (Tournament.DisplayEligibilityAlert && !String.IsNullOrEmpty(Tournament.EligibilityAlertText))
		{
			MessageQueue.GameMessages.QueueMessage(Tournament.EligibilityAlertText, "Eligibility Notice", choice =>
			{
				if (choice.Result == DialogResult.Affirmitive)
				{
					Owner.JoinTournament(Lake, Tournament, false);
				}
				if (choice.Result == DialogResult.No)
				{
					AnalyticsEvents.TournamentEvent(Owner.SaveGame, Tournament, "Tournament Entry Cancelled");
				}
			}, "Proceed", "Cancel");
		}
		else
		{
			Owner.JoinTournament(Lake, Tournament, false);
		}
	}
	
	public void InviteAFriendPressed()
	{
		// Uses the same eligibility gate as `Enter`, but proceeding leads to the Facebook share
		// instead of a direct join.
		if (Tournament.DisplayEligibilityAlert && !String.IsNullOrEmpty(Tournament.EligibilityAlertText))
		{
			MessageQueue.GameMessages.QueueMessage(Tournament.EligibilityAlertText, "Eligibility Notice", choice =>
			{
				if (choice.Result == DialogResult.Affirmitive)
				{
					NotifyFriends();
				}
				if (choice.Result == DialogResult.No)
				{
					AnalyticsEvents.TournamentEvent(Owner.SaveGame, Tournament, "Tournament Entry Cancelled");
				}
			}, "Proceed", "Cancel");
		}
		else
		{
			NotifyFriends();
		}
	}

	public void NotifyFriends()
	{		
		if (Owner.AuthenticateIfNecessary(true))
		{
			return;
		}
		
		// The tournament is joined through the share route, with `true` passed to
		// `JoinTournament`, only if the share check passes.
		Tournament.ShareOnFBFeed(new FacebookDelegate<IAppRequestResult>(result => {
			Debug.Log(result);
			if (VerifySuccessfulFacebookShare(result))
			{
				Owner.JoinTournament(Lake, Tournament, true);
			}
		}));
	}

	bool VerifySuccessfulFacebookShare(IAppRequestResult result)
	{
		// A share counts only if it was not cancelled and at least one recipient ID is non-empty;
		// for example, recipients `["", null]` return false.
		return !result.Cancelled && result.To != null && result.To.Any((e) => !string.IsNullOrEmpty(e));
	}
}
