// Stand-in for Prime31's Google Play Game Services plugin (PlayGameServices, GPGManager): sign-in, achievements, leaderboards, quests and events, kept locally, with the game's achievements and quests as defined in its data file (e.g. stubs/Prime31/playgames.json); its screens write to the log; nothing calls the network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Prime31 {
	public enum GPGLeaderboardTimeScope {
		Today = 1,
		ThisWeek = 2,
		AllTime = 3,
	}

	public class GPGPlayerInfo {
		public string playerId;
		public string name;
	}

	public class GPGAchievementMetadata {
		public string achievementId;
		public string name;
		public string achievementDescription;
		public int numberOfSteps;
		public int completedSteps;
		public bool isUnlocked;
	}

	public class GPGScore {
		public string leaderboardId;
		public string playerId;
		public string displayName;
		public long value;
		/// <summary>1 for the best score of the loaded scope.</summary>
		public long rank;
		public string scoreTag;
	}

	/// <summary>
	/// Signed out until authenticate() is called; it then signs in as the local user named by the
	/// environment variables GAME_TEST_USER_ID and GAME_TEST_USER_NAME, and fails as cancelled where
	/// those are unset. It keeps what it is handed (unlocked achievements and steps per player, submitted
	/// scores per leaderboard, quest progress per player) so that loading returns what was submitted. The
	/// achievements and quests defined on the console are read from playgames.json in its Prime31 folder
	/// beside the build. Calls complete at once and raise their GPGManager events on the caller's (main) thread.
	/// </summary>
	public static class PlayGameServices {
		class Definitions {
			public List<GPGAchievementMetadata> achievements;
			public List<GPGQuest> quests;
		}

		class Submission {
			public string leaderboardId;
			public GPGPlayerInfo player;
			public long value;
			public string scoreTag;
			public DateTime time;
		}

		static GPGPlayerInfo signedIn;
		static readonly Dictionary<string, GPGAchievementMetadata> achievements = new Dictionary<string, GPGAchievementMetadata>();
		static readonly Dictionary<string, GPGAchievementMetadata> definedAchievements = new Dictionary<string, GPGAchievementMetadata>();
		static readonly List<Submission> submissions = new List<Submission>();
		static readonly List<GPGQuest> quests = new List<GPGQuest>();
		static readonly Dictionary<string, List<GPGQuest>> playerQuests = new Dictionary<string, List<GPGQuest>>();

		/// <summary>The quest the player picks in the quest list screen, set by the host or a test like Input; null: none.</summary>
		public static string QuestListPick;

		static PlayGameServices() {
			var definitions = JsonSerializer.Deserialize<Definitions>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Prime31", "playgames.json")), new JsonSerializerOptions { IncludeFields = true });
			foreach (GPGAchievementMetadata achievement in definitions.achievements) {
				definedAchievements[achievement.achievementId] = achievement;
			}
			quests.AddRange(definitions.quests);
		}

		public static void authenticate() {
			string id = Environment.GetEnvironmentVariable("GAME_TEST_USER_ID");
			string name = Environment.GetEnvironmentVariable("GAME_TEST_USER_NAME");
			if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(name)) {
				signedIn = null;
				GPGManager.AuthenticationFailed("Sign-in cancelled");
				return;
			}
			signedIn = new GPGPlayerInfo { playerId = id, name = name };
			GPGManager.AuthenticationSucceeded(id);
		}

		public static void signOut() {
			signedIn = null;
		}

		public static bool isSignedIn() {
			return signedIn != null;
		}

		/// <summary>The signed-in player, or null.</summary>
		public static GPGPlayerInfo getLocalPlayerInfo() {
			return signedIn == null ? null : new GPGPlayerInfo { playerId = signedIn.playerId, name = signedIn.name };
		}

		#region Achievements

		static GPGAchievementMetadata Achievement(string achievementId) {
			string key = signedIn.playerId + "\n" + achievementId;
			GPGAchievementMetadata achievement;
			if (!achievements.TryGetValue(key, out achievement)) {
				achievement = new GPGAchievementMetadata { achievementId = achievementId };
				achievements[key] = achievement;
			}
			return achievement;
		}

		/// <summary>Ignored while signed out.</summary>
		public static void unlockAchievement(string achievementId, bool showsCompletionNotification = true) {
			if (signedIn != null) {
				Achievement(achievementId).isUnlocked = true;
			}
		}

		/// <summary>Adds steps; ignored while signed out. The caller unlocks the achievement when its steps are complete.</summary>
		public static void incrementAchievement(string achievementId, int numSteps) {
			if (signedIn != null) {
				Achievement(achievementId).completedSteps += numSteps;
			}
		}

		/// <summary>The defined achievements and those the signed-in player unlocked or stepped, with the player's progress; empty while signed out.</summary>
		public static List<GPGAchievementMetadata> getAllAchievementMetadata() {
			if (signedIn == null) {
				return new List<GPGAchievementMetadata>();
			}
			string prefix = signedIn.playerId + "\n";
			var ids = definedAchievements.Keys.Concat(achievements.Where(e => e.Key.StartsWith(prefix, StringComparison.Ordinal)).Select(e => e.Value.achievementId)).Distinct();
			return ids.Select(id => {
				GPGAchievementMetadata defined, progress;
				definedAchievements.TryGetValue(id, out defined);
				achievements.TryGetValue(prefix + id, out progress);
				return new GPGAchievementMetadata { achievementId = id, name = defined?.name, achievementDescription = defined?.achievementDescription, numberOfSteps = defined?.numberOfSteps ?? 0,
					completedSteps = progress?.completedSteps ?? 0, isUnlocked = progress?.isUnlocked ?? false };
			}).ToList();
		}

		/// <summary>The achievements screen: logs the signed-in player's achievements.</summary>
		public static void showAchievements() {
			foreach (GPGAchievementMetadata achievement in getAllAchievementMetadata()) {
				Debug.Log("Play Games achievement: " + achievement.name + " (" + achievement.achievementId + ") " + (achievement.isUnlocked ? "unlocked" : achievement.completedSteps + "/" + achievement.numberOfSteps));
			}
		}

		// Test-only (not Prime31 API): achievements are defined on the Play Games console; a test's own call defines one.
		public static void TestDefineAchievement(string achievementId, string name, string description, int numberOfSteps) {
			definedAchievements[achievementId] = new GPGAchievementMetadata { achievementId = achievementId, name = name, achievementDescription = description, numberOfSteps = numberOfSteps };
		}

		#endregion

		#region Leaderboards

		public static void submitScore(string leaderboardId, long score, string scoreTag = "") {
			if (signedIn == null) {
				GPGManager.SubmitScoreFailed(leaderboardId, "Not signed in");
				return;
			}
			submissions.Add(new Submission { leaderboardId = leaderboardId, player = getLocalPlayerInfo(), value = score, scoreTag = scoreTag, time = DateTime.UtcNow });
			GPGManager.SubmitScoreSucceeded(leaderboardId);
		}

		/// <summary>
		/// Each player's best score submitted in the time scope (days and weeks, from Sunday, in UTC), best
		/// first. Social scores are the signed-in player's own, the only player in the stand-in's circles.
		/// </summary>
		public static void loadScoresForLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope, bool isSocial) {
			if (signedIn == null) {
				GPGManager.LoadScoresFailed(leaderboardId, "Not signed in");
				return;
			}
			DateTime today = DateTime.UtcNow.Date;
			DateTime from = timeScope == GPGLeaderboardTimeScope.Today ? today
				: timeScope == GPGLeaderboardTimeScope.ThisWeek ? today.AddDays(-(int)today.DayOfWeek)
				: DateTime.MinValue;
			List<GPGScore> scores = submissions
				.Where(s => s.leaderboardId == leaderboardId && s.time >= from && (!isSocial || s.player.playerId == signedIn.playerId))
				.GroupBy(s => s.player.playerId)
				.Select(g => g.OrderByDescending(s => s.value).First())
				.OrderByDescending(s => s.value)
				.Select((s, i) => new GPGScore { leaderboardId = leaderboardId, playerId = s.player.playerId, displayName = s.player.name, value = s.value, rank = i + 1, scoreTag = s.scoreTag })
				.ToList();
			GPGManager.LoadScoresSucceeded(leaderboardId, scores);
		}

		/// <summary>The leaderboards screen: logs each leaderboard's best score of all time.</summary>
		public static void showLeaderboards() {
			if (signedIn != null) {
				foreach (Submission best in submissions.GroupBy(s => s.leaderboardId).Select(g => g.OrderByDescending(s => s.value).First())) {
					Debug.Log("Play Games leaderboard " + best.leaderboardId + ": " + best.player.name + " " + best.value);
				}
			}
		}

		#endregion

		#region Quests and events

		/// <summary>The signed-in player's quests: each defined quest, open until the player accepts it.</summary>
		static List<GPGQuest> Quests() {
			List<GPGQuest> list;
			if (!playerQuests.TryGetValue(signedIn.playerId, out list)) {
				playerQuests[signedIn.playerId] = list = new List<GPGQuest>();
			}
			foreach (GPGQuest quest in quests.Where(q => !list.Any(p => p.questId == q.questId))) {
				GPGQuestMilestone milestone = quest.currentMilestone;
				list.Add(new GPGQuest { questId = quest.questId, name = quest.name, questDescription = quest.questDescription, stateEnum = GPGQuestState.Open,
					currentMilestone = new GPGQuestMilestone { eventId = milestone.eventId, rewardData = milestone.rewardData, targetCount = milestone.targetCount } });
			}
			return list;
		}

		/// <summary>The quest list screen: logs the quests; the player accepts the open quest QuestListPick names (raising questListLauncherAcceptedQuestEvent).</summary>
		public static void showQuestList() {
			foreach (GPGQuest quest in getAllQuests()) {
				Debug.Log("Play Games quest: " + quest.name + " (" + quest.questId + ") " + quest.stateEnum);
			}
			if (QuestListPick != null && acceptQuest(QuestListPick)) {
				GPGManager.QuestListLauncherAcceptedQuest(Quests().Find(q => q.questId == QuestListPick));
			}
		}

		/// <summary>The quests known to the stand-in; empty while signed out.</summary>
		public static List<GPGQuest> getAllQuests() {
			return signedIn == null ? new List<GPGQuest>() : new List<GPGQuest>(Quests());
		}

		/// <summary>Accepts an open quest; false when signed out or the quest is not open.</summary>
		public static bool acceptQuest(string questId) {
			GPGQuest quest = signedIn == null ? null : Quests().Find(q => q.questId == questId);
			if (quest == null || quest.stateEnum != GPGQuestState.Open) {
				return false;
			}
			quest.stateEnum = GPGQuestState.Accepted;
			quest.acceptedTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			quest.currentMilestone.stateEnum = GPGQuestMilestoneState.Accepted;
			return true;
		}

		/// <summary>
		/// Counts the steps towards the milestones of accepted quests that follow this event. A milestone that
		/// reaches its target completes its quest and raises GPGManager.questCompletedEvent. Ignored while
		/// signed out.
		/// </summary>
		public static void incrementEvent(string eventId, int steps) {
			if (signedIn == null) {
				return;
			}
			foreach (GPGQuest quest in Quests().ToList()) {
				GPGQuestMilestone milestone = quest.currentMilestone;
				if (quest.stateEnum == GPGQuestState.Accepted && milestone.stateEnum == GPGQuestMilestoneState.Accepted && milestone.eventId == eventId) {
					milestone.currentCount = Math.Min(milestone.currentCount + steps, milestone.targetCount);
					if (milestone.currentCount >= milestone.targetCount) {
						milestone.stateEnum = GPGQuestMilestoneState.Completed;
						quest.stateEnum = GPGQuestState.Completed;
						GPGManager.QuestCompleted(quest);
					}
				}
			}
		}

		/// <summary>Claims the reward of a completed quest's milestone once; false otherwise.</summary>
		public static bool claimQuestMilestone(string questId) {
			GPGQuest quest = signedIn == null ? null : Quests().Find(q => q.questId == questId);
			if (quest == null || quest.currentMilestone.stateEnum != GPGQuestMilestoneState.Completed) {
				return false;
			}
			quest.currentMilestone.stateEnum = GPGQuestMilestoneState.REPORTED;
			return true;
		}

		// Test-only (not Prime31 API): quests are defined on the Play Games console; a test's own call adds one.
		public static void TestAddQuest(GPGQuest quest) {
			quests.Add(quest);
		}

		#endregion
	}

	public static class GPGManager {
		/// <summary>The signed-in player's id.</summary>
		public static event Action<string> authenticationSucceededEvent;
		public static event Action<string> authenticationFailedEvent;
		/// <summary>The leaderboard's id.</summary>
		public static event Action<string> submitScoreSucceededEvent;
		/// <summary>The leaderboard's id and the error.</summary>
		public static event Action<string, string> submitScoreFailedEvent;
		/// <summary>The leaderboard's id and its scores, best first.</summary>
		public static event Action<string, List<GPGScore>> loadScoresSucceededEvent;
		/// <summary>The leaderboard's id and the error.</summary>
		public static event Action<string, string> loadScoresFailedEvent;
		public static event Action<GPGQuest> questCompletedEvent;
		public static event Action<GPGQuest> questListLauncherAcceptedQuestEvent;

		internal static void AuthenticationSucceeded(string playerId) { authenticationSucceededEvent?.Invoke(playerId); }
		internal static void AuthenticationFailed(string error) { authenticationFailedEvent?.Invoke(error); }
		internal static void SubmitScoreSucceeded(string leaderboardId) { submitScoreSucceededEvent?.Invoke(leaderboardId); }
		internal static void SubmitScoreFailed(string leaderboardId, string error) { submitScoreFailedEvent?.Invoke(leaderboardId, error); }
		internal static void LoadScoresSucceeded(string leaderboardId, List<GPGScore> scores) { loadScoresSucceededEvent?.Invoke(leaderboardId, scores); }
		internal static void LoadScoresFailed(string leaderboardId, string error) { loadScoresFailedEvent?.Invoke(leaderboardId, error); }
		internal static void QuestCompleted(GPGQuest quest) { questCompletedEvent?.Invoke(quest); }
		internal static void QuestListLauncherAcceptedQuest(GPGQuest quest) { questListLauncherAcceptedQuestEvent?.Invoke(quest); }
	}
}
