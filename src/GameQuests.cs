/*
 * Connects QuestsManager events to NotificationCenter and applies quest awards to the save game.
 * BecomeCurrentGame and ResignCurrentGame must be called in pairs, or the handlers run more than
 * once per event. A completed quest posts a notification carrying the parsed award and the quest
 * details, which the award JSON may override. A claimed quest applies its award at most once for
 * each quest ID seen by this object.
 */
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Saving;
using Rebar.Util;

public class GameQuests
{
	#region Managing Current Game Instance

	private const string PremiumCurrencySpentEvent = "PREMIUM_CURRENCY_SPENT_EVENT_ID";
	public const string QuestCompletedNotification = "GameQuestsCompleted";
	public const string QuestAcceptedNotification = "GameQuestsAccepted";
	public const string QuestKey = "quest";
	public const string AwardKey = "award";
	private readonly SaveGame Game;
	private HashSet<string> RecentlyClaimedQuests;

	public GameQuests(SaveGame game)
	{
		Game = game;
	}
		
	public void BecomeCurrentGame()
	{
		QuestsManager.QuestAccepted += QuestAccepted;
		QuestsManager.QuestCompleted += QuestCompleted;
		QuestsManager.QuestClaimed += QuestClaimed;
	}

	public void ResignCurrentGame()
	{
		QuestsManager.QuestAccepted -= QuestAccepted;
		QuestsManager.QuestCompleted -= QuestCompleted;
		QuestsManager.QuestClaimed -= QuestClaimed;
	}

	#endregion

	void QuestCompleted(object sender, QuestEventArgs e)
	{
		// If the award data does not parse, no completion notification is posted.
		var json = JSONObject.Parse(e.AwardData);
		if(json != null)
		{
			AwardData award = ParseAward(json, e);
			
			bool questDataChanged = json.ContainsKey("title") || json.ContainsKey("description");
			if (questDataChanged) {
				// The award JSON may supply a new title or description, and the event args are
				// rebuilt with them while the rest is kept.
				e = new QuestEventArgs(e.QuestID, 
				                       json.ContainsKey("title") ? json.GetString("title") : e.Name, 
				                       json.ContainsKey("description") ? json.GetString("description") : e.Description, 
				                       e.AwardData
			    );
			}
			
    		NotificationCenter.DefaultCenter.PostNotification(
    			QuestCompletedNotification, 
    			this, 
    			new Dictionary<string, object> {
                	{ AwardKey, award},
	    			{ QuestKey, e }
    			}
    		);
		}
	}

	void QuestAccepted(object sender, QuestEventArgs e)
	{
		NotificationCenter.DefaultCenter.PostNotification(
			QuestAcceptedNotification, 
			this, 
			new Dictionary<string, object> {
				{ QuestKey, e }
			}
		);
	}

	void QuestClaimed(object sender, QuestEventArgs e)
	{
		if (RecentlyClaimedQuests == null) {
			RecentlyClaimedQuests = new HashSet<string>();
		}
		// HashSet.Add returns false for an ID already present, so repeated claim events are
		// ignored. The ID is recorded before parsing, so a claim with bad award data is not
		// retried either.
		if (!RecentlyClaimedQuests.Add(e.QuestID)) {
			return;
		}

		var json = JSONObject.Parse(e.AwardData);
		if(json != null)
		{
			AwardData award = ParseAward(json, e);
			award.ApplyAwards(Game, GameQuests.QuestKey);
		}
	}

	/// <summary>
	/// Returns an empty AwardData when "awd" is missing or is not an object, so callers never get
	/// null.
	/// </summary>
	AwardData ParseAward(JSONObject awardJson, QuestEventArgs e)
	{
		if (awardJson.ContainsKey("awd")) {
			JSONObject awd = awardJson.GetObject("awd");
			if (awd != null) {
				return AwardDataParser.Instance.ConstructFromDictionary(awd.ToDictionary(), null);
			}
		}
		return new AwardData();
	}

	public void IncrementEvent(string eventId, int steps = 1)
	{
		// Zero or negative steps and null or empty event IDs are dropped before they reach
		// QuestsManager.
		if (steps > 0 && !string.IsNullOrEmpty(eventId)) {
			QuestsManager.IncrementEvent(eventId, steps);
		}
	}
}
