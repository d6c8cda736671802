/*
 * Models TeamPlay tournaments and their schedules. Every answer about a tournament goes through
 * the session's TournamentFactory, which finds or creates the one object for its ID and calls
 * Read, so joins, refreshes, score submissions and schedule lists all update the same shared
 * objects. RefreshScores also stores the ranked list for a leaderboard type on that object, where
 * GetScores returns it until the next load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;

namespace Rebar.Sauron.TeamPlay
{
    public enum TournamentState
    {
        Upcoming,
        Active,
        Ended
    }

    public enum LeaderboardType
    {
        OverallMVPs
    }

    public class TournamentSchedule : SessionObject
    {
        public TournamentSchedule(TeamPlaySession session, long scheduleID) : base(session)
        {
            TournamentScheduleID = scheduleID;
        }

        public long TournamentScheduleID { get; private set; }

        /// <summary>
        /// The schedule's tournaments running now.
        /// </summary>
        public void GetCurrentTournaments(TeamPlayCallback<Tournament[]> callback)
        {
            GetTournaments(false, callback);
        }

        /// <summary>
        /// The schedule's tournaments that have not started yet.
        /// </summary>
        public void GetUpcomingTournaments(TeamPlayCallback<Tournament[]> callback)
        {
            GetTournaments(true, callback);
        }

        private void GetTournaments(bool upcoming, TeamPlayCallback<Tournament[]> callback)
        {
            var request = new JSONObject();
            request["scheduleID"] = TournamentScheduleID;
            request["upcoming"] = upcoming;
            // Answer entries that are not dictionaries are skipped; each other one goes through
            // the factory, so known tournaments are updated in place and can post the ended
            // notification.
            Session.Send("tournaments", request, (answer, time) => answer.GetList("tournaments")
                .OfType<Dictionary<string, object>>()
                .Select(data => Session.TournamentFactory.Update(data, time))
                .ToArray(), callback);
        }
    }

    /// <summary>
    /// One tournament as the server last described it; the session keeps one object per ID and
    /// updates it in place.
    /// </summary>
    public class Tournament : SessionObject
    {
        /// <summary>
        /// One loaded list per leaderboard type, replaced on each load.
        /// </summary>
        private readonly Dictionary<LeaderboardType, ScoreList<PlayerScore>> scores = new Dictionary<LeaderboardType, ScoreList<PlayerScore>>();

        public Tournament(TeamPlaySession session, long tournamentID) : base(session)
        {
            TournamentID = tournamentID;
        }

        public long TournamentID { get; private set; }

        public DateTime StartDate { get; protected set; }

        public DateTime EndDate { get; protected set; }

        public int MaxPlayers { get; protected set; }

        /// <summary>
        /// True when the local player has entered.
        /// </summary>
        public bool Registered { get; private set; }

        public int RegisteredPlayers { get; private set; }

        /// <summary>
        /// The local player's score and rank; null when not entered.
        /// </summary>
        public PlayerScore PlayerScore { get; private set; }

        public ulong PlayerClanID { get; private set; }

        public TournamentSchedule TournamentSchedule { get; private set; }

        /// <summary>
        /// Kept as text; TournamentData parses it on demand.
        /// </summary>
        public string RawTournamentData { get; private set; }

        public string RawPlayerTournamentData { get; private set; }

        public TournamentState State
        {
            get
            {
                DateTime now = GameTime.Now;
                // Example: start 10:00, end 12:00: 09:59 is Upcoming, 10:00 Active, 12:00 Ended;
                // the end itself is not part of Active.
                return now < StartDate ? TournamentState.Upcoming : now < EndDate ? TournamentState.Active : TournamentState.Ended;
            }
        }

        public virtual Dictionary<string, object> TournamentData
        {
            get
            {
                // Parsed again on every read, so edits to the returned dictionary are not kept;
                // null when the text does not parse.
                JSONObject json = JSONObject.Parse(RawTournamentData);
                return json != null ? json.ToDictionary() : null;
            }
        }

        /// <summary>
        /// Called before new data from the server is read into this tournament.
        /// </summary>
        public virtual void WillUpdate()
        {
        }

        /// <summary>
        /// Enters the local player (in the clan, if one is given).
        /// </summary>
        public void Join(Clan clan, TeamPlayCallback<Tournament> callback)
        {
            var request = new JSONObject();
            // With no clan the ID sent is 0.
            request["clanID"] = clan != null ? clan.ClanID : 0;
            Send("join", request, callback);
        }

        public void Refresh(string actionID, TeamPlayCallback<Tournament> callback)
        {
            var request = new JSONObject();
            request["actionID"] = actionID;
            Send("tournament", request, callback);
        }

        /// <summary>
        /// Sends a score with the local player's profile; the player's best score is the one
        /// ranked.
        /// </summary>
        public void SubmitScore(long score, int submission, TeamPlayCallback<Tournament> callback)
        {
            // The profile text of the session's local player goes with every score, null when it
            // has none.
            ProfileData profile = Session.LocalPlayer.ProfileData;
            var request = new JSONObject();
            request["score"] = score;
            request["submission"] = submission;
            request["profile"] = profile == null ? null : profile.ToString();
            Send("submitScore", request, callback);
        }

        /// <summary>
        /// Loads the standings, unless the ones loaded were loaded at or after timeRequirement.
        /// </summary>
        public void RefreshScores(DateTime timeRequirement, LeaderboardType type, TeamPlayCallback<Tournament> callback)
        {
            ScoreList<PlayerScore> loaded = GetScores(type);
            // Example: list loaded at 10:00 and a requirement of 09:30: the callback runs at once
            // with the cached response; a requirement of 10:30 asks the server.
            if (loaded != null && loaded.LastUpdate >= timeRequirement)
            {
                callback(TeamPlaySession.Cached<Tournament>(this, loaded.LastUpdate), this);
                return;
            }
            var request = new JSONObject();
            request["tournamentID"] = TournamentID;
            request["type"] = (int)type;
            Session.Send("scores", request, (answer, time) =>
            {
                // The factory's object for the answer's tournament ID gets the list; it is this
                // object when this one was made by the factory.
                Tournament tournament = Session.TournamentFactory.Update(answer.GetChildDictionary("tournament"), time);
                // PlayerScore is the one Read just set from the same answer.
                tournament.scores[type] = new ScoreList<PlayerScore>(Session)
                {
                    Tournament = tournament,
                    LastUpdate = time,
                    PlayerScore = tournament.PlayerScore,
                    Scores = answer.GetList("scores").OfType<Dictionary<string, object>>().Select(data => tournament.ReadScore(data, time)).ToArray(),
                };
                return tournament;
            }, callback);
        }

        /// <summary>
        /// The standings RefreshScores last loaded, best first; null before.
        /// </summary>
        public ScoreList<PlayerScore> GetScores(LeaderboardType type)
        {
            ScoreList<PlayerScore> list;
            scores.TryGetValue(type, out list);
            return list;
        }

        private void Send(string operation, JSONObject request, TeamPlayCallback<Tournament> callback)
        {
            // Every tournament request carries the ID, added here after the caller's fields.
            request["tournamentID"] = TournamentID;
            // The answer's tournament child is read through the factory, so it lands in the shared
            // object.
            Session.Send(operation, request, (answer, time) => Session.TournamentFactory.Update(answer.GetChildDictionary("tournament"), time), callback);
        }

        internal void Read(Dictionary<string, object> data, DateTime time)
        {
            // Runs before any field changes, so an override still sees the old values.
            WillUpdate();
            // Dates arrive as milliseconds and are converted by TeamPlaySession.FromMillis.
            StartDate = TeamPlaySession.FromMillis(data.Get<long>("start"));
            EndDate = TeamPlaySession.FromMillis(data.Get<long>("end"));
            // maxPlayers and registeredPlayers fall back to 0, and registered to false, when
            // absent.
            MaxPlayers = data.Get("maxPlayers", 0);
            RegisteredPlayers = data.Get("registeredPlayers", 0);
            Registered = data.Get("registered", false);
            PlayerClanID = data.Get<ulong>("clanID");
            // Links to the shared schedule object, creating it with no data but its ID if needed.
            TournamentSchedule = Session.TournamentScheduleFactory.GetOrCreate(data.Get<long>("scheduleID"));
            RawTournamentData = data.Get<string>("data");
            RawPlayerTournamentData = data.Get<string>("playerData");
            Dictionary<string, object> playerScore = data.GetChildDictionary("playerScore");
            // A missing playerScore sets PlayerScore to null even if an earlier answer had one.
            PlayerScore = playerScore != null ? ReadScore(playerScore, time) : null;
            // Stamped last; TournamentFactory.IsCurrent compares it with EndDate.
            LastUpdate = time;
        }

        private PlayerScore ReadScore(Dictionary<string, object> data, DateTime time)
        {
            // Each score is stamped with the answer's time and tied to this tournament.
            var score = new PlayerScore(Session)
            {
                Tournament = this,
                PlayerID = data.Get<ulong>("playerID"),
                Name = data.Get<string>("name"),
                Value = data.Get<long>("value"),
                OverallRank = data.Get<int>("rank"),
                ClanID = data.Get<ulong>("clanID"),
                DisplaySocialImage = data.Get("displaySocialImage", false),
                LastUpdate = time,
            };
            SocialNetwork? main = data.Get<SocialNetwork?>("mainSocialNetwork");
            foreach (var pair in Player.ReadSocialNetworks(data))
            {
                // A network is flagged main when it equals the answer's mainSocialNetwork; with
                // none given, no comparison with null is true.
                score.SetSocialNetworkID(pair.Key, pair.Value, pair.Key == main);
            }
            return score;
        }
    }
}
