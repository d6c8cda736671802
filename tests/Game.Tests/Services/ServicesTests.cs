using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prime31;
using Rebar;
using Rebar.Saving;
using Rebar.Util;
using Servers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	/// <summary>Play Games achievements, quests and leaderboards reached by the game's catches, and the Facebook sign-in flows.</summary>
	public class ServicesTests
	{
		/// <summary>The stand-in user that Play Games and Facebook sign in as; null: sign-ins are cancelled.</summary>
		static void User(string id)
		{
			// Passing null removes the variable, which leaves no user to sign in as.
			Environment.SetEnvironmentVariable("GAME_TEST_USER_ID", id);
			// Every named user gets the same display name, which later tests expect as the player
			// name and as the leaderboard row's name.
			Environment.SetEnvironmentVariable("GAME_TEST_USER_NAME", id == null ? null : "Ann Angler");
		}

		static string SignIn()
		{
			// A new 32-digit hex GUID on each call, so each sign-in is as a player that no earlier
			// call used.
			string player = Guid.NewGuid().ToString("N");
			User(player);
			// Authenticate runs after User, so this sign-in picks up the new player's variables.
			GameServices.Authenticate();
			return player;
		}

		static void SignOut()
		{
			// The user is cleared first, so any sign-in attempted after this call is cancelled.
			User(null);
			GameServices.LogOut();
		}

		[Fact]
		public void CatchUnlocksTheConfigAchievementOnceAndATieredTrackStepsToAClaimableAward()
		{
			var save = TestSupport.NewSave();
			SignIn();
			try
			{
				// The platform's achievements come with the sign-in, so the tracks are listed before any catch.
				Assert.Single(save.Achievements.GetTieredAchievements(), t => t.TierID == "catch");
				var game = TestSupport.NewSoloGame(save);
				// The second catch checks that the first-catch unlock and its unclaimed award
				// still appear only once, while the platform's catch steps count to 2.
				game.CaughtFish(TestSupport.Bass());
				game.CaughtFish(TestSupport.Bass());
				Assert.True(save.Achievements.IsAchievementUnlocked(TackleBox.Instance.AllActions.Get<EvaluatedAchievement>("ach_first_catch")));
				Assert.Single(save.GameData.UnclaimedAwards, a => a.ID == "ach_first_catch");
				Assert.True(AchievementsManager.GetMetadata("ach_first_catch").Unlocked);

				// Each catch is a step of the "catch" track on the platform; its last step queues the award.
				Assert.Equal(2, AchievementsManager.GetMetadata("ach_catch_100").CompletedSteps);
				TieredAchievement track = save.Achievements.GetTieredAchievements().Single(t => t.TierID == "catch");
				// (0, -1) means the first tier is in progress and no tier is claimable yet.
				Assert.Equal((0, -1), (track.InProgressIndex, track.ClaimableIndex));
				// Setting the tracked count to 99 makes the next catch the 100th, which is the
				// track's last step, without 98 more catches.
				save.GameData.Achievements.SetTrackedData("fishCaught", 99);
				game.CaughtFish(TestSupport.Bass());
				// After the 100th catch, (-1, 0): no tier is in progress and tier 0 waits to be
				// claimed.
				Assert.Equal((-1, 0), (track.InProgressIndex, track.ClaimableIndex));
				Assert.True(AchievementsManager.GetMetadata("ach_catch_100").Unlocked);
			}
			finally
			{
				SignOut();
			}
		}

		[Fact]
		public void PlatformStepsRiseToTheTotalNeverDownAndUnlockAtTheMaximum()
		{
			// A fresh ID that the platform has never seen, so its metadata starts out null.
			string achievement = Guid.NewGuid().ToString("N");
			SignIn();
			try
			{
				Assert.Null(AchievementsManager.GetMetadata(achievement));
				AchievementsManager.SetOrIncrementAchievementProgress(achievement, 1, 3, 10);
				// A total of 2 is below the stored 3, so progress stays at 3 and never goes down.
				AchievementsManager.SetOrIncrementAchievementProgress(achievement, 1, 2, 10);
				Assert.Equal((3, false), (AchievementsManager.GetMetadata(achievement).CompletedSteps, AchievementsManager.GetMetadata(achievement).Unlocked));
				// A total of 12 exceeds the maximum of 10, so progress stops at 10 and the
				// achievement unlocks.
				AchievementsManager.SetOrIncrementAchievementProgress(achievement, 1, 12, 10);
				Assert.Equal((10, true), (AchievementsManager.GetMetadata(achievement).CompletedSteps, AchievementsManager.GetMetadata(achievement).Unlocked));
			}
			finally
			{
				SignOut();
			}
			// Once signed out, the same achievement has no metadata.
			Assert.Null(AchievementsManager.GetMetadata(achievement));
		}

		[Fact]
		public void WorkWaitsForSignInAndAPromptRunsItsActionOnlyWhenItSignsIn()
		{
			SignOut();
			string achievement = Guid.NewGuid().ToString("N");
			var ran = new List<string>();
			// The unlock is queued while signed out and must run only after a later sign-in.
			GameServices.RunWhenLoggedIn(() => AchievementsManager.UnlockAchievementOnce(achievement));
			// With no user set, this prompt's sign-in is cancelled, so its action must not run.
			GameServices.PromptLogin("test", () => ran.Add("failed prompt"));
			Assert.Empty(ran);

			string player = Guid.NewGuid().ToString("N");
			User(player);
			try
			{
				// Now a user exists, so the prompt signs in, runs its action with the new
				// PlayerID, and also runs the unlock queued earlier.
				GameServices.PromptLogin("test", () => ran.Add("prompt " + GameServices.PlayerID));
				Assert.Equal(new[] { "prompt " + player }, ran);
				Assert.True(AchievementsManager.GetMetadata(achievement).Unlocked);
			}
			finally
			{
				SignOut();
			}
		}

		[Fact]
		public void QuestAcceptedOnThePlatformScreenStepsWithCatchesAndItsClaimRowPaysOnce()
		{
			var save = TestSupport.NewSave();
			// The main menu's overlay, whose banner shows each quest accepted or completed in turn.
			GameScenes.Register();
			SoundManager.Initialize(new UnityEngine.Audio.AudioMixer());
			// Loading the main menu creates the overlay whose quest banner the test reads.
			UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
			StandInEngine.Run(2);
			QuestNotification banner = Overlay.ActiveOverlay.QuestNotifier;
			string quest = Guid.NewGuid().ToString("N");
			// The quest's milestone needs two fish-caught events and pays 100 basic currency, as
			// asserted after completion.
			PlayGameServices.TestAddQuest(new GPGQuest { questId = quest, name = "Two fish", questDescription = "Catch 2 fish", stateEnum = GPGQuestState.Open,
				currentMilestone = new GPGQuestMilestone { eventId = "event_fish_caught", targetCount = 2, rewardData = "{\"awd\":{\"basic\":100}}" } });
			var completed = new List<Notification>();
			NotificationCenter.NotificationHandler onCompleted = n => completed.Add(n);
			// Only completion notifications sent by this save's quests are recorded.
			NotificationCenter.DefaultCenter.AddObserver(onCompleted, GameQuests.QuestCompletedNotification, save.Quests);
			SignIn();
			try
			{
				var game = TestSupport.NewSoloGame(save);
				game.CaughtFish(TestSupport.Bass());
				// This catch came before the quest was accepted, so it does not count.
				Assert.Equal(0, QuestsManager.AllQuests[quest].currentMilestone.currentCount);
				// The menu's Quests button lists the open quests (the platform's own and this one); the platform's screen accepts
				// this one, and its row goes.
				PlayGameServices.QuestListPick = quest;
				UnityEngine.Object.FindObjectOfType<MainMenuController>().PressedQuests();
				StandInEngine.Run(2);
				var dialog = UnityEngine.Object.FindObjectOfType<AcceptQuestDialog>();
				// An ordinal sort fixes the row order: "Two Fish" sorts before "Two fish" because
				// 'F' is 0x46 and 'f' is 0x66.
				Func<string[]> rows = () => dialog.GetComponentsInChildren<AcceptQuestDialogRow>().Select(r => r.Title.text).OrderBy(t => t, StringComparer.Ordinal).ToArray();
				Assert.Equal(new[] { "Two Fish", "Two fish" }, rows());
				dialog.NativeButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
				// The frames let the accepted quest's row leave the list.
				StandInEngine.Run(30);
				Assert.Equal(new[] { "Two Fish" }, rows());
				game.CaughtFish(TestSupport.Bass());
				Assert.Equal(1, QuestsManager.AllQuests[quest].currentMilestone.currentCount);
				Assert.Equal("Quest In Progress", banner.ClaimOrCheck.text);
				game.CaughtFish(TestSupport.Bass());
				// The completion notification arrives on the second catch, but the banner still
				// shows progress until frames run.
				var award = (AwardData)Assert.Single(completed).UserInfo[GameQuests.AwardKey];
				Assert.Equal("Quest In Progress", banner.ClaimOrCheck.text);
				StandInEngine.Run(100);
				Assert.Equal("Quest Complete", banner.ClaimOrCheck.text);
				Assert.Equal("Two fish", banner.Title.text);
				Assert.Equal(100, award.GetCurrency(CurrencyType.Basic).Amount);

				// The claim dialog's quest row.
				int basic = save.Currency.Basic.Balance;
				// The row is built by hand with the Animator it needs, and its placeholders are
				// filled before Setup.
				var row = new GameObject("QuestRow", typeof(Animator)).AddComponent<ClaimDialogRow>();
				StandInEngine.FillPlaceholders(row);
				row.Setup(save, QuestsManager.AllQuests[quest]);
				row.ClaimAward();
				// A second claim must pay nothing, so the balance rises by 100 and not 200.
				row.ClaimAward();
				Assert.Equal(basic + 100, save.Currency.Basic.Balance);
			}
			finally
			{
				// Restores the process-wide state this test changed: the quest pick, the
				// notification observer and the sign-in.
				PlayGameServices.QuestListPick = null;
				NotificationCenter.DefaultCenter.RemoveObserver(onCompleted.Target);
				SignOut();
			}
		}

		[Fact]
		public void CatchSubmitsTheLakeWeightBoardsScoreThatLoadsBackWithItsGearInPoundsAndIsAGreatCatch()
		{
			var save = TestSupport.NewSave();
			save.Tutorials.SetHasSeenTutorial(Tutorial.ClaimDialog);
			string player = SignIn();
			try
			{
				var game = TestSupport.NewSoloGame(save);
				var bass = TestSupport.Bass();
				int basic = save.Currency.Basic.Balance;
				game.CaughtFish(bass);
				// A top-10 weekly rank on the lake's board is a great catch, with its award.
				Assert.True(game.LastFishWasGreatCatch);
				// The great catch pays 100 basic currency.
				Assert.Equal(basic + 100, save.Currency.Basic.Balance);
				List<LeaderboardScore> scores = null;
				// The assertions that follow need the callback to have run before LoadScores
				// returns.
				LeaderboardsManager.LoadScores("lb_minnetonka_largemouthbass", LeaderboardScope.Weekly, true, TimeSpan.FromMinutes(1), s => scores = s);
				LeaderboardScore score = Assert.Single(scores);
				Assert.Equal(player, score.PlayerID);
				string lure = game.Player.FinalLure == null ? "" : game.Player.FinalLure.ID;
				// The score context is the final lure's ID (empty when there is none), the line's
				// ID, and 1, joined by "|".
				Assert.Equal(lure + "|" + game.Player.SelectedLine.ID + "|1", score.GetScoreContext());
				// The stored weight may be below the actual weight by at most 0.01 lb, and never
				// above it.
				Assert.InRange(bass.ReferenceFish.Weight[bass] - GameLeaderboards.GetScoreAsWeightInPounds(score), 0f, 0.01f);

				// A new score is not hidden by the loaded copy.
				game.CaughtFish(new FishEntry(bass.ReferenceFish, new FishSize(FishSize.Level.Monster, 0.5f)));
				// The load repeats with the same arguments, so a previously loaded copy must not
				// hide the higher Monster-size score.
				LeaderboardsManager.LoadScores("lb_minnetonka_largemouthbass", LeaderboardScope.Weekly, true, TimeSpan.FromMinutes(1), s => scores = s);
				Assert.True(Assert.Single(scores).Value > score.Value);

				// The lake's records on the globe: the bass cell shows its board, with the player's row.
				OnlineDialogs.Reset();
				UnityEngine.SceneManagement.SceneManager.LoadScene("GlobeMap");
				StandInEngine.Run(2);
				var globe = UnityEngine.Object.FindObjectOfType<GlobeMapController>();
				globe.IconHit(globe.LakeIconsOnGlobe.Single(icon => icon.tackleBoxID == "lakeMinnetonka").gameObject);
				UnityEngine.Object.FindObjectOfType<GameTypeSelector>().LakeRecords();
				var records = UnityEngine.Object.FindObjectOfType<LeaderboardsDialog>();
				LeaderboardsDialogFishCell cell = records.FishSelector.GetComponentsInChildren<LeaderboardsDialogFishCell>().Single();
				Assert.Equal(bass.ReferenceFish.Name, cell.FishName.text);
				cell.Pressed();
				string weight = Units.GetWeightString(GameLeaderboards.GetScoreAsWeightInPounds(scores[0]));
				Assert.Contains(records.Rungs.GetComponentsInChildren<LeaderboardsDialogRow>(), row => row.PlayerName.text == "Ann Angler" && row.Score.text == weight);
			}
			finally
			{
				SignOut();
			}
		}

		[Fact]
		public void GlobalAndOutingBoardsMakeNoGreatCatch()
		{
			var save = TestSupport.NewSave();
			save.Tutorials.SetHasSeenTutorial(Tutorial.ClaimDialog);
			SignIn();
			try
			{
				// Lake Powell has no bass board of its own: the catch ranks on the global board, the outing on the fish-caught one.
				var spot = TackleBox.Instance.LakeLocations.Get<LakeLocation>("lakePowellSpot0");
				var game = new SoloGame(save, spot.Lake, spot, GameTime.Now);
				game.CaughtFish(TestSupport.Bass());
				// Ending the outing submits the outing score, which also must not count as a great
				// catch.
				game.EndOuting();
				Assert.False(game.LastFishWasGreatCatch);
			}
			finally
			{
				SignOut();
			}
		}

		[Fact]
		public void SignedOutSubmitFailsAndLoadAnswersEmpty()
		{
			SignOut();
			bool? submitted = null;
			string board = Guid.NewGuid().ToString("N");
			LeaderboardsManager.SubmitScore(board, 10, null, ok => submitted = ok);
			// Assert.False on a nullable also fails on null, so the callback must report failure
			// before SubmitScore returns.
			Assert.False(submitted);
			List<LeaderboardScore> scores = null;
			LeaderboardsManager.LoadScores(board, LeaderboardScope.Weekly, false, TimeSpan.Zero, s => scores = s);
			// A signed-out load answers with an empty list, not null.
			Assert.Empty(scores);
		}

		/// <summary>The save manager with the cloud stand-in as its sync server (or none), and the overlay's dialogs.</summary>
		static AldedexSaveManager StartManager(CloudSaveServer cloud)
		{
			TestSupport.Reset();
			// Without a cloud server the URL is null, so the save manager has no sync server.
			CognitoUnitySaveBacking.ServerURL = cloud == null ? null : cloud.BaseURL;
			// Logging out first stops a Facebook session left by an earlier test from linking this
			// save.
			IdentityProviderFacebook.Instance.Logout(null);
			OnlineDialogs.Reset();
			return new GameObject("SaveManager").AddComponent<AldedexSaveManager>();
		}

		static CloudSaveServer Cloud()
		{
			// Each server stores its data under a new temporary directory, and the using blocks
			// dispose of it.
			return new CloudSaveServer(Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N")));
		}

		/// <summary>The settings dialog's sign-in/sign-out button.</summary>
		static void PressSignInOrOut(SaveGame save)
		{
			// The same abbreviated flow either signs in or, when already signed in, offers to sign
			// out, which the sign-out test depends on.
			FacebookSigninDialogManager.DisplayFacebookDialog(save, FacebookSigninFlowType.Abbreviated, MessageQueue.GameMessages);
		}

		[Fact]
		public void FacebookSignInOfferedBeforeTheTutorialLinksTheSaveSyncsItAndGoesOn()
		{
			using (var cloud = Cloud())
			{
				try
				{
					SaveGame save = StartManager(cloud).CurrentSaveGame;
					User("1001");
					FacebookSigninDialogManager.DisplayFacebookDialog(save, FacebookSigninFlowType.BeforeTutorial, MessageQueue.GameMessages);
					Dialog offer = null;
					// The sign-in offer appears under the dialog root once frames run.
					Assert.True(TestSupport.StepUntil(() => (offer = MessageQueue.DialogRoot.GetComponentInChildren<Dialog>()) != null));
					offer.Yes();
					// A sync date later than DateTime.MinValue shows that a sync has finished.
					Assert.True(TestSupport.StepUntil(() => AldedexSaveManager.GetLastSyncDate(save.Identity) > DateTime.MinValue));
					Assert.Equal("1001", save.Identity.ID);
					Assert.Equal("Ann Angler", save.GameData.Player.PlayerName);
					// After the sign-in, the flow goes on to the FishingUI scene.
					Assert.True(TestSupport.StepUntil(() => SceneManager.GetActiveScene().name == "FishingUI"));
				}
				finally
				{
					User(null);
					IdentityProviderFacebook.Instance.Logout(null);
					CognitoUnitySaveBacking.ServerURL = null;
				}
			}
		}

		[Fact]
		public void CancelledFacebookSignInLeavesTheSaveAsItWas()
		{
			AldedexSaveManager manager = StartManager(null);
			SaveGame save = manager.CurrentSaveGame;
			save.GameData.Player.PlayerName = "Bob";
			User(null);
			PressSignInOrOut(save);
			// A cancelled sign-in leaves the game queue empty, and the save, its identity and its
			// name stay unchanged.
			Assert.True(TestSupport.StepUntil(() => !MessageQueue.GameMessages.HasQueuedMessages));
			Assert.Same(save, manager.CurrentSaveGame);
			Assert.Null(save.Identity.ID);
			Assert.Equal("Bob", save.GameData.Player.PlayerName);
			Assert.False(IdentityProviderFacebook.Instance.Authenticated);
		}

		[Fact]
		public void FacebookSignOutSavesAndSyncsFirstThenStartsANewSave()
		{
			using (var cloud = Cloud())
			{
				try
				{
					AldedexSaveManager manager = StartManager(cloud);
					SaveGame linked = manager.CurrentSaveGame;
					User("1002");
					PressSignInOrOut(linked);
					Assert.True(TestSupport.StepUntil(() => AldedexSaveManager.GetLastSyncDate(linked.Identity) > DateTime.MinValue));
					DateTime firstSync = AldedexSaveManager.GetLastSyncDate(linked.Identity);
					// Currency added after the first sync must be synced again before sign-out,
					// and the new save's balance of 0 shows it did not carry over.
					linked.Currency.Basic.AwardInGame(100, "test");

					PressSignInOrOut(linked);
					Dialog switchAccount = null;
					// The second press asks before switching accounts; the test waits for a dialog
					// that has not been dismissed.
					Assert.True(TestSupport.StepUntil(() => (switchAccount = MessageQueue.DialogRoot.GetComponentsInChildren<Dialog>().FirstOrDefault(d => !d.Dismissed)) != null));
					switchAccount.Yes();

					Assert.True(TestSupport.StepUntil(() => manager.CurrentSaveGame != linked));
					// The later sync date shows that the linked save was synced again before the
					// new save replaced it.
					Assert.True(AldedexSaveManager.GetLastSyncDate(linked.Identity) > firstSync);
					Assert.Null(manager.CurrentSaveGame.Identity.ID);
					Assert.Equal(0, manager.CurrentSaveGame.Currency.Basic.Balance);
					Assert.False(IdentityProviderFacebook.Instance.Authenticated);
				}
				finally
				{
					// Clears the user, the Facebook session and the server URL so that later tests
					// start signed out with no sync server.
					User(null);
					IdentityProviderFacebook.Instance.Logout(null);
					CognitoUnitySaveBacking.ServerURL = null;
				}
			}
		}
	}
}
