/*
 * Fetches TeamPlay objects from the server and keeps one object per key, so every caller shares it
 * and each answer updates it in place. Get answers from the cache when the object is recent
 * enough; otherwise it sends the operation's request and reads the answer's child of the same name
 * through Update, which finds the object with GetOrCreate. The tournament, clan, schedule and
 * player factories fill in the request, creation and reading for their kind; the player factory
 * also holds the local player and can look players up by social network ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;

namespace Rebar.Sauron.TeamPlay
{
    /// <summary>
    /// The answer to a TeamPlay request: result is null (default) when response.Error is set.
    /// </summary>
    public delegate void TeamPlayCallback<T>(Response<T> response, T result);

    public interface ITeamPlayObjectFactory<TKey, TObj, TCtx>
    {
        /// <summary>
        /// Answers at once with the cached object when it was updated at or after timeRequirement,
        /// otherwise asks the server.
        /// </summary>
        void Get(TKey key, DateTime timeRequirement, TCtx context, TeamPlayCallback<TObj> callback);

        TObj GetCached(TKey key);
    }

    /// <summary>
    /// Keeps one object per key for its session; server answers update that object in place.
    /// </summary>
    public abstract class TeamPlayObjectFactory<TKey, TObj, TCtx> : ITeamPlayObjectFactory<TKey, TObj, TCtx> where TObj : SessionObject
    {
        /// <summary>
        /// In this file entries are added by GetOrCreate and for the local player, and never
        /// removed.
        /// </summary>
        protected readonly Dictionary<TKey, TObj> Cache = new Dictionary<TKey, TObj>();

        protected TeamPlayObjectFactory(TeamPlaySession session)
        {
            Session = session;
        }

        public TeamPlaySession Session { get; private set; }

        /// <summary>
        /// The request's name, which is also the name of the object in the answer.
        /// </summary>
        protected abstract string Operation { get; }

        protected abstract JSONObject Request(TKey key);

        protected abstract TObj Create(TKey key);

        internal abstract TObj Update(Dictionary<string, object> data, DateTime time);

        public TObj GetCached(TKey key)
        {
            TObj cached;
            Cache.TryGetValue(key, out cached);
            return cached;
        }

        public void Get(TKey key, DateTime timeRequirement, TCtx context, TeamPlayCallback<TObj> callback)
        {
            TObj cached = GetCached(key);
            // Example: an object cached at 10:00 with a requirement of 10:05 goes to the server;
            // with 09:55 the callback runs at once, before Get returns.
            if (cached != null && IsCurrent(cached, timeRequirement))
            {
                callback(TeamPlaySession.Cached(cached, cached.LastUpdate), cached);
            }
            else
            {
                // Update reads the answer's child named after Operation and stamps it with the
                // answer's time.
                Session.Send(Operation, Request(key), (answer, time) => Update(answer.GetChildDictionary(Operation), time), callback);
            }
        }

        protected virtual bool IsCurrent(TObj cached, DateTime timeRequirement)
        {
            return cached.LastUpdate >= timeRequirement;
        }

        internal TObj GetOrCreate(TKey key)
        {
            TObj obj = GetCached(key);
            // Create runs only for a key not yet cached, so objects handed out earlier keep
            // receiving updates.
            if (obj == null)
            {
                Cache[key] = obj = Create(key);
            }
            return obj;
        }
    }

    public class TournamentFactory : TeamPlayObjectFactory<long, Tournament, object>
    {
        /// <summary>
        /// IDs whose ended notification has been posted; HashSet.Add returning false stops a second
        /// post.
        /// </summary>
        private readonly HashSet<long> endedPosted = new HashSet<long>();

        public TournamentFactory(TeamPlaySession session) : base(session) { }

        public IEnumerable<Tournament> CachedTournaments
        {
            get { return Cache.Values; }
        }

        protected override string Operation
        {
            get { return "tournament"; }
        }

        protected override JSONObject Request(long tournamentID)
        {
            var request = new JSONObject();
            request["tournamentID"] = tournamentID;
            return request;
        }

        protected override Tournament Create(long tournamentID)
        {
            return new Tournament(Session, tournamentID);
        }

        /// <summary>
        /// A copy from before the tournament's end is stale once it has ended.
        /// </summary>
        protected override bool IsCurrent(Tournament cached, DateTime timeRequirement)
        {
            // Example: ends at 12:00, last read at 11:50, now 12:01: stale whatever
            // timeRequirement says, so the next Get fetches the final standing.
            return base.IsCurrent(cached, timeRequirement) && !(cached.LastUpdate < cached.EndDate && GameTime.Now >= cached.EndDate);
        }

        /// <summary>
        /// The first answer that shows an entered tournament over posts
        /// "TeamPlayTournamentEndedNotification" (sender: the tournament).
        /// </summary>
        internal override Tournament Update(Dictionary<string, object> data, DateTime time)
        {
            // The ID comes from the answer, not the request, so a list answer can feed many
            // tournaments through here.
            Tournament tournament = GetOrCreate(data.Get<long>("tournamentID"));
            tournament.Read(data, time);
            // Uses the answer's time, not the clock, and needs the local player to have entered.
            if (tournament.Registered && time >= tournament.EndDate && endedPosted.Add(tournament.TournamentID))
            {
                NotificationCenter.DefaultCenter.PostNotification("TeamPlayTournamentEndedNotification", tournament);
            }
            return tournament;
        }
    }

    public class ClanFactory : TeamPlayObjectFactory<ulong, Clan, object>
    {
        public ClanFactory(TeamPlaySession session) : base(session) { }

        protected override string Operation
        {
            get { return "clan"; }
        }

        protected override JSONObject Request(ulong clanID)
        {
            var request = new JSONObject();
            request["clanID"] = clanID;
            return request;
        }

        protected override Clan Create(ulong clanID)
        {
            return new Clan(Session, clanID);
        }

        internal override Clan Update(Dictionary<string, object> data, DateTime time)
        {
            // Only the name is read; the clan ID comes from the answer.
            Clan clan = GetOrCreate(data.Get<ulong>("clanID"));
            clan.Name = data.Get<string>("name");
            clan.LastUpdate = time;
            return clan;
        }
    }

    public class TournamentScheduleFactory : TeamPlayObjectFactory<long, TournamentSchedule, object>
    {
        public TournamentScheduleFactory(TeamPlaySession session) : base(session) { }

        protected override string Operation
        {
            get { return "schedule"; }
        }

        protected override JSONObject Request(long scheduleID)
        {
            var request = new JSONObject();
            request["scheduleID"] = scheduleID;
            return request;
        }

        protected override TournamentSchedule Create(long scheduleID)
        {
            return new TournamentSchedule(Session, scheduleID);
        }

        internal override TournamentSchedule Update(Dictionary<string, object> data, DateTime time)
        {
            TournamentSchedule schedule = GetOrCreate(data.Get<long>("scheduleID"));
            // A schedule keeps no data but its ID, so an update only stamps the time.
            schedule.LastUpdate = time;
            return schedule;
        }
    }

    public class PlayerFactory : TeamPlayObjectFactory<ulong, Player, PlayerFetchContext>, IPlayerFactory
    {
        /// <summary>
        /// The one local player, kept out of Cache until it gets an ID.
        /// </summary>
        private LocalPlayer localPlayer;

        public PlayerFactory(TeamPlaySession session) : base(session)
        {
            // Starts with a local player whose PlayerID is 0.
            ResetLocalPlayer();
        }

        protected override string Operation
        {
            get { return "player"; }
        }

        protected override JSONObject Request(ulong playerID)
        {
            var request = new JSONObject();
            // The ID is sent as lookupID, while the answer names it playerID.
            request["lookupID"] = playerID;
            return request;
        }

        protected override Player Create(ulong playerID)
        {
            return new Player(Session) { PlayerID = playerID };
        }

        internal override Player Update(Dictionary<string, object> data, DateTime time)
        {
            // When this ID is the local player's, Cache holds the LocalPlayer, so the answer
            // updates that object.
            Player player = GetOrCreate(data.Get<ulong>("playerID"));
            player.Read(data, time);
            return player;
        }

        /// <summary>
        /// The local player with this ID: the one without an ID yet takes it, another ID starts a
        /// new local player.
        /// </summary>
        public LocalPlayer GetCachedOrCreateNewLocalPlayer(ulong localPlayerID)
        {
            // Example: local ID 0 and argument 7: it takes 7 and is cached under 7; local 7 and
            // argument 9: a fresh local player gets 9, while Cache still maps 7 to the old one.
            if (localPlayer.PlayerID != localPlayerID)
            {
                if (localPlayer.PlayerID != 0)
                {
                    ResetLocalPlayer();
                }
                localPlayer.PlayerID = localPlayerID;
                Cache[localPlayerID] = localPlayer;
            }
            return localPlayer;
        }

        public void ResetLocalPlayer()
        {
            // The new player has ID 0 and is not put in Cache.
            localPlayer = new LocalPlayer(Session);
        }

        public void GetBySocialNetworkID(SocialNetwork network, string socialNetworkID, DateTime timeRequirement, PlayerFetchContext context, TeamPlayCallback<Player> callback)
        {
            // Searches every cached player, in no set order, and takes the first with this network
            // ID.
            Player cached = Cache.Values.FirstOrDefault(player => player.GetSocialNetworkID(network) == socialNetworkID);
            if (cached != null && IsCurrent(cached, timeRequirement))
            {
                callback(TeamPlaySession.Cached(cached, cached.LastUpdate), cached);
                return;
            }
            var request = new JSONObject();
            // The network is sent as its enum number.
            request["network"] = (int)network;
            request["socialNetworkID"] = socialNetworkID;
            // The answer is read as in Get, so the player is cached under its playerID.
            Session.Send(Operation, request, (answer, time) => Update(answer.GetChildDictionary(Operation), time), callback);
        }

        /// <summary>
        /// The player signed in to game services (Google Play) with this ID.
        /// </summary>
        public void GetFromGameServices(string gameServicesID, TeamPlayCallback<Player> callback)
        {
            // Looks the ID up in the GooglePlus slot, with no time requirement.
            GetBySocialNetworkID(SocialNetwork.GooglePlus, gameServicesID, TeamPlaySession.NoTimeRequirement, default(PlayerFetchContext), callback);
        }
    }
}
