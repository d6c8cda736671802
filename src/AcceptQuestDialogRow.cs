/*
 * Shows one quest's name and its description with reward amounts rewritten, and removes itself
 * once that quest is accepted. AcceptQuest asks QuestsManager to accept it. The QuestAccepted
 * handler matches the quest ID, marks the row Finished and triggers its Disappear animation, and
 * FinishedHiding destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;
using Prime31;
using Rebar;
using System;
using System.Text.RegularExpressions;
using Rebar.Saving;

public class AcceptQuestDialogRow : MonoBehaviour
{
	const string PremiumRegexStr = @"\b([0-9,]+)\s*gold\b";
	const string BasicRegexStr = @"\b([0-9,]+)\s*silver\b";
	const string ExpRegexStr = @"\b([0-9,]+)\s*(((e)?xp(erience)?)|(r(e|a)p(utation)?))\b";

	GPGQuest Quest;
	public Text Title, Description;
	
	public bool Finished { get; private set; }

	public void Initialize(GPGQuest quest) {
		// Removing the handler before adding it keeps a reused row to a single handler when
		// Initialize runs again.
		QuestsManager.QuestAccepted -= HandleQuestAccepted;
		QuestsManager.QuestAccepted += HandleQuestAccepted;
		
		Quest = quest;
		Title.text = quest.name;
		Description.text = GetFormattedQuestDescription(quest.questDescription);
	}
	
	/// <summary>
	/// Gold, silver, then experience or reputation amounts are rewritten in that order; "1,500
	/// gold" is parsed with thousands separators to 1500 and replaced by the premium currency
	/// string, while "250 XP" becomes the white tilde markup followed by 250.
	/// </summary>
	public static string GetFormattedQuestDescription(string description) {
		description = Regex.Replace(description, PremiumRegexStr, PremiumFormat, RegexOptions.IgnoreCase);
		description = Regex.Replace(description, BasicRegexStr, BasicFormat, RegexOptions.IgnoreCase);
		description = Regex.Replace(description, ExpRegexStr, ExpFormat, RegexOptions.IgnoreCase);
		return description;
	}

	static string PremiumFormat(Match match)
	{
		var num = int.Parse(match.Groups[1].Captures[0].Value, System.Globalization.NumberStyles.AllowThousands);
		return CurrencyTypeExtensions.ToString(CurrencyType.Premium, num);
	}
	
	static string BasicFormat(Match match)
	{
		var num = int.Parse(match.Groups[1].Captures[0].Value, System.Globalization.NumberStyles.AllowThousands);
		return CurrencyTypeExtensions.ToString(CurrencyType.Basic, num);
	}
	
	static string ExpFormat(Match match)
	{
		var num = int.Parse(match.Groups[1].Captures[0].Value, System.Globalization.NumberStyles.AllowThousands);
		return "<color=white>~</color>" + num.ToString ("N0");
	}
	
	void OnDestroy() {
		QuestsManager.QuestAccepted -= HandleQuestAccepted;
	}

	void HandleQuestAccepted(object sender, QuestEventArgs e)
	{
		if (e.QuestID == Quest.questId) {
			Finished = true;
			GetComponent<Animator>().SetTrigger("Disappear");
		}
	}
	
	public void FinishedHiding()
	{
		Destroy(gameObject);
	}

	public void AcceptQuest()
	{
		QuestsManager.AcceptQuest(Quest.questId);
	}
}
