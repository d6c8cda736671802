/*
 * Renders one lake page of the tip sheet. It shows recent top catches fetched from the weekly
 * fish-weight leaderboards, and the lake's weekly lure and fish bonus when one exists. Score
 * requests run asynchronously, and their callbacks fill the Catches rows in arrival order.
 * ScoreRequestID drops callbacks from an earlier Initialize.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Rebar;
using Rebar.Config;
using UnityEngine.UI;
using Rebar.Util;

public class TipSheetNormalPage : MonoBehaviour
{
	private const string CatchFormat = "{0} Caught {1} {2} weighing {3}.";

	public TipSheet Owner;
	public Text Lake;
	public Text Tip;
	public Image LureIcon;
	public Image FishIcon;
	public GameObject Catches;
	public Text ProTipTitle;
	public GameObject RecentCatchesLoadSpinner;
	public GameObject ViewLureButton;

	private int MaxLoadedScores;
	private int LoadedScores;
	private int LoadedScoreIdx;
	private int ScoreRequestID;	//keep track of score requests to ignore data if the page is reloaded.

	private Lure DisplayedLure;
	private Fish DisplayedFish;

	public void Initialize(Lake lake, DateTime now)
	{
		// This builds a possessive, so a name ending in s gets only an apostrophe.
		if (lake.Name.EndsWith("s"))
			Lake.text = lake.Name + "'";
		else
			Lake.text = lake.Name + "'s";
		// For example, "Big Bear Lake's" becomes "Big Bear's", whose last word gives "Bear's Pro
		// Tip:".
		ProTipTitle.text = this.Lake.text.Replace(" Lake", string.Empty).Split(' ').Last() + " Pro Tip:";
		List<EvaluatedLeaderboard> showLeaderboards = TackleBox.Instance.AllActions.GetLeaderboards(GameLeaderboards.LeaderboardType.FishWeight, lake);

		foreach (Transform child in Catches.transform)
		{
			child.gameObject.SetActive(false);
		}

		// Each leaderboard is requested twice, once social and once not; the spinner hides after
		// that many answers.
		MaxLoadedScores = showLeaderboards.Count * 2;
		LoadedScores = 0;
		LoadedScoreIdx = 0;
		// Callbacks still pending from a previous lake see a different ID and are ignored.
		ScoreRequestID++;

		if (Rebar.GameServices.IsLoggedIn())
		{
			// The message in the first row stays until the first score overwrites that row.
			var firstChild = Catches.transform.GetChild(LoadedScoreIdx).GetComponent<Text>();
			firstChild.text = "Ensure you are connected to the internet to view recent catches.";
			firstChild.gameObject.SetActive(true);

			RecentCatchesLoadSpinner.SetActive(true);
			RecentCatchesLoadSpinner.GetComponent<CanvasGroup>().alpha = 1;

			for (int i = 0; i < showLeaderboards.Count && LoadedScoreIdx < Catches.transform.childCount; i++)
			{
				var thisLeaderboard = showLeaderboards[i];
				LoadScores(thisLeaderboard, true);
			}

			for (int i = 0; i < showLeaderboards.Count && LoadedScoreIdx < Catches.transform.childCount; i++)
			{
				var thisLeaderboard = showLeaderboards[i];
				LoadScores(thisLeaderboard, false);
			}
			// This can only be true if callbacks ran during the loops above and filled every row.
			if (LoadedScoreIdx == Catches.transform.childCount)
				RecentCatchesLoadSpinner.SetActive(false);
		}
		else
		{
			var firstChild = Catches.transform.GetChild(LoadedScoreIdx).GetComponent<Text>();
			firstChild.text = GameServices.GetGameServicesLoginPrompt("view recent catches");
			firstChild.gameObject.SetActive(true);
			RecentCatchesLoadSpinner.SetActive(false);
		}

		var weeklyBonus = TackleBox.Instance.WeeklyLakeBonuses.GetFromLake(lake.ID, now);
		if (weeklyBonus != null)
		{
			Tip.text = weeklyBonus.ReportText;
			DisplayedLure = TackleBox.Instance.Inventory.Get<Lure>(weeklyBonus.LureID);
			DisplayedLure.LoadOverrideIcon(LureIcon);

			DisplayedFish = TackleBox.Instance.Fish.Get(weeklyBonus.AffectedFish);
			DisplayedFish.LoadOverrideIcon(FishIcon);

			ViewLureButton.SetActive(true);
		}
		else
		{
			Tip.text = "The lake is pretty standard today.";
			DisplayedLure = null;
			LureIcon.overrideSprite = null;

			DisplayedFish = null;
			FishIcon.overrideSprite = null;

			ViewLureButton.SetActive(false);
		}
	}

	private void LoadScores(EvaluatedLeaderboard thisLeaderboard, bool social)
	{
		int requestIDOnStart = ScoreRequestID;
		LeaderboardsManager.LoadScores(thisLeaderboard.LeaderboardID, LeaderboardScope.Weekly, social, TimeSpan.FromHours(1), results =>
			{
				bool loadedData = ScoreRequestID == requestIDOnStart;
				if (!loadedData || !this)
					return;
				LoadedScores++;
				// Empty results also count toward hiding the spinner.
				if (LoadedScores == MaxLoadedScores)
					RecentCatchesLoadSpinner.SetActive(false);
				// Only the top score of each result adds a row, and only while free rows remain.
				if (results.Count > 0 && LoadedScoreIdx < Catches.transform.childCount)
					AddScore(results[0], thisLeaderboard.Fish);
			});
	}
	
	private void AddScore(LeaderboardScore score, string fishID)
	{
		var catchText = Catches.transform.GetChild(LoadedScoreIdx).GetComponent<Text>();
		LoadedScoreIdx++;

		if (LoadedScoreIdx == 1)
		{
			// Once the first catch is shown, the spinner is dimmed but kept visible.
			RecentCatchesLoadSpinner.GetComponent<CanvasGroup>().alpha = 0.3f;
		}

		var fishName = TackleBox.Instance.Fish.Get(fishID).Name;
		var weightString = Units.GetWeightString(GameLeaderboards.GetScoreAsWeightInPounds(score), 2u, 2u, true);

		// The article is chosen from the fish name, giving for example "caught an Arctic Char".
		catchText.text = string.Format(CatchFormat, score.DisplayName, StringUtil.StartsWithVowel(fishName) ? "an" : "a", fishName, weightString);
		catchText.gameObject.SetActive(true);
	}

	public void ViewLure()
	{
		// DisplayedLure and DisplayedFish are null when the lake has no weekly bonus. In that case
		// the button is hidden.
		Owner.ViewLure(DisplayedLure, DisplayedFish);
	}
}
