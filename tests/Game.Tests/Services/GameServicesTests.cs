using System;
using System.Collections.Generic;
using Prime31;
using Rebar;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The framework's game-services facades over the Play Games stand-in. The game's side (catches
	/// reaching these through the config's actions) waits for the game cluster:
	/// /work/notes/pending-tests/ServicesTests.cs.
	/// </summary>
	public class GameServicesTests
	{
		static void SignIn(string id)
		{
			Environment.SetEnvironmentVariable("GAME_TEST_USER_ID", id);
			Environment.SetEnvironmentVariable("GAME_TEST_USER_NAME", "Ann Angler");
			GameServices.Authenticate();
		}

		static void SignOut()
		{
			Environment.SetEnvironmentVariable("GAME_TEST_USER_ID", null);
			Environment.SetEnvironmentVariable("GAME_TEST_USER_NAME", null);
			GameServices.LogOut();
		}

		static string NewID()
		{
			return Guid.NewGuid().ToString("N");
		}

		static List<LeaderboardScore> Load(string board)
		{
			List<LeaderboardScore> scores = null;
			LeaderboardsManager.LoadScores(board, LeaderboardScope.Weekly, false, TimeSpan.FromMinutes(1), s => scores = s);
			return scores;
		}

		[Fact]
		public void SubmittedScoreLoadsBackWithItsContextAndANewSubmitIsNotHiddenByTheCache()
		{
			string player = NewID(), board = NewID();
			SignIn(player);
			bool? submitted = null;
			LeaderboardsManager.SubmitScore(board, 1234, "lure|line|1", ok => submitted = ok);
			Assert.True(submitted);
			LeaderboardScore score = Assert.Single(Load(board));
			Assert.Equal((player, "Ann Angler", 1L, 1234L, "lure|line|1"), (score.PlayerID, score.DisplayName, score.Rank, score.Value, score.GetScoreContext()));

			LeaderboardsManager.SubmitScore(board, 2000, "lure|line|2");
			Assert.Equal(2000, Assert.Single(Load(board)).Value);
			SignOut();
		}

		[Fact]
		public void SignedOutSubmitFailsAndLoadAnswersEmpty()
		{
			SignOut();
			bool? submitted = null;
			LeaderboardsManager.SubmitScore(NewID(), 10, null, ok => submitted = ok);
			Assert.False(submitted);
			Assert.Empty(Load(NewID()));
		}

		[Fact]
		public void AcceptedQuestCompletesByItsEventAndIsClaimedOnce()
		{
			string quest = NewID(), eventId = NewID();
			PlayGameServices.TestAddQuest(new GPGQuest { questId = quest, name = "Catch two", questDescription = "Catch 2 fish", stateEnum = GPGQuestState.Open,
				currentMilestone = new GPGQuestMilestone { eventId = eventId, targetCount = 2, rewardData = "{\"awd\":{\"basic\":100}}" } });
			var raised = new List<string>();
			EventHandler<QuestEventArgs> accepted = (s, e) => raised.Add("accepted " + e.QuestID);
			EventHandler<QuestEventArgs> completed = (s, e) => raised.Add("completed " + e.AwardData);
			EventHandler<QuestEventArgs> claimed = (s, e) => raised.Add("claimed " + e.Name);
			QuestsManager.QuestAccepted += accepted;
			QuestsManager.QuestCompleted += completed;
			QuestsManager.QuestClaimed += claimed;
			try
			{
				SignIn(NewID());
				Assert.Equal(GPGQuestState.Open, QuestsManager.AllQuests[quest].stateEnum);
				QuestsManager.IncrementEvent(eventId, 1);
				QuestsManager.AcceptQuest(quest);
				QuestsManager.IncrementEvent(eventId, 1);
				QuestsManager.ClaimQuestReward(quest);
				QuestsManager.IncrementEvent(eventId, 1);
				QuestsManager.ClaimQuestReward(quest);
				QuestsManager.ClaimQuestReward(quest);
				Assert.Equal(new[] { "accepted " + quest, "completed {\"awd\":{\"basic\":100}}", "claimed Catch two" }, raised);
				Assert.Equal(GPGQuestState.Completed, QuestsManager.AllQuests[quest].stateEnum);
			}
			finally
			{
				QuestsManager.QuestAccepted -= accepted;
				QuestsManager.QuestCompleted -= completed;
				QuestsManager.QuestClaimed -= claimed;
				SignOut();
			}
			Assert.Empty(QuestsManager.AllQuests);
		}

		[Fact]
		public void StepsRiseToTheTotalNeverDownAndUnlockAtTheMaximum()
		{
			string achievement = NewID();
			SignIn(NewID());
			Assert.Null(AchievementsManager.GetMetadata(achievement));
			AchievementsManager.SetOrIncrementAchievementProgress(achievement, 1, 3, 10);
			AchievementsManager.SetOrIncrementAchievementProgress(achievement, 1, 2, 10);
			Assert.Equal((3, false), (AchievementsManager.GetMetadata(achievement).CompletedSteps, AchievementsManager.GetMetadata(achievement).Unlocked));
			AchievementsManager.SetOrIncrementAchievementProgress(achievement, 1, 12, 10);
			Assert.Equal((10, true), (AchievementsManager.GetMetadata(achievement).CompletedSteps, AchievementsManager.GetMetadata(achievement).Unlocked));
			SignOut();
			Assert.Null(AchievementsManager.GetMetadata(achievement));
		}

		[Fact]
		public void WorkWaitsForSignInAndAPromptRunsItsActionOnlyWhenItSignsIn()
		{
			SignOut();
			string achievement = NewID();
			var ran = new List<string>();
			GameServices.RunWhenLoggedIn(() => AchievementsManager.UnlockAchievementOnce(achievement));
			GameServices.PromptLogin("test", () => ran.Add("failed prompt"));
			Assert.Empty(ran);

			string player = NewID();
			Environment.SetEnvironmentVariable("GAME_TEST_USER_ID", player);
			Environment.SetEnvironmentVariable("GAME_TEST_USER_NAME", "Ann Angler");
			GameServices.PromptLogin("test", () => ran.Add("prompt " + GameServices.PlayerID));
			Assert.Equal(new[] { "prompt " + player }, ran);
			Assert.True(AchievementsManager.GetMetadata(achievement).Unlocked);
			SignOut();
		}
	}
}
