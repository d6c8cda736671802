/*
 * Turns game, tournament, challenge, level, ad and daily-pick moments into analytics events. Each
 * public method builds an EventParameters with a target set, an event name, Action, Label, an
 * optional Amount and a parameter map, then passes it to AnalyticsManager.LogEvent. The fishing
 * and catch events share the GameType and TournamentID helpers, so each of them carries location,
 * mode and tournament fields. Most other events put RebarAnalyticsEvents.ProductionOrTest() in
 * Label. The class holds no state, so its methods can be called in any order.
 */
using System.Collections.Generic;
using Rebar;
using Rebar.Analytics;
using Rebar.Saving;

public static class AnalyticsEvents
{
	// Tournament Helper
    private static long TournamentID(Game game)
    {
    	// The cast yields null for solo and other game types, which maps to ID 0, so the
    	// tournamentID parameter is present on every fishing event even outside tournaments.
    	TournamentGame tournamentGame = game as TournamentGame;
    	return (tournamentGame == null) ? 0 : tournamentGame.Tournament.TournamentID;
    }

    // Helper methods for building various events
    private static string GameType(Game game) {
        // The solo check runs first, and any game that is neither solo nor a tournament reports
        // "Other".
        return (game is SoloGame) ? ("Solo") : ((game is TournamentGame) ? "Tournament" : "Other");
    }

	/// <summary>
	/// The caller supplies the event name. The entry count is read from save data at call time and
	/// sent both as Amount and as the "entries" parameter.
	/// </summary>
	public static void TournamentEvent(SaveGame saveGame, Rebar.Sauron.TeamPlay.Tournament tournament, string eventString) {
        int entries = saveGame.GameData.TeamPlay.GetNumberOfEntriesInTournament(tournament.TournamentID);

        // Log Tournament Event with total number of entries
        EventParameters p = new EventParameters(AnalyticsTarget.All, eventString);
        // Action carries the ID as text (for example 42 becomes "42"), while the numeric ID also
        // goes into the parameter map.
        p.Action = tournament.TournamentID.ToString();
        p.Label = RebarAnalyticsEvents.ProductionOrTest();
		p.Amount = entries;
        p.Parameters.Add("tournamentID", tournament.TournamentID);
        p.Parameters.Add("level", saveGame.GameData.Player.Level);
        p.Parameters.Add("entries", entries);

		AnalyticsManager.LogEvent(p);
	}

	/// <summary>
	/// Builds the same payload as TournamentEvent, but with the event name fixed to "Tournament
	/// Started".
	/// </summary>
	public static void TournamentEntered(SaveGame saveGame, Rebar.Sauron.TeamPlay.Tournament tournament) {
		int entries = saveGame.GameData.TeamPlay.GetNumberOfEntriesInTournament(tournament.TournamentID);

		// Log Tournament Event with total number of entries

		EventParameters p3 = new EventParameters(AnalyticsTarget.All, "Tournament Started");
		p3.Action = tournament.TournamentID.ToString();
		p3.Label = RebarAnalyticsEvents.ProductionOrTest();
		p3.Amount = entries;
		p3.Parameters.Add("tournamentID", tournament.TournamentID);
		p3.Parameters.Add("level", saveGame.GameData.Player.Level);
		p3.Parameters.Add("entries", entries);

		AnalyticsManager.LogEvent(p3);
	}

	/// <summary>
	/// Action is the location ID and Label is the mode string, so both can be used for grouping
	/// without reading the parameter map.
	/// </summary>
	private static void FishingStarted(Game game) {
		string id = game.Location.ID;
		string mode = GameType(game);
		EventParameters p = new EventParameters(AnalyticsTarget.All, "Fishing Started");
		p.Action = id;
		p.Label = mode;

		p.Parameters.Add("location", id);
		p.Parameters.Add("type", mode);
		p.Parameters.Add("tournamentID", TournamentID(game));

        AnalyticsManager.LogEvent(p);
	}

	/// <summary>
	/// Logs "Fishing Stopped" with the same fields as FishingStarted. EndGame and PauseGame both
	/// route here, so ending and pausing produce events with identical fields.
	/// </summary>
	private static void FishingEnded(Game game, bool gameOver) {
		string id = game.Location.ID;
		string mode = GameType(game);
		EventParameters p = new EventParameters(AnalyticsTarget.All, "Fishing Stopped");
		p.Action = id;
		p.Label = mode;
		p.Parameters.Add("location", id);
		p.Parameters.Add("type", mode);
		p.Parameters.Add("tournamentID", TournamentID(game));

        AnalyticsManager.LogEvent(p);
	}

