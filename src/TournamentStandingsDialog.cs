/*
 * Shows a tournament's MVP leaderboard in a queued prefab dialog. Show queues the message from
 * CreateDialog, whose setup callback calls Initialize on the instantiated dialog. Initialize fills
 * the prize text, then shows cached scores or starts a refresh that shows them when it answers.
 */
using System.Collections.Generic;
using System.Linq;
using Rebar.Sauron.TeamPlay;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tournament's standings, best first, with the player's own place and, when asked, the prize
/// list. With the join option its Yes button joins (DialogResult.OK).
/// </summary>
public class TournamentStandingsDialog : Dialog
{
	public Text Standings;
	public Text PlayerStanding;
	public Text Prizes;
	public GameObject JoinButton;

	AldedexTournament Tournament;

	public static void Show(AldedexTournament tournament, bool joinOption = false, MessageQueue.MessageCallback callback = null)
	{
		// joinOption is passed for both joinOption and showPrizes, so the prize list appears
		// exactly when the join button does.
		MessageQueue.GameMessages.QueueMessage(CreateDialog(joinOption, tournament, joinOption), callback);
	}

	public static PrefabDialogMessage CreateDialog(bool joinOption, AldedexTournament tournament, bool showPrizes)
	{
		return new PrefabDialogMessage("TournamentStandingsDialog",
			go => go.GetComponent<TournamentStandingsDialog>().Initialize(tournament, joinOption, showPrizes));
	}

	/// <summary>
	/// Shows the standings already loaded, or loads them first.
	/// </summary>
	public void Initialize(AldedexTournament tournament, bool joinOption, bool showPrizes)
	{
		Tournament = tournament;
		TitleText = tournament.Title;
		JoinButton.SetActive(joinOption);
		Prizes.gameObject.SetActive(showPrizes);
		List<string> prizes = new List<string>();
		// Prize lines run for places 0, 1, 2 and so on up to the first place whose display text is
		// empty; they are built even when Prizes is hidden.
		for (int place = 0; tournament.PlaceDisplay(place).Length > 0; place++)
		{
			prizes.Add(tournament.PlaceDisplay(place) + ": " + tournament.PrizeDescription(place));
		}
		Prizes.text = string.Join("\n", prizes);

		if (tournament.GetScores(LeaderboardType.OverallMVPs) != null)
		{
			ShowScores();
		}
		else
		{
			tournament.RefreshScores(TeamPlaySession.NoTimeRequirement, LeaderboardType.OverallMVPs, (response, loaded) =>
			{
				// The dialog may be closed before the refresh answers; Unity's destroyed-object
				// test skips the update in that case.
				if (this)
				{
					ShowScores();
				}
			});
		}
	}

	void ShowScores()
	{
		ScoreList<PlayerScore> scores = Tournament.GetScores(LeaderboardType.OverallMVPs);
		if (scores == null)
		{
			Standings.text = "The standings couldn't be loaded.";
			return;
		}
		System.Func<long, string> format = Tournament.Completion.ScoreFormatter;
		Standings.text = string.Join("\n", scores.Scores.Select(s => s.OverallRank + ". " + s.Name + "  " + format(s.Value)));
		PlayerStanding.text = scores.PlayerScore == null ? "No Entry" : "Place " + scores.PlayerScore.OverallRank + "  " + format(scores.PlayerScore.Value);
	}
}
