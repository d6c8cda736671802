/*
 * Runs TeamPlaySession calls against a TeamPlayServer loaded from tournaments.json and checks
 * social-ID conflicts, schedule listing, joining, score ranking and the end of a tournament. The
 * constructor resets test state, starts the server and points Sauron and TeamPlaySession at it
 * over http. Dispose clears the host and stops the server, and xUnit runs both around every test.
 * Call turns each callback-based request into a synchronous answer by stepping frames, and
 * Registered logs a player in and registers it under its key, which later tests read back as the
 * player's name.
 */
using System;
using System.IO;
using System.Linq;
using Rebar.Sauron;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using Servers;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The TeamPlay client against the server stand-in and its shipped tournaments
	/// (stubs/Servers/tournaments.json: schedule 1 runs 101 now and 102 later).
	/// </summary>
	public class TeamPlayClientTests : IDisposable
	{
		/// <summary>
		/// A new server for each test, since xUnit builds a new instance of the class for each
		/// Fact.
		/// </summary>
		readonly TeamPlayServer server;

		public TeamPlayClientTests()
		{
			TestSupport.Reset();
			server = new TeamPlayServer(Path.Combine(AppContext.BaseDirectory, "Servers", "tournaments.json"));
			Sauron.Scheme = "http://";
			TeamPlaySession.HostName = server.HostName;
		}

		public void Dispose()
		{
			TeamPlaySession.HostName = null;
			server.Dispose();
		}

		/// <summary>Makes the call and runs frames until its callback has answered.</summary>
		static Response<T> Call<T>(Action<TeamPlayCallback<T>> call)
		{
			Response<T> answer = null;
			// Only the response is kept; tests read the result from its Value.
			call((response, result) => answer = response);
			// Fails the test if the callback has not answered within StepUntil's limit.
			Assert.True(TestSupport.StepUntil(() => answer != null));
			return answer;
		}

		static TeamPlaySession Registered(string key)
		{
			var session = new TeamPlaySession("test", null);
			// Login's answer is not checked; Register below reports any failure.
			Call<LocalPlayer>(cb => session.Login(key, 0, default(TournamentNotificationKey), cb));
			// Set before Register, so the server stores the key as the player's name, as the
			// ranking test reads back.
			session.LocalPlayer.Name = key;
			Assert.Null(Call<LocalPlayer>(cb => session.LocalPlayer.Register(key, cb)).Error);
			return session;
		}

		[Fact]
		public void SocialNetworkIDOfAnotherPlayerIsRefusedNamingTheNetwork()
		{
			TeamPlaySession first = Registered("guid:a");
			// The same Google Plus ID that the second player will claim.
			first.LocalPlayer.SetSocialNetworkID(SocialNetwork.GooglePlus, "g1", false);
			Assert.Null(Call<LocalPlayer>(cb => first.LocalPlayer.UpdateProfile(cb)).Error);

			TeamPlaySession second = Registered("guid:b");
			second.LocalPlayer.SetSocialNetworkID(SocialNetwork.GooglePlus, "g1", false);
			Error error = Call<LocalPlayer>(cb => second.LocalPlayer.UpdateProfile(cb)).Error;
			Assert.Equal(ErrorType.DuplicateSocialNetworkID, error.Type);
			// The detail ends with a colon and the network's number; spaces are removed before the
			// comparison.
			Assert.EndsWith(":" + (int)SocialNetwork.GooglePlus, error.Detail.Replace(" ", ""));

			// A fresh session, not logged in, finds the first player by the Google Plus ID,
			// showing that the first update stored it.
			Response<Rebar.Sauron.TeamPlay.Player> found = Call<Rebar.Sauron.TeamPlay.Player>(cb => new TeamPlaySession("test", null).PlayerFactory.GetFromGameServices("g1", cb));
			Assert.Equal(first.LocalPlayer.PlayerID, found.Value.PlayerID);
		}

		[Fact]
		public void ScheduleListsCurrentAndUpcomingAndOnlyRunningTournamentsTakeEntries()
		{
			TeamPlaySession session = Registered("guid:entrant");
			// Schedule 1 from tournaments.json.
			TournamentSchedule schedule = Call<TournamentSchedule>(cb => session.TournamentScheduleFactory.Get(1, TeamPlaySession.NoTimeRequirement, null, cb)).Value;
			Tournament current = Call<Tournament[]>(schedule.GetCurrentTournaments).Value.Single();
			Tournament upcoming = Call<Tournament[]>(schedule.GetUpcomingTournaments).Value.Single();
			Assert.Equal(new[] { 101L, 102L }, new[] { current.TournamentID, upcoming.TournamentID });
			Assert.Equal(TournamentState.Active, current.State);
			Assert.Equal(TournamentState.Upcoming, upcoming.State);
			Assert.Contains("Minnetonka Bass Bash", current.RawTournamentData);
			// Tournaments read through the schedule go into the session's cache, so GetCached
			// returns the same object.
			Assert.Same(current, session.TournamentFactory.GetCached(101));

			// An upcoming tournament refuses entries as closed.
			Assert.Equal(ErrorType.TournamentClosed, Call<Tournament>(cb => upcoming.Join(null, cb)).Error.Type);
			Assert.Null(Call<Tournament>(cb => current.Join(null, cb)).Error);
			Assert.True(current.Registered);
			Assert.Equal(1, current.RegisteredPlayers);
			// A second Join by the same player is refused.
			Assert.Equal(ErrorType.PlayerAlreadyInTournament, Call<Tournament>(cb => current.Join(null, cb)).Error.Type);
			// No schedule 9 exists on the server.
			Assert.Equal(ErrorType.TournamentsNotFound, Call<TournamentSchedule>(cb => session.TournamentScheduleFactory.Get(9, TeamPlaySession.NoTimeRequirement, null, cb)).Error.Type);
		}

		[Fact]
		public void SubmittedScoresAreRankedBestScoreFirst()
		{
			TeamPlaySession first = Registered("guid:first"), second = Registered("guid:second");
			Tournament mine = Call<Tournament>(cb => first.TournamentFactory.Get(101, TeamPlaySession.NoTimeRequirement, null, cb)).Value;
			Tournament theirs = Call<Tournament>(cb => second.TournamentFactory.Get(101, TeamPlaySession.NoTimeRequirement, null, cb)).Value;
			Call<Tournament>(cb => mine.Join(null, cb));
			Call<Tournament>(cb => theirs.Join(null, cb));

			// The second player scores 500 and the first 900, so the first ranks 1.
			Call<Tournament>(cb => theirs.SubmitScore(500, 1, cb));
			Response<Tournament> submitted = Call<Tournament>(cb => mine.SubmitScore(900, 1, cb));
			Assert.True(submitted.Headers.IncludesRequestResult);
			Assert.Equal(1, mine.PlayerScore.OverallRank);
			// A lower score of 300 does not replace the best: 900 stays.
			Call<Tournament>(cb => mine.SubmitScore(300, 2, cb));
			Assert.Equal(900, mine.PlayerScore.Value);

			// The second player's refresh pulls the standings: the first player's 900 at rank 1,
			// then the second's 500 at rank 2, marked as the local player's.
			Call<Tournament>(cb => theirs.RefreshScores(GameTime.Now, LeaderboardType.OverallMVPs, cb));
			ScoreList<PlayerScore> standings = theirs.GetScores(LeaderboardType.OverallMVPs);
			Assert.Equal(new[] { "guid:first", "guid:second" }, standings.Scores.Select(s => s.Name));
			Assert.Equal(new[] { 1, 2 }, standings.Scores.Select(s => s.OverallRank));
			Assert.Equal(2, theirs.PlayerScore.OverallRank);
			Assert.True(standings.Scores[1].IsLocalPlayerScore);
		}

		[Fact]
		public void EnteredTournamentThatEndsIsAnnouncedOnceAndTakesNoMoreScores()
		{
			TeamPlaySession session = Registered("guid:finisher");
			Tournament tournament = Call<Tournament>(cb => session.TournamentFactory.Get(101, TeamPlaySession.NoTimeRequirement, null, cb)).Value;
			Call<Tournament>(cb => tournament.Join(null, cb));
			Call<Tournament>(cb => tournament.SubmitScore(700, 1, cb));
			int ended = 0;
			// Counts end notifications posted for this tournament only.
			NotificationCenter.DefaultCenter.AddObserver(note => ended++, "TeamPlayTournamentEndedNotification", tournament);
			// The server ends 101; the client learns of it only through the calls below.
			server.EndTournament(101);
			// The game's clock has passed the end (it may follow another server's clock, a few ms behind this one's).
			TestSupport.SetClock(DateTime.UtcNow);
			// A score after the end is refused as closed, but that posts no end notification.
			Assert.Equal(ErrorType.TournamentClosed, Call<Tournament>(cb => tournament.SubmitScore(800, 2, cb)).Error.Type);
			Assert.Equal(0, ended);
			// Refresh posts the end once; a second refresh does not post it again.
			Call<Tournament>(cb => tournament.Refresh(null, cb));
			Assert.Equal(1, ended);
			Assert.Equal(TournamentState.Ended, tournament.State);
			// The earlier 700 stands and the refused 800 was not counted.
			Assert.Equal(700, tournament.PlayerScore.Value);
			Call<Tournament>(cb => tournament.Refresh(null, cb));
			Assert.Equal(1, ended);
		}
	}
}
