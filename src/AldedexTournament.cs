using System;
using Rebar.Sauron.TeamPlay;
using Rebar.Saving;
using Rebar.Util;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using System.Linq;


/// <summary>
/// Customizes the base TeamPlay tournament class with game-specific concepts.
/// </summary>
public class AldedexTournament : Tournament
{
    /// <summary>
    /// This is a configurable amount of time to snap the results within.
    /// Gives us a little margin for cron to run the tournament cleanup
    /// before asking the client to evaluate the results.
    /// </summary>
    public static readonly TimeSpan TournamentBufferTime = TimeSpan.FromMinutes(5);
    
	/// <summary>
	/// Display phases returned by DisplayState, in time order.
	/// </summary>
	public enum UIState
	{
		NotStarted,
		Active,
		ProcessingResults,
		Expired,
	}

	private Dictionary<string, object> TournamentInfo { get { return TournamentData.GetChildDictionary("tournamentInfo"); } }
	private Dictionary<string, object> LocationInfo { get { return TournamentData.GetChildDictionary("locationInfo"); } }
	/// <summary>
	/// -1 marks the fee as not yet read. WillUpdate restores it.
	/// </summary>
	private SecureValue EntryFeeValue = -1;

	private Dictionary<string, object> parsedTournamentData;
	/// <summary>
	/// The parsed result is cached on first access. If parsing yields nothing it stays null, and
	/// the next access parses again.
	/// </summary>
	public override Dictionary<string, object> TournamentData { get {
			if (parsedTournamentData == null) {
                JSONObject tournamentJSON = JSONObject.Parse(RawTournamentData);
                if (!string.IsNullOrEmpty(RawPlayerTournamentData)) {
                    // If the user has played in this tournament, we need to merge their player tournament data with
                    // the tournament data.
                    JSONObject playerJSON = JSONObject.Parse(RawPlayerTournamentData);
                    if (playerJSON != null) {
                        // Falls back to the tournament data alone when the merge returns null.
                        tournamentJSON = tournamentJSON.MergedObject(playerJSON) ?? tournamentJSON;
                    }
                }
                if (tournamentJSON != null) {
                    parsedTournamentData = tournamentJSON.ToDictionary();
                }
			}
			return parsedTournamentData; } }
	private EvaluatedTournament completionAction;
	private TeamPlayPrizeGroup[] winnings;

	public AldedexTournament (Rebar.Sauron.TeamPlay.TeamPlaySession session, long tournamentID) : base (session, tournamentID)
	{
	}

	/// <summary>
	/// Called by the tournament session when a tournament has been loaded or refreshed, so the instance can reset any cached data.
	/// </summary>
	public override void WillUpdate()
	{
		// Clears the values derived from tournament data so the next read rebuilds them from the
		// refreshed data.
		parsedTournamentData = null;
		EntryFeeValue = -1;
		completionAction = null;
		winnings = null;
	}

	/// <summary>
	/// Gets the title of the tournament, as set by the server.
	/// </summary>
	/// <value>The title.</value>
	public string Title
	{
		get { return TournamentInfo.Get("title", "Fish Extravaganza!"); }
	}

	/// <summary>
	/// Gets the condition text shown in the tournament UI. This is a fixed string that represents the nature
	/// of the tournament as a whole.
	/// </summary>
	/// <value>The condition.</value>
	public string Condition
	{
		get { return TournamentInfo.Get("condition", "Highest Fish Count"); }
	}
	
	/// <summary>
	/// The minimum level to enter this tournament
	/// </summary>
	public int MinimumLevel {
		get { return TournamentInfo.GetValueType<int>("minLevel", 0); }
	}
	
	/// <summary>
	/// The maximum level eligible for this tournament, or -1 if there is
	/// no maximum
	/// </summary>
	public int MaximumLevel {
		// -1 means no upper level limit.
		get { return TournamentInfo.GetValueType<int>("maxLevel", -1); }
	}
	
	/// <summary>
	/// Gets the maximum number of results shown in the tournament leaderboard.
	/// </summary>
	public int DisplayCount {
		get { return TournamentInfo.GetValueType<int>("displayCount", 0); }
	}
	
