using System;
using System.Collections.Generic;
using Prime31;

namespace Rebar {
	/// <summary>
	/// The signed-in player's quests on the platform and the events that count towards them. Events are
	/// raised with a null sender, QuestClaimed with the quest.
	/// </summary>
	public static class QuestsManager {
		public static event EventHandler<QuestEventArgs> QuestAccepted;
		public static event EventHandler<QuestEventArgs> QuestCompleted;
		public static event EventHandler<QuestEventArgs> QuestClaimed;
		public static event EventHandler QuestsLoaded;

		static QuestsManager() {
			GPGManager.questCompletedEvent += quest => {
				AllQuests[quest.questId] = quest;
				QuestCompleted?.Invoke(null, new QuestEventArgs(quest));
			};
			GPGManager.questListLauncherAcceptedQuestEvent += quest => QuestAccepted?.Invoke(null, new QuestEventArgs(Reload(quest.questId)));
		}

		/// <summary>Quests by ID, as last loaded; empty while signed out.</summary>
		public static Dictionary<string, GPGQuest> AllQuests { get; } = new Dictionary<string, GPGQuest>();

		public static bool IsSupported {
			get { return true; }
		}

		public static void RefreshQuests() {
			AllQuests.Clear();
			foreach (GPGQuest quest in PlayGameServices.getAllQuests()) {
				AllQuests[quest.questId] = quest;
			}
			QuestsLoaded?.Invoke(null, EventArgs.Empty);
		}

		public static void AcceptQuest(string questId) {
			if (PlayGameServices.acceptQuest(questId)) {
				QuestAccepted?.Invoke(null, new QuestEventArgs(Reload(questId)));
			}
		}

		static GPGQuest Reload(string questId) {
			return AllQuests[questId] = PlayGameServices.getAllQuests().Find(q => q.questId == questId);
		}

		/// <summary>A quest whose milestone this completes raises QuestCompleted.</summary>
		public static void IncrementEvent(string eventId, int steps) {
			PlayGameServices.incrementEvent(eventId, steps);
		}

		/// <summary>Raises QuestClaimed once for a quest whose milestone is complete.</summary>
		public static void ClaimQuestReward(string questId) {
			if (PlayGameServices.claimQuestMilestone(questId)) {
				GPGQuest quest = Reload(questId);
				QuestClaimed?.Invoke(quest, new QuestEventArgs(quest));
			}
		}

		/// <summary>The platform's own quests screen; a quest the player accepts there raises QuestAccepted.</summary>
		public static void ShowQuests() {
			PlayGameServices.showQuestList();
		}
	}

	public class QuestEventArgs : EventArgs {
		public QuestEventArgs(string questId, string name, string description, string awardData) {
			QuestID = questId;
			Name = name;
			Description = description;
			AwardData = awardData;
		}

		internal QuestEventArgs(GPGQuest quest)
			: this(quest.questId, quest.name, quest.questDescription, quest.currentMilestone.rewardData) {
		}

		public string QuestID { get; private set; }
		public string Name { get; private set; }
		public string Description { get; private set; }
		/// <summary>The milestone's reward data (JSON text).</summary>
		public string AwardData { get; private set; }
	}
}
