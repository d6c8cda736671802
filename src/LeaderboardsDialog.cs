/*
 * Shows a lake's leaderboards in a dialog. Initialize fetches the top-angler, fish-count and
 * per-fish weight boards, sizes a grid of fish cells to the weight boards, then loads top-angler
 * scores. Toggle and cell handlers all go through LoadScores, which stores the requested board in
 * LoadingLeaderboard and asks LeaderboardsManager for scores asynchronously. Its callback drops
 * replies whose board, scope or social toggle no longer match, then reuses, clones or destroys
 * rows to fit the scores. The dialog destroys itself on save reload, conflict display or sign-out,
 * and OnDestroy unsubscribes from all three.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Util;
using Rebar.Sauron.TeamPlay;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class LeaderboardsDialog : StaticDialog
{
	#region Properties

	public GameObject FishSelector;
	public GameObject Rungs;
	public Toggle SocialLeaderboard;
	public Toggle Daily;
	public Toggle Weekly;
	public GameObject LoadingIndicator;
	public GameObject EmptyIndicator;
	public GameObject TimeSpanSelector;
	public GameObject NativeViewButton;
	public Image LakeIcon;

	private EvaluatedLeaderboard LoadingLeaderboard;
	private EvaluatedLeaderboard DisplayingLeaderboard;

	private EvaluatedLeaderboard TopAnglerLeaderboard;
	private EvaluatedLeaderboard FishCountLeaderboard;

	private SaveGame SaveGame;

	#endregion

	private const int			CellsPerRow = 3;

	public LeaderboardsDialog()
	{
	}

	public void Initialize(SaveGame saveGame, Lake lake)
	{
		NotificationCenter.DefaultCenter.AddObserver(DestroyMe,
			"SaveManagerDataWillReload");
		NotificationCenter.DefaultCenter.AddObserver(DestroyMe,
			"SaveManagerConflictSceneWillDisplay");
		GameServices.UserSignedOut += HandleUserSignedOut;
		this.SaveGame = saveGame;

		EvaluatedActionDatabase db = TackleBox.Instance.AllActions;
		TopAnglerLeaderboard = db.GetLeaderboards(GameLeaderboards.LeaderboardType.TournamentPoints,
			lake).FirstOrDefault();
		FishCountLeaderboard = db.GetLeaderboards(GameLeaderboards.LeaderboardType.FishCount,
			lake).FirstOrDefault();
		List<EvaluatedLeaderboard> weightLeaderboards = db.GetLeaderboards(GameLeaderboards.LeaderboardType.FishWeight,
			lake);

		// Number of selector rows needed, three cells to a row: for example, 7 weight boards give
		// ceil(7 / 3.0) = 3 rows.
		int expectedFishSelectors = Mathf.CeilToInt((weightLeaderboards.Count) / (float)CellsPerRow);
		int fishSelectorCount = FishSelector.transform.childCount;
		// Child 0 serves as the template for cloned rows, so FishSelector needs at least one
		// child.
		GameObject template = FishSelector.transform.GetChild (0).gameObject;
		for (int i = 0; i < Mathf.Min (expectedFishSelectors, fishSelectorCount); i++)
		{
			FishSelector.transform.GetChild (i).gameObject.SetActive (true);
		}
		// Only runs when fewer rows exist than needed: with 2 existing rows and 3 needed, one
		// clone is added.
		for (int i = fishSelectorCount; i < expectedFishSelectors; i++)
		{
			GameObject newObject = GameObject.Instantiate (template) as GameObject;
			newObject.transform.SetParent (template.transform.parent, false);
		}
		for (int i = expectedFishSelectors; i < fishSelectorCount; i++)
		{
			FishSelector.transform.GetChild (i).gameObject.SetActive (false);
		}
		// Passing true includes inactive cells, so cells in hidden rows are also walked; each
		// weight board takes the next cell and the leftover cells are hidden.
		IEnumerator<LeaderboardsDialogFishCell> cellEnum = FishSelector.GetComponentsInChildren<LeaderboardsDialogFishCell>(true).AsEnumerable().GetEnumerator();
		foreach (EvaluatedLeaderboard weightLeaderboard in weightLeaderboards)
		{
			cellEnum.MoveNext ();
			cellEnum.Current.gameObject.SetActive (true);
			cellEnum.Current.Initialize (weightLeaderboard);
		}
		while (cellEnum.MoveNext())
		{
			cellEnum.Current.gameObject.SetActive (false);
		}

		LoadTopAnglerScores(true);
		LakeIcon.gameObject.SetActive(false);
		if (lake != null)
		{
			lake.LoadIcon(LakeIcon, true);
		}
	}

	void DestroyMe(Notification note)
	{
		Destroy(gameObject);
	}

	void HandleUserSignedOut (object sender, EventArgs e)
	{
		Destroy(gameObject);
	}


	protected override void OnDestroy()
	{
		GameServices.UserSignedOut -= HandleUserSignedOut;
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		base.OnDestroy ();
	}

	public void Reload(bool isOn)
	{
		if (isOn)
		{
			// Re-requests the board still loading if there is one, otherwise the one on screen, so
			// a scope or social toggle change applies to the current board.
			LoadScores(LoadingLeaderboard ?? DisplayingLeaderboard);
		}
	}

	public void LoadTopAnglerScores(bool isOn)
	{
		if (isOn)
		{
			LoadScores(TopAnglerLeaderboard);
		}
	}

	public void LoadMostFishScores(bool isOn)
	{
		if (isOn)
		{
			LoadScores(FishCountLeaderboard);
		}
	}

	public void LoadFishWeightScores(LeaderboardsDialogFishCell cell)
	{
		LoadScores(cell.Leaderboard);
	}

	LeaderboardScope GetSelectedScope()
	{
		// A hidden time span selector means the board offers no daily or weekly choice, so only
		// Overall applies.
		if (!TimeSpanSelector.gameObject.activeSelf)
		{
			return LeaderboardScope.Overall;
		}
		if (this.Daily.isOn)
		{
			return LeaderboardScope.Daily;
		}
		if (this.Weekly.isOn)
		{
			return LeaderboardScope.Weekly;
		}
		return LeaderboardScope.Overall;
	}

	void LoadScores(EvaluatedLeaderboard leaderboard)
	{
		if (leaderboard == null)
		{
			return;
		}
		this.LoadingIndicator.gameObject.SetActive(true);
		this.EmptyIndicator.gameObject.SetActive(false);

		string leaderboardID = leaderboard.LeaderboardID;
		this.LoadingLeaderboard = leaderboard;
		this.Rungs.gameObject.SetActive(false);
		// The top-angler and fish-count boards hide the time span selector, while weight boards
		// show it; this must happen before GetSelectedScope, which reads the selector's
		// visibility.
		if (leaderboard == TopAnglerLeaderboard ||
			leaderboard == FishCountLeaderboard)
		{
			TimeSpanSelector.gameObject.SetActive(false);
		}
		else
		{
			TimeSpanSelector.gameObject.SetActive(true);
		}
		LeaderboardScope scope = GetSelectedScope();
		// Scope and social are captured here so the callback can tell whether the user changed
		// either while the request was pending.
		bool social = this.SocialLeaderboard.isOn;
		LeaderboardsManager.LoadScores(leaderboardID,
			scope,
			this.SocialLeaderboard.isOn,
			TimeSpan.FromMinutes(1), delegate(List<LeaderboardScore> scores) {
			// this == null relies on Unity's destroyed-object comparison, so a reply arriving
			// after the dialog is gone is ignored, as is any reply for a request that a newer one
			// has replaced.
			if (this == null ||
				leaderboard != this.LoadingLeaderboard ||
				scope != GetSelectedScope() ||
				social != this.SocialLeaderboard.isOn)
			{
				return;
			}
			this.LoadingIndicator.gameObject.SetActive(false);
			this.DisplayingLeaderboard = leaderboard;
			this.LoadingLeaderboard = null;
			// An empty result returns early, leaving Rungs hidden and its rows untouched.
			if (scores == null || scores.Count == 0)
			{
				this.EmptyIndicator.gameObject.SetActive(true);
				return;
			}
			else
			{
				this.Rungs.gameObject.SetActive(true);
			}
			LeaderboardsDialogRow[] rungArray = this.Rungs.GetComponentsInChildren<LeaderboardsDialogRow>(true);
			int i = 0;
			for (i = 0; i < scores.Count; ++i)
			{
				LeaderboardsDialogRow rung;
				if (i < rungArray.Length)
				{
					rung = rungArray[i];
				}
				else
				{
					// Rows beyond the existing ones are cloned from the first row under the same
					// parent, so Rungs needs at least one row.
					rung = GameObject.Instantiate(rungArray[0]) as LeaderboardsDialogRow;
					rung.transform.SetParent(rungArray[0].transform.parent, false);
				}
				rung.Initialize(scores[i], leaderboard.Type);
			}
			// Surplus rows are destroyed: with 10 rows and 4 scores, rows 4 to 9 are removed.
			for (; i < rungArray.Length; ++i)
			{
				GameObject.Destroy(rungArray[i].gameObject);
			}
		});
	}

	public void ShowPlayerCard(LeaderboardsDialogRow row)
	{
		// Scores without a player ID open no card.
		if (!string.IsNullOrEmpty (row.CurrentScore.PlayerID)) {
			PlayerCardDialog.LoadAndShowPlayer((callback) => {
				// The card dialog supplies a callback, which receives the player result fetched
				// through the team play session.
				this.SaveGame.TeamPlay.Session.PlayerFactory.GetFromGameServices(
				row.CurrentScore.PlayerID, (response, result) => {
					callback (result);
				});
			});
		}
	}

	public void ShowNativeView()
	{
		LeaderboardsManager.ShowLeaderboards();
	}
}