	/// <summary>
	/// Gets the calculated cost of entering the tournament.
	/// </summary>
	public int EntryFee {
		get {
			// Read once per update, defaulting to 100 when "fee" is absent. A negative stored fee
			// is never cached and is reread on each access.
			if (EntryFeeValue < 0) {
				EntryFeeValue = TournamentInfo.GetValueType<int>("fee", 100);
			}
			return EntryFeeValue;
		}
	}
	
	/// <summary>
	/// Returns the type of currency required to enter.
	/// </summary>
	/// <value>The type of the entry fee.</value>
	public CurrencyType EntryFeeCurrency {
		// The "premium" flag alone picks the currency. The fee amount is the same key either way.
		get { return TournamentInfo.GetValueType<bool>("premium", false) ? CurrencyType.Premium : CurrencyType.Basic; }
	}
	
	/// <summary>
	/// True if the entry fee can be paid by watching a video.
	/// </summary>
	public bool EntryFeeIsVideo {
		get { return TournamentInfo.GetValueType<bool>("entryVideo", false); }
	}

	/// <summary>
	/// Determines whether the tournament entry dialog should first ask for the player's contact info.
	/// </summary>
	public bool AsksContactInfo {
		get { return TournamentInfo.GetValueType<bool>("asksContactInfo", false); }
	}

	/// <summary>
	/// True if the player is allowed retry the tournament if caught cheating.
	/// </summary>
	/// <value><c>true</c> if retryable; otherwise, <c>false</c>.</value>
	public bool Retryable
	{
		// Unlike the other flags, this one defaults to true when absent.
		get { return TournamentInfo.GetValueType<bool>("retryable", true); }
	}

	/// <summary>
	/// True if the eligibility alert should be displayed.
	/// </summary>
	/// <value><c>true</c> if ok to dislay; otherwise, <c>false</c>.</value>
	public bool DisplayEligibilityAlert
	{
		get { return TournamentInfo.GetValueType<bool>("displayEligibilityAlert", false); }
	}
	
	
	/// <summary>
	/// Text for the eligibilty Alert text.
	/// </summary>
	/// <value>The text for eligibility to play in next tournament.</value>
	public string EligibilityAlertText
	{
		get { return TournamentInfo.Get("eligibilityAlertText", String.Empty); }
	}

	/// <summary>
	/// Gets the title used when asking the player to claim a prize.
	/// </summary>
	/// <value>The claim message title.</value>
	public string ClaimMessageTitle
	{
		get { return TournamentInfo.Get("claimMessageTitle", String.Empty); }
	}

	/// <summary>
	/// Gets the message used when asking the player to claim a prize.
	/// </summary>
	/// <value>The claim message.</value>
	public string ClaimMessage
	{
		get { return TournamentInfo.Get("claimMessage", String.Empty); }
	}

	/// <summary>
	/// Gets the amount of game time the player will have in their outing.
	/// </summary>
	/// <value>The duration of tournament gameplay.</value>
	public TimeSpan OutingDuration
	{
		// Stored in seconds. The configured default applies when the key is absent.
		get { return TimeSpan.FromSeconds(TournamentInfo.GetValueType<float>("outingDuration", GameplayConfigurationConstants.Instance.DefaultTournamentOutingLength)); }
	}
	
	/// <summary>
	/// Gets the amount of extra game time the player will earn beyond the outing duration if
	/// they catch many fish and/or large fish.
	/// </summary>
	/// <value>The extra time.</value>
	public TimeSpan ExtraTime
	{
		get { return TimeSpan.FromSeconds(TournamentInfo.GetValueType<float>("extraTime", 0)); }
	}

	/// <summary>
	/// Gets the instance of Weather associated with the tournament.
	/// </summary>
	/// <value>The weather.</value>
	public WeatherType Weather
	{
		get
		{
			var weatherString = LocationInfo.Get<string, string, object>("weather", null);
			try {
				// Parsing ignores case. A missing or unrecognised value makes Enum.Parse throw,
				// and the result falls back to Sunny.
				return (WeatherType)System.Enum.Parse(typeof(WeatherType), weatherString, true);
			} catch (System.Exception) {
				Debug.Log("Invalid weather type " + weatherString);
				return WeatherType.Sunny;
			}
		}
	}

