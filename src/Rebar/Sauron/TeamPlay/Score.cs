/*
 * Models tournament leaderboard entries. An abstract Score holds value, name and tournament, and
 * is specialised for single players and for clans. ScoreList groups an array of scores with one
 * separate entry of the same type. Every object is bound to a TeamPlaySession. PlayerScore uses
 * that session to fetch its player or clan through the session factories and to test whether the
 * score belongs to the local player. A player's social network IDs live in a dictionary that is
 * created lazily on the first SetSocialNetworkID call.
 */
using System;
using System.Collections.Generic;

namespace Rebar.Sauron.TeamPlay
{
    public abstract class Score : SessionObject
    {
        public Score(TeamPlaySession session) : base(session) { }

        public long Value { get; internal set; }

        public string Name { get; internal set; }

        public Tournament Tournament { get; internal set; }

        public abstract bool IsLocalPlayerScore { get; }
    }

    public class PlayerScore : Score
    {
        /// <summary>
        /// This stays null until SetSocialNetworkID runs, so each reader below checks for null
        /// before touching it.
        /// </summary>
        internal Dictionary<SocialNetwork, string> SocialNetworkIDs;

        public PlayerScore(TeamPlaySession session) : base(session) { }

        public ulong PlayerID { get; internal set; }

        public ulong ClanID { get; internal set; }

        public int ClanRank { get; internal set; }

        public int ClanRankChange { get; internal set; }

        public int OverallRank { get; internal set; }

        public int OverallRankChange { get; internal set; }

        public bool DisplaySocialImage { get; internal set; }

        public SocialNetwork? MainSocialNetwork { get; internal set; }

        public bool HasSocialNetwork(SocialNetwork network)
        {
            return SocialNetworkIDs != null && SocialNetworkIDs.ContainsKey(network);
        }

        public ICollection<KeyValuePair<SocialNetwork, string>> GetSocialNetworkIDs()
        {
            // With no IDs a new empty list is returned. Otherwise the dictionary itself is
            // returned, so callers share it rather than getting a copy.
            if (SocialNetworkIDs == null) return new List<KeyValuePair<SocialNetwork, string>>();
            return SocialNetworkIDs;
        }

        public string GetSocialNetworkID(SocialNetwork network)
        {
            return HasSocialNetwork(network) ? SocialNetworkIDs[network] : null;
        }

        internal void SetSocialNetworkID(SocialNetwork network, string id, bool isMain)
        {
            if (SocialNetworkIDs == null) SocialNetworkIDs = new Dictionary<SocialNetwork, string>();
            if (isMain)
            {
                // Only the first network flagged as main becomes MainSocialNetwork. For example,
                // setting network A then B, both with isMain, leaves A as main while still storing
                // B's ID.
                if (MainSocialNetwork == null)
                {
                    MainSocialNetwork = network;
                }
            }
            // Indexer assignment replaces the ID of a network that is already present instead of
            // throwing on a duplicate.
            SocialNetworkIDs[network] = id;
        }

        public DateTime LastOnlineDate { get; internal set; }

        internal string ScoreData { get; set; }
        
        public void GetPlayer(TeamPlayCallback<Player> callback)
        {
            // This reads Tournament.TournamentSchedule, so Tournament must be assigned before
            // GetPlayer is called.
            Session.PlayerFactory.Get(PlayerID, TeamPlaySession.NoTimeRequirement, 
                new PlayerFetchContext(Tournament.TournamentSchedule.TournamentScheduleID, Tournament.TournamentID),
                callback);
        }

        public void GetClan(TeamPlayCallback<Clan> callback)
        {
            // Unlike GetPlayer, no fetch context is passed when loading a clan.
            Session.ClanFactory.Get(ClanID, TeamPlaySession.NoTimeRequirement, 
                null,
                callback);
        }

        public override bool IsLocalPlayerScore
        {
            get { return PlayerID == Session.LocalPlayer.PlayerID; }
        }
    }

    public class ClanScore : Score
    {
        public ClanScore(TeamPlaySession session) : base(session) { }

        public ulong ClanID { get; internal set; }

        public int Rank { get; internal set; }

        public int RankChange { get; internal set; }

        public override bool IsLocalPlayerScore
        {
            // A clan score counts as local when its ID matches the clan ID the tournament records
            // for the player, not by comparing with the session's local player.
            get { return ClanID == Tournament.PlayerClanID; }
        }
    }

    public class ScoreList : SessionObject
    {
        public ScoreList(TeamPlaySession session) : base(session) { }

        public Tournament Tournament { get; internal set; }

        public ulong ClanID { get; internal set; }
    }

    public class ScoreList<T> : ScoreList where T : Score
    {
        public ScoreList(TeamPlaySession session) : base(session) { }

        public T PlayerScore { get; internal set; }

        public T[] Scores { get; internal set; }
    }
}
