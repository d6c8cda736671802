/*
 * Plays TeamPlay through the game's own save, scenes and dialogs: registering and updating the
 * profile, listing and entering a lake's tournaments, submitting a tournament game's score from
 * the lake map, and claiming the prize once a tournament ends. The constructor creates the save
 * and sets up sound, the overlay's dialogs and a TeamPlayServer from tournaments.json; Dispose
 * clears both host names and stops the server. The helpers build on each other. Entered raises the
 * level, sets the balance to exactly 100 and loads the globe. It then finds the running tournament
 * through Current, which logs in first, joins it and waits until the save records the fee as paid.
 */
using System;
using System.IO;
using System.Linq;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using Servers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class TeamPlayTests : IDisposable
	{
		readonly TeamPlayServer server;
		readonly SaveGame save;

		/// <summary>The save manager's save, the sound the boot sets up, the overlay's dialogs, and the TeamPlay client pointed at the stand-in as the host does.</summary>
		public TeamPlayTests()
		{
			save = TestSupport.NewSave();
			SoundManager.Initialize(new UnityEngine.Audio.AudioMixer());
			OnlineDialogs.Reset();
			server = new TeamPlayServer(Path.Combine(AppContext.BaseDirectory, "Servers", "tournaments.json"));
			Sauron.Scheme = "http://";
			TeamPlaySession.HostName = TeamPlaySession.TestHostName = server.HostName;
			save.GameData.Player.PlayerName = "Angler";
		}

		public void Dispose()
		{
			TeamPlaySession.HostName = TeamPlaySession.TestHostName = null;
			server.Dispose();
		}

		static void StepUntil(Func<bool> done)
		{
			Assert.True(TestSupport.StepUntil(done));
		}

		void SetLevel(int level)
		{
			// Raises reputation in steps of 10 until the level reaches the target; a level already
			// high enough is left as it is.
			while (save.GameData.Player.Level < level)
				save.GameData.Player.Raputation += 10;
		}

		LocalPlayer UpdateProfile()
		{
			LocalPlayer player = null;
			// The callback's result is the updated LocalPlayer, whose arrival ends the wait below.
			save.TeamPlay.UpdateProfileIfNecessary((response, result) => player = result, true);
			StepUntil(() => player != null);
			return player;
		}

		/// <summary>The globe scene as the game loads it.</summary>
		static GlobeMapController Globe()
		{
			SceneManager.LoadScene("GlobeMap");
			// Two frames, so the scene's controller exists before FindObjectOfType runs.
			StandInEngine.Run(2);
			return UnityEngine.Object.FindObjectOfType<GlobeMapController>();
		}

		/// <summary>Registered and entered in tournament 101, as GlobeMapController.JoinTournament leaves it.</summary>
		AldedexTournament Entered()
		{
			SetLevel(3);
			// Spends the whole balance, then awards 100, so the balance is exactly 100 whatever
			// the save held.
			save.Currency.Basic.Spend(save.Currency.Basic.Balance, "test");
			save.Currency.Basic.AwardInGame(100, "test");
			GlobeMapController globe = Globe();
			// Single: the lake has exactly one running tournament.
			AldedexTournament tournament = Current(TackleBox.Instance.Lakes.Get("lakeMinnetonka")).Single();
			globe.JoinTournament(tournament.Lake, tournament);
			// Waits until the save marks tournament 101 as paid, the last step of the join.
			StepUntil(() => save.GameData.TeamPlay.PaidForTournament(101));
			return tournament;
		}

		/// <summary>Logs in, then asks the lake's schedule for its running tournaments, as GameTypeSelector does.</summary>
		AldedexTournament[] Current(Lake lake)
		{
			bool loggedIn = false;
			// Login's error is ignored; only its completion is awaited.
			save.TeamPlay.Login(error => loggedIn = true);
			StepUntil(() => loggedIn);
			Tournament[] tournaments = null;
			save.TeamPlay.Session.TournamentScheduleFactory.Get(lake.TournamentScheduleID, TeamPlaySession.NoTimeRequirement, null,
				(response, schedule) => schedule.GetCurrentTournaments((response2, found) => tournaments = found));
			StepUntil(() => tournaments != null);
			// Cast throws if the session built any tournament type other than AldedexTournament.
			return tournaments.Cast<AldedexTournament>().ToArray();
		}

		[Fact]
		public void NewPlayerRegistersLogsInAndProfileChangeReachesTheServer()
		{
			// Starts as an error, so the assert shows Login set it to null.
			Error error = new Error(ErrorType.ServerError);
			bool done = false;
			save.TeamPlay.Login(e => { error = e; done = true; });
			StepUntil(() => done);
			Assert.Null(error);
			// After login the player is known to the session but not yet registered.
			Assert.Equal(RegistrationStates.NewPlayer, save.TeamPlay.Session.LocalPlayer.RegistrationState);

			// The profile update registers the new player, giving it the PlayerID the server
			// assigned.
			ulong id = UpdateProfile().PlayerID;
			Assert.Equal(RegistrationStates.Registered, save.TeamPlay.Session.LocalPlayer.RegistrationState);
			Assert.Equal("Angler", (string)server.Player(id)["name"]);

			save.GameData.Player.Raputation = 500;
			UpdateProfile();
			// The profile JSON sent to the server carries the reputation as xp.
			Assert.Contains("\"xp\":500", (string)server.Player(id)["profile"]);
		}

		[Fact]
		public void LakeTournamentsComeFromTheScheduleAndEntryNeedsLevelAndFeeSpentOnce()
		{
			// Below the tournaments' level a lake offers none; at level 3 its Tournaments button lists the running one, then the upcoming one.
			GlobeMapController globe = Globe();
			GameObject lakeIcon = globe.LakeIconsOnGlobe.Single(icon => icon.tackleBoxID == "lakeMinnetonka").gameObject;
			globe.IconHit(lakeIcon);
			var selector = UnityEngine.Object.FindObjectOfType<GameTypeSelector>();
			// At the starting level the Tournaments button is not shown.
			Assert.False(selector.Tournaments.gameObject.activeInHierarchy);
			selector.Dismiss();
			// One frame, so the dismissed selector is gone before the icon is hit again.
			StandInEngine.Step();
			SetLevel(3);
			globe.IconHit(lakeIcon);
			selector = UnityEngine.Object.FindObjectOfType<GameTypeSelector>();
			Assert.True(selector.Tournaments.interactable);
			selector.ShowTournamentList();
			TournamentInformationRow[] rows = null;
			// Skips the first row found, inactive ones included, and waits until at least one more
			// row appears.
			StepUntil(() => (rows = selector.TournamentList.GetComponentsInChildren<TournamentInformationRow>(true).Skip(1).ToArray()).Length > 0);
			Assert.Equal(new[] { "Minnetonka Bass Bash", "Minnetonka Pro Classic" }, rows.Select(r => r.TournamentTitle.text));
			// Only the running tournament's row can be pressed.
			Assert.Equal(new[] { true, false }, rows.Select(r => r.GetComponent<Button>().interactable));
			TournamentInformationRow row = rows[0];
			AldedexTournament tournament = row.Tournament;
			Assert.Equal(101, tournament.TournamentID);

			selector.OpenTournament(row);
			var poster = UnityEngine.Object.FindObjectOfType<TournamentPoster>();
			// The balance is emptied, so this first Enter cannot pay the fee.
			save.Currency.Basic.Spend(save.Currency.Basic.Balance, "test");
			poster.Enter();
			// 20 frames give the refused entry time to finish; nothing is paid or registered.
			for (int i = 0; i < 20; i++)
				StandInEngine.Step();
			Assert.False(save.GameData.TeamPlay.PaidForTournament(101));
			Assert.False(tournament.Registered);

			// With 150 the entry goes through; the 50 left over shows a fee of 100.
			save.Currency.Basic.AwardInGame(150, "test");
			poster.Enter();
			StepUntil(() => save.GameData.TeamPlay.PaidForTournament(101));
			Assert.True(tournament.Registered);
			Assert.Equal(50, save.Currency.Basic.Balance);
			// Entering again while registered takes no further fee.
			poster.Enter();
			for (int i = 0; i < 20; i++)
				StandInEngine.Step();
			Assert.Equal(50, save.Currency.Basic.Balance);
		}

		[Fact]
		public void TournamentGameRanksFishByCompletionAndItsScoreSubmittedFromTheLakeMapShowsInTheStandings()
		{
			AldedexTournament tournament = Entered();
			LakeLocation location = TackleBox.Instance.LakeLocations.Get<LakeLocation>("lakeMinnetonkaSpot0");
			var game = new TournamentGame(save, location.Lake, location, GameTime.Now, tournament);
			Fish bass = TackleBox.Instance.Fish.Get("largemouthbass");
			// Three bass of Medium, Monster and Large size, each at 0.5.
			FishEntry[] caught = { new FishEntry(bass, new FishSize(FishSize.Level.Medium, 0.5f)), new FishEntry(bass, new FishSize(FishSize.Level.Monster, 0.5f)), new FishEntry(bass, new FishSize(FishSize.Level.Large, 0.5f)) };
			foreach (FishEntry fish in caught)
				game.CaughtFish(fish);

			// The tournament fish are those weighing more than 1, heaviest first, so the Monster
			// comes before the Large.
			Assert.Equal(caught.Where(f => bass.Weight[f] > 1).OrderByDescending(f => bass.Weight[f]), game.GetTournamentFish());
			Assert.True(game.CanSubmit);

			// Left part-way, the outing returns to the lake map with the game; there the progress screen's Submit sends the
			// score, and the map's delegate ends the tournament and goes to the globe.
			StandInEngine.Run(2);
			// Registered before the load, so the lake map receives these settings (lake, reference
			// time, tournament, game, location) when it posts LoadedNotification.
			SceneLoadHelper.RunOnLoad(LakeMapController.LoadedNotification, save, LakeMapController.Settings(location.Lake, null, game.ReferenceTime, tournament, game, location));
			SceneManager.LoadScene(location.Lake.MapScene);
			StandInEngine.Run(2);
			LakeMapController map = UnityEngine.Object.FindObjectOfType<LakeMapController>();
			// Going back during a tournament game shows the progress screen, whose Submit sends
			// the score.
			map.GoBack();
			StandInEngine.Step();
			map.TournamentProgress.SubmitPressed();
			StepUntil(() => SceneManager.GetActiveScene().name == "GlobeMap");
			// The save records one submission for tournament 101.
			Assert.Equal(1, save.GameData.TeamPlay.GetScoreSubmissions(101));
			bool refreshed = false;
			tournament.RefreshScores(GameTime.Now, LeaderboardType.OverallMVPs, (response, result) => refreshed = true);
			StepUntil(() => refreshed);
			PlayerScore top = tournament.GetScores(LeaderboardType.OverallMVPs).Scores.First();
			// The top standing is the game's TournamentScore, marked as the local player's.
			Assert.Equal(game.TournamentScore, top.Value);
			Assert.True(top.IsLocalPlayerScore);
		}

		[Fact]
		public void EndedTournamentBecomesAnUnclaimedPrizeThatPaysOnce()
		{
			AldedexTournament tournament = Entered();
			bool submitted = false;
			// 1000 from the only entrant on this test's server, so the player wins.
			tournament.SubmitScore(1000, 1, (response, result) => submitted = true);
			StepUntil(() => submitted);

			// The save learns of the end only when RefreshAllTournaments asks the server again.
			server.EndTournament(101);
			save.TeamPlay.Session.RefreshAllTournaments();
			// The ended tournament turns into one unclaimed award; the save drops it from its
			// entered tournaments and counts a win and a placing.
			StepUntil(() => save.GameData.UnclaimedAwards.Count == 1);
			Assert.False(save.GameData.TeamPlay.IsInTournament(101));
			Assert.Equal(1, save.GameData.Player.TournamentsWon);
			Assert.Equal(1, save.GameData.Player.TournamentsPlaced);

			UnclaimedAwardData prize = save.GameData.UnclaimedAwards.Single();
			int premium = save.Currency.Premium.Balance;
			// The first claim returns a result and pays 20 premium; the second returns null and
			// pays nothing.
			Assert.NotNull(save.UnclaimedAwards.Claim(prize, tournament));
			Assert.Equal(premium + 20, save.Currency.Premium.Balance);
			Assert.Null(save.UnclaimedAwards.Claim(prize, tournament));
			Assert.Equal(premium + 20, save.Currency.Premium.Balance);
		}
	}
}