	/// <summary>
	/// Gets the water condition type associated with the tournament.
	/// </summary>
	/// <value>The water condition.</value>
	public WaterConditionType WaterCondition
	{
		get
		{
			var waterConditionString = LocationInfo.Get<string, string, object>("waterCondition", null);
			// Without an explicit water condition, one is derived from the weather.
			if (waterConditionString == null) { return Weather.WaterCondition(0f); }
			try {
				return (WaterConditionType)System.Enum.Parse(typeof(WaterConditionType), waterConditionString, true);
			} catch (System.Exception) {
				Debug.Log("Invalid water condition type " + waterConditionString);
				return Weather.WaterCondition(0f);
			}
		}
	}

	/// <summary>
	/// Determines what, if any, actions should be applied when the tournament completes.
	/// </summary>
	/// <value>The completion action.</value>
	public EvaluatedTournament Completion {
		get {
			if (completionAction == null) {
				completionAction = new EvaluatedTournament(TournamentData.GetChildDictionary("completion"));
			}
			
			return completionAction;
		}
	}
	
	/// <summary>
	/// Based on the player's rules table results, returns the corresponding prize group. Returns null if there isn't
	/// one.
	/// </summary>
	public TeamPlayPrizeGroup CurrentPlayerPrize() {
		var context = new EvaluatorVariables();
		this.AddToContext(context);
		// The first matching group in "winnings" order wins, so list order sets priority. Returns
		// null when none match.
		foreach(var prizeGroup in Winnings) {
			// A condition counts as met when it evaluates to any nonzero number.
			if (NumberUtil.IsNonZero(prizeGroup.Condition.GetValue(context)))
				return prizeGroup;
		}
		return null;
	}
	
	/// <summary>
	/// Adds tournament data to an evaluation context for use by evaluators.
	/// </summary>
	/// <param name="context">Context.</param>
	public void AddToContext(EvaluatorVariables context)
	{
		var playerScore = PlayerScore;
		context.SetVariable("tournamentID", (double)TournamentID);
		context.SetVariable("tournamentScheduleID", (double)TournamentSchedule.TournamentScheduleID);
		// Sets a per-lake flag named "Lake." plus the lake ID to 1, so prize conditions can test
		// which lake this is.
		context.SetVariable("Lake." + this.Lake.ID, 1d);
		if (playerScore != null)
		{
			context.SetVariable("tournamentPlace", (double)playerScore.OverallRank);
			context.SetVariable("tournamentPlayers", (double)RegisteredPlayers);
			// Rank over players; rank 3 of 60 gives 0.05. Both operands are doubles, so zero
			// players gives infinity or NaN rather than an exception.
			context.SetVariable("tournamentPercentile", (double)playerScore.OverallRank/(double)RegisteredPlayers);
		}
	}
	
	/// <summary>
	/// Returns the lake associated with this tournament.
	/// </summary>
	public Lake Lake {
		get {
			var tournamentScheduleId = TournamentSchedule.TournamentScheduleID;
			var lakes = TackleBox.Instance.Lakes;
			// Null when no lake shares this tournament's schedule ID.
			return lakes.FirstOrDefault(l => l.TournamentScheduleID == tournamentScheduleId);
		}
	}
	
	/// <summary>
	/// Returns the time at which the app begins processing the tournaments results.
	/// </summary>
	/// <value>The processing end date.</value>
	public DateTime BufferedEndDate {
		// With an 18:00 end this is 17:55, five minutes earlier.
		get { return EndDate - AldedexTournament.TournamentBufferTime; }
	}
	
	/// <summary>
	/// Gets a value indicating the status of the tournament for the purposes of displaying it.
	/// </summary>
	/// <returns>The state for the specified time.</returns>
	/// <param name="time">Current time.</param>
	public UIState DisplayState(DateTime time)
	{
		// The order of checks matters: expiry first, then not started, then the buffer. With a
		// 12:00 to 18:00 tournament, 11:59 is NotStarted, 17:57 is ProcessingResults and 18:00 is
		// Expired.
		if (time >= EndDate) { return UIState.Expired; }
		if (time < StartDate) { return UIState.NotStarted; }
		if (time >= BufferedEndDate) { return UIState.ProcessingResults; }
		return UIState.Active;
	}

	/// <summary>
	/// Gets the prize groups for the tournament. A player must receive at least one prize
	/// in any prize group for which their current results meet that group's condition.
	/// </summary>
	/// <value>The winnings.</value>
	public TeamPlayPrizeGroup[] Winnings
	{
		get { return GetPrizes("winnings", ref winnings); }
	}