	public static void StartGame(Game game) {
		AnalyticsEvents.FishingStarted(game);
	}

	public static void EndGame(Game game) {
		AnalyticsEvents.FishingEnded(game, true);
	}

	public static void PauseGame(Game game) {
		AnalyticsEvents.FishingEnded(game, false);
	}

	/// <summary>
	/// Resuming logs "Fishing Started" just as StartGame does, so a pause and resume shows up as a
	/// stop followed by a fresh start.
	/// </summary>
	public static void ResumeGame(Game game) {
		AnalyticsEvents.FishingStarted(game);
	}

	/// <summary>
	/// Label is the fish entry's string form, and Amount is 1 per catch, so summing Amount counts
	/// catches. The currently selected lure, rod, reel and line are attached alongside the location
	/// fields.
	/// </summary>
	public static void CaughtFish(Game game, FishEntry fish) {
		string id = game.Location.ID;
		string mode = GameType(game);
		EventParameters p = new EventParameters(AnalyticsTarget.All, "Fish Caught");
		p.Action = id;
		p.Label = fish.ToString();
		p.Amount = 1;
		p.Parameters.Add("location", id);
		p.Parameters.Add("type", mode);
		p.Parameters.Add("tournamentID", TournamentID(game));
		p.Parameters.Add("fishType", fish.ReferenceFish);
		// The weight is looked up by indexing the reference fish's Weight with this entry.
		p.Parameters.Add("fishWeight", fish.ReferenceFish.Weight[fish]);
		p.Parameters.Add("lure", game.Player.FinalLure);
		p.Parameters.Add("rod", game.Player.SelectedRod);
		p.Parameters.Add("reel", game.Player.SelectedReel);
		p.Parameters.Add("line", game.Player.SelectedLine);
        AnalyticsManager.LogEvent(p);
	}

    // Challenge event helpers
    private static void LogChallengeInteraction(string interactionType, Challenge challenge, bool includeCurrency) {
        // This fresh dictionary is assigned wholesale to e.Parameters further down, replacing
        // whatever map the constructor created.
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters["challenge"] = challenge.NumericID;
        if (includeCurrency) {
            AwardEntryCurrency basicCurrency = challenge.Awards.GetBasicCurrency();
            AwardEntryCurrency premiumCurrency = challenge.Awards.GetPremiumCurrency();
            // A missing currency award reports 0, and amounts are cast to int before sending.
            parameters["basicAward"] = (basicCurrency == null) ? 0 : (int)basicCurrency.Amount;
            parameters["premiumAward"] = (premiumCurrency == null) ? 0 : (int)premiumCurrency.Amount;
        }

        // The event name is built from the caller's word, so "Started" becomes "Challenge
        // Started". Action holds the challenge's string ID, while the numeric ID travels in the
        // parameters.
        EventParameters e = new EventParameters(AnalyticsTarget.All, "Challenge " + interactionType);
        e.Action = challenge.ID;
        e.Label = RebarAnalyticsEvents.ProductionOrTest();
        e.Parameters = parameters;
        AnalyticsManager.LogEvent(e);
    }

    public static void ChallengeStarted(Challenge challenge) {
        AnalyticsEvents.LogChallengeInteraction("Started", challenge, false);
    }

    /// <summary>
    /// Only the success event may carry award amounts; the start, fail and skip events all pass
    /// false.
    /// </summary>
    public static void ChallengeSucceeded(Challenge challenge) {
        // Send basicAward and premiumAward parameters for all but the tutorial challenge
        AnalyticsEvents.LogChallengeInteraction("Succeeded",    challenge, challenge.ID != "tutorialChallenge");
    }

    public static void ChallengeFailed(Challenge challenge) {
        AnalyticsEvents.LogChallengeInteraction("Failed", challenge, false);
    }

    public static void ChallengeSkipped(Challenge challenge) {
        AnalyticsEvents.LogChallengeInteraction("Skipped", challenge, false);
    }

