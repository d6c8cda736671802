using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Rebar.Saving;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class TutorialsTests
	{
		const long UpcomingTournamentID = 102;
		static string TournamentsFile
		{
			get
			{
				string dir = AppContext.BaseDirectory;
				while (!File.Exists(Path.Combine(dir, "stubs/Servers/tournaments.json")))
					dir = Path.GetDirectoryName(dir);
				return Path.Combine(dir, "stubs/Servers/tournaments.json");
			}
		}

		/// <summary>A new save, the host's scenes and prefabs, and a dialog root.</summary>
		static SaveGame NewSave()
		{
			TestSupport.Reset();
			GameScenes.Register();
			MessageQueue.DialogRoot = new GameObject("Overlay");
			return new SaveGame(new GameData(), new PreferencesData(), new IdentityData(), new MergedTransactionData());
		}

		static void RunSeconds(float seconds)
		{
			StandInEngine.Run((int)Math.Ceiling(seconds / StandInEngine.FrameLength) + 1);
		}

		[Fact]
		public void AChallengeStepMovesTheFirstTimeTutorialOnOnceAndItsFlagPersists()
		{
			var save = NewSave();
			Assert.False(save.Tutorials.TutorialLakeFinished());

			// The second tutorial's one catch completes its challenge.
			var reeds = new TutorialGame(save, 1);
			reeds.Player.FinalLure = reeds.Player.SelectedLure;
			reeds.CaughtFish(TestSupport.Bass());
			// The tutorial lake is done at once; GUS speaks after the step's pause.
			Assert.True(save.Tutorials.TutorialLakeFinished());
			RunSeconds(3.2f);
			Assert.Same(TutorialScript.Instance["CHALLENGE_COMPLETED"], GUSDialog.ActiveMessage);
			UnityEngine.Object.FindObjectsOfType<GUSDialog>().Single(d => !d.Dismissed).Yes();
			Assert.True(save.Tutorials.HasSeenTutorial(Tutorial.ChallengeCompleted));

			// The flags travel in the save's preferences.
			var stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, new MainData(save, new Metadata(DateTime.UtcNow, "d", "d", AbstractSaveManager.DataVersion)));
			stream.Position = 0;
			var copy = (MainData)new BinaryFormatter().Deserialize(stream);
			var reloaded = new SaveGame(new GameData(), copy.PreferencesData, new IdentityData(), new MergedTransactionData());
			Assert.True(reloaded.Tutorials.HasSeenTutorial(Tutorial.ChallengeCompleted));
			Assert.False(reloaded.Tutorials.HasSeenTutorial(Tutorial.LevelUp));

			// Seen: the same step shows nothing again.
			RunSeconds(1);
			save.Tutorials.Step(TutorialStep.ChallengeCompleted);
			RunSeconds(3.2f);
			Assert.Null(GUSDialog.ActiveMessage);
		}

		[Fact]
		public void TheHudTickerShowsTheSystemMessageFirstThenTheScenesHintsWithinTheirLevelsAndAHintsLinkActs()
		{
			var save = StartSaveManager();
			foreach (Tutorial t in Enum.GetValues(typeof(Tutorial)))
				save.Tutorials.SetHasSeenTutorial(t, true);
			SceneManager.LoadScene("MainMenu");
			StandInEngine.Run(2);
			var ticker = UnityEngine.Object.FindObjectOfType<HUDTicker>();
			var label = ticker.GetComponent<Text>();
			Func<string> next = () => { RunSeconds(ticker.SecondsPerMessage); return label.text; };
			string license = TackleBox.Instance.Hints.Get("hintLicense").Text;
			string shop = TackleBox.Instance.Hints.Get("hintShop").Text;
			Assert.Contains(label.text, new[] { license, shop });

			// Each round shows every hint once: the shop hint comes within three; tapped, its link opens the shop.
			Assert.Contains(shop, new[] { label.text, next(), next() });
			while (label.text != shop)
				next();
			((IPointerClickHandler)ticker.GetComponent<TickerMessageDisplayer>()).OnPointerClick(new PointerEventData(EventSystem.current));
			StandInEngine.Run(2);
			var shopScene = UnityEngine.Object.FindObjectOfType<ShopController>();
			Assert.Same(shopScene, Overlay.ActiveOverlay.Owner);
			shopScene.EscapePressed();
			StandInEngine.Run(2);

			save.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(11);
			Assert.StartsWith("Welcome to Level 11!", next());
			// hintShop stops at level 10; the lake's own hint never shows in a scene without that lake.
			var texts = Enumerable.Range(0, 6).Select(i => next()).ToList();
			Assert.Contains(license, texts);
			Assert.All(texts, t => Assert.Contains(t, new[] { license, "Check here for regular updates" }));
			// A lake map's hints are the lake's own and the general ones.
			var lakeHints = new HintTickerMessageSource(TackleBox.Instance.Lakes.Get("lakeMinnetonka"));
			Assert.Equal(new[] { license, TackleBox.Instance.Hints.Get("hintMinnetonkaPike").Text }.OrderBy(t => t),
				new[] { lakeHints.NextMessage(save).Text, lakeHints.NextMessage(save).Text }.OrderBy(t => t));
		}

		static SaveGame StartSaveManager()
		{
			NewSave();
			// What the start-up scene sets going.
			SoundManager.Initialize(new UnityEngine.Audio.AudioMixer());
			new GameObject("SaveManager").AddComponent<AldedexSaveManager>();
			return AldedexSaveManager.Instance.CurrentSaveGame;
		}

		[Fact]
		public void PausingReschedulesTheRemindersTheSaveCallsFor()
		{
			var save = StartSaveManager();
			var location = TackleBox.Instance.LakeLocations.Get<LakeLocation>("lakeMinnetonkaSpot0");
			var bass = TestSupport.Bass();
			Assert.True(save.DailyCatch.SaveFishForLaterRedemptionInAnySlot(bass, new SoloGame(save, location.Lake, location, GameTime.Now)));
			AldedexLocalNotifications.Initialize();

			StandInEngine.SendApplicationPause(true);
			StandInEngine.SendApplicationPause(false);
			StandInEngine.SendApplicationPause(true);
			var claims = LocalNotificationManager.ScheduledLocalNotifications.Where(n => n.GetID() == "claim").ToList();
			// Once per pause, not stacked: the fish when it is ready, then the unclaimed-reward reminders after it.
			var ready = Assert.Single(claims, n => n.Body.Contains(TackleBox.Instance.Fish.Get("largemouthbass").Name));
			Assert.True(ready.FireDate > DateTime.Now);
			Assert.Equal(4, claims.Count(n => n.Body.Contains("reward") && n.FireDate > ready.FireDate));
			// At level 2 the free content tagged "notifyDay3" is due: its reminder comes on day 3.
			save.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(2);
			StandInEngine.SendApplicationPause(false);
			StandInEngine.SendApplicationPause(true);
			StandInEngine.SendApplicationPause(false);
			StandInEngine.SendApplicationPause(true);
			var content = Assert.Single(LocalNotificationManager.ScheduledLocalNotifications, n => n.GetID() == "freeContent");
			Assert.Equal(DateTime.Now.Date.AddDays(3 - save.Schedule.DaysSinceFirstLaunch) + new TimeSpan(9, 47, 0), content.FireDate);
			Assert.Contains("200", content.Body);

			// A tournament that has not started gets one start reminder.
			AldedexTournament tournament = null;
			using (var server = new Servers.TeamPlayServer(TournamentsFile))
			{
				TeamPlaySession.HostName = server.HostName;
				Rebar.Sauron.Sauron.Scheme = "http://";
				var session = new TeamPlaySession("test", null);
				session.TournamentFactory = new AldedexTournamentFactory(session);
				session.TournamentFactory.Get(UpcomingTournamentID, TeamPlaySession.NoTimeRequirement, null, (r, t) => tournament = (AldedexTournament)t);
				TestSupport.StepUntil(() => tournament != null);
			}
			AldedexLocalNotifications.ScheduleTournamentStartNotification(tournament);
			AldedexLocalNotifications.ScheduleTournamentStartNotification(tournament);
			var start = Assert.Single(LocalNotificationManager.ScheduledLocalNotifications, n => n.GetID() == "startTournament" + tournament.TournamentID);
			Assert.Equal(tournament.StartDate.AddMinutes(1), start.FireDate);
		}

		[Fact]
		public void ALaunchFromADailyCatchNotificationOpensTheDailyCatch()
		{
			var save = StartSaveManager();
			ScreensTests.InboxChecking = false;
			foreach (Tutorial t in Enum.GetValues(typeof(Tutorial)))
				save.Tutorials.SetHasSeenTutorial(t, true);
			// A fresh launch: no inbox check running, and the routing looks at the launch notification once per process.
			typeof(AldedexLocalNotifications).GetField("LaunchNotificationHandled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			var note = new LocalNotification();
			note.SetID("claim");
			// The device's part: the app was opened from this notification.
			LocalNotificationManager.ReceiveLocalNotification(note);

			// The start's routing, once the save is loaded.
			save.Prefs.GotoFirstScene();
			RunSeconds(1);
			Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
			Assert.True(MessageQueue.DialogRoot.GetComponentInChildren<ClaimDialog>().DailyCatchToggle.isOn);
			Assert.Empty(LocalNotificationManager.ReceivedLocalNotifications);
			// Only the launch itself is routed.
			Assert.False(AldedexLocalNotifications.HandleLaunchNotification(save, () => { }));
			ScreensTests.LetTheInboxCheckFinish();
		}
	}
}