	/// <summary>
	/// Helper to extract arrays of prizes down to one-per-prize-group.
	/// </summary>
	/// <returns>The prizes.</returns>
	/// <param name="dictionaryName">Dictionary name.</param>
	/// <param name="loadedPrizes">Loaded prizes.</param>
	TeamPlayPrizeGroup[] GetPrizes(string dictionaryName, ref TeamPlayPrizeGroup[] loadedPrizes)
	{
		if (loadedPrizes == null)
		{
			// Filled through the ref field once, until WillUpdate clears it.
			loadedPrizes = LoadPrizes(TournamentData.GetList(dictionaryName, '\0'));
		}
		return loadedPrizes;
	}
	
	TeamPlayPrizeGroup[] LoadPrizes(List<object> prizeList)
	{
		// A missing list gives an empty array. Non-dictionary entries are dropped, so array
		// indexes can differ from positions in the raw list.
		if (prizeList == null) { return new TeamPlayPrizeGroup[0]; }
		var results = new List<TeamPlayPrizeGroup>();
		foreach(var obj in prizeList)
		{
			if ((obj as Dictionary<string, object>) != null)
			{
				results.Add(new TeamPlayPrizeGroup(obj as Dictionary<string, object>));
			}
		}
		
		return results.ToArray();
	}

	/// <summary>
	/// Gets the view configuration.
	/// </summary>
	/// <returns>The view configuration.</returns>
	public Dictionary<string, object> GetViewConfiguration(string viewName)
	{
		return TournamentInfo.GetChildDictionary(new string[] {"viewConfiguration", viewName});
	}

	/// <summary>
	/// Called when the "Share" button is pressed.
	/// </summary>
	public void ShareOnFBFeed(FacebookDelegate<IAppRequestResult> callback = null)
	{
		string title = "Check out this new fishing tournament: " + Title + "!";
		string message = "Can you win this tournament?";
		string actionTitle = "Aldedex Daily Catch";
		FB.AppRequest(title, null, null, null, 40, message, actionTitle, callback);
	}

	/// <summary>
	/// Creates a tournament instance for use in unit tests of classes that use it. The tournament can't actually be played because
	/// it lacks a valid server-assigned ID. Essential data (start/end time and max players) should be specified.
	/// </summary>
	/// <returns>The tournament for unit tests.</returns>
	/// <param name="session">Session associated with the (fake) tournament.</param>
	/// <param name="tournamentId">Tournament identifier.</param>
	/// <param name="startTime">Start time.</param>
	/// <param name="endTime">End time.</param>
	/// <param name="maxPlayers">Max players.</param>
	public static AldedexTournament CreateTournamentForUnitTests(TeamPlaySession session, long tournamentId, DateTime startTime, DateTime endTime, int maxPlayers)
	{
		AldedexTournament tournament = new AldedexTournament(session, tournamentId);
		tournament.StartDate = startTime;
		tournament.EndDate = endTime;
		tournament.MaxPlayers = maxPlayers;
		return tournament;
	}
	
	/// <summary>
	/// Retreives the description for a particular prize
	/// </summary>
	/// <param name="place">Place.</param>
	public string PrizeDescription(int place)
	{
		var winnings = new List<Dictionary<string, object>>();
		foreach (Dictionary<string, object> winnerDict in TournamentData.GetList("winnings"))
		{
			winnings.Add(winnerDict);
		}
		// place is a zero-based index into the raw "winnings" list. Past the end it returns an
		// empty string.
		if (place >= winnings.Count)
		{
			return string.Empty;
		}
		return winnings[place].Get<string, string, object>("prizeDescription", string.Empty);
	}
	
	/// <summary>
	/// Retreives the display of a particular place
	/// </summary>
	/// <param name="place">Place.</param>
	public string PlaceDisplay(int place)
	{
		var winnings = new List<Dictionary<string, object>>();
		foreach (Dictionary<string, object> winnerDict in TournamentData.GetList("winnings"))
		{
			winnings.Add(winnerDict);
		}
		// Same zero-based indexing and empty result as PrizeDescription.
		if (place >= winnings.Count)
		{
			return string.Empty;
		}
		return winnings[place].Get<string, string, object>("placeDisplay", string.Empty);
	}
}