    public static void LevelUp(int newLevel) {
		// Sends two events: a Facebook level event built by EventParameters.ToFacebook with the
		// new level under "fb_level", then a separate "Level Increased" event to the UnityGoogle
		// target.
		AnalyticsManager.LogEvent(EventParameters.ToFacebook("fb_mobile_level_achieved", "fb_level", newLevel));
		EventParameters p4 = new EventParameters(AnalyticsTarget.UnityGoogle, "Level Increased");
		p4.Action = "Level Increased";
		p4.Label = RebarAnalyticsEvents.ProductionOrTest();
		p4.Amount = 1;
		p4.Parameters.Add("level", newLevel);
		AnalyticsManager.LogEvent(p4);
    }

    /// <summary>
    /// Reports which tip sheet page the ad failed to appear on, through the same target set used
    /// for displayed ads.
    /// </summary>
    public static void TipSheetAdNotDisplayed(int page) {
		EventParameters p8 = new EventParameters(AnalyticsTarget.UnityGoogleFacebook, "Tipsheet Ad Not Displayed");
		p8.Action = "Tipsheet Ad Not Displayed";
		p8.Label = RebarAnalyticsEvents.ProductionOrTest();
		p8.Parameters.Add("page", page);
		AnalyticsManager.LogEvent(p8);
    }

    public static void TipSheetAdDisplayed(int page) {
		EventParameters p9 = new EventParameters(AnalyticsTarget.UnityGoogleFacebook, "Tipsheet Ad Displayed");
		p9.Action = "Tipsheet Ad Displayed";
		p9.Label = RebarAnalyticsEvents.ProductionOrTest();
		p9.Parameters.Add("page", page);
		AnalyticsManager.LogEvent(p9);
    }

    /// <summary>
    /// Clicks go only to the Adjust target, unlike the displayed and not-displayed events, which
    /// use UnityGoogleFacebook.
    /// </summary>
    public static void TipSheetAdClicked(string source) {
		EventParameters p10 = new EventParameters(AnalyticsTarget.Adjust, "Tipsheet Ad Clicked");
		p10.Action = "Tipsheet Ad Clicked";
		p10.Label = RebarAnalyticsEvents.ProductionOrTest();
		p10.Parameters.Add("adTypeName", source);
		AnalyticsManager.LogEvent(p10);
		
    }

    public static void InboxAdNotDisplayed(string source) {
		EventParameters p11 = new EventParameters(AnalyticsTarget.UnityGoogleFacebook, "Inbox Ad Not Displayed");
		p11.Action = "Inbox Ad Not Displayed";
		p11.Label = RebarAnalyticsEvents.ProductionOrTest();
		p11.Parameters.Add("adTypeName", source);
		AnalyticsManager.LogEvent(p11);
    }

    public static void InboxAdDisplayed(string source) {
		EventParameters p12 = new EventParameters(AnalyticsTarget.UnityGoogleFacebook, "Inbox Ad Displayed");
		p12.Action = "Inbox Ad Displayed";
		p12.Label = RebarAnalyticsEvents.ProductionOrTest();
		p12.Parameters.Add("adTypeName", source);
		AnalyticsManager.LogEvent(p12);
    }

    /// <summary>
    /// Matches TipSheetAdClicked: inbox clicks are sent only to Adjust, with the ad source recorded
    /// as "adTypeName".
    /// </summary>
    public static void InboxAdClicked(string source) {
		EventParameters p13 = new EventParameters(AnalyticsTarget.Adjust, "Inbox Ad Clicked");
		p13.Action = "Inbox Ad Clicked";
		p13.Label = RebarAnalyticsEvents.ProductionOrTest();
		p13.Parameters.Add("adTypeName", source);
		AnalyticsManager.LogEvent(p13);
    }

    /// <summary>
    /// The caller's try count is passed through unchanged as the "try" parameter.
    /// </summary>
    public static void PickedLuckyStrike(int tryCount) {
		EventParameters p16 = new EventParameters(AnalyticsTarget.UnityGoogleFacebook, "Daily Strike Chosen");
		p16.Action = "Daily Strike Chosen";
		p16.Label = RebarAnalyticsEvents.ProductionOrTest();
		p16.Parameters.Add("try", tryCount);
		AnalyticsManager.LogEvent(p16);
    }
}
