/*
 * Describes TeamPlay players as the server sends them: Read copies an answer into a Player, and
 * LocalPlayer adds registration, profile upload and editing of its social network IDs, sent in the
 * same JSON shape ReadSocialNetworks reads. ProfileData keeps a profile's text beside its parsed
 * values, so it is sent back unchanged. The three global aliases all name RegistrationStates.
 */
global using LocalPlayerRegistrationState = Rebar.Sauron.TeamPlay.RegistrationStates;
global using TeamPlayerRegistration = Rebar.Sauron.TeamPlay.RegistrationStates;
global using TeamPlayRegistrationState = Rebar.Sauron.TeamPlay.RegistrationStates;

using System;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Sauron.TeamPlay
{
    public enum RegistrationStates
    {
        /// <summary>
        /// No login has answered yet.
        /// </summary>
        Unregistered,
        /// <summary>
        /// The server knows no player for this key: Register creates one.
        /// </summary>
        NewPlayer,
        Registered
    }

    public enum SocialNetwork
    {
        Facebook,
        GooglePlus,
        GameCenter
    }

    public class Error
    {
        public Error(ErrorType type, string detail = null)
        {
            Type = type;
            Detail = detail;
        }

        public ErrorType Type { get; private set; }

        public string Detail { get; private set; }

        public override string ToString()
        {
            return string.Format("[Error: Type={0}, Detail={1}]", Type, Detail);
        }
    }

    /// <summary>
    /// A player's profile: the JSON text the game writes, read as a dictionary. A string converts
    /// to it, and comparing it with a string compares the text.
    /// </summary>
    public class ProfileData : Dictionary<string, object>
    {
        /// <summary>
        /// The source text, returned by ToString and compared by ==.
        /// </summary>
        private readonly string text;

        private ProfileData(string text, Dictionary<string, object> values) : base(values)
        {
            this.text = text;
        }

        public static implicit operator ProfileData(string text)
        {
            // A null string gives a null profile, not an empty one.
            if (text == null) return null;
            JSONObject json = JSONObject.Parse(text);
            // Text that JSONObject.Parse cannot read still gives a profile, with no values but the
            // text kept.
            return new ProfileData(text, json != null ? json.ToDictionary() : new Dictionary<string, object>());
        }

        public static bool operator ==(ProfileData profile, string text)
        {
            // A null profile equals only a null string.
            return (ReferenceEquals(profile, null) ? null : profile.text) == text;
        }

        public static bool operator !=(ProfileData profile, string text)
        {
            return !(profile == text);
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class Player : SessionObject
    {
        protected readonly Dictionary<SocialNetwork, string> SocialNetworkIDs = new Dictionary<SocialNetwork, string>();

        /// <summary>
        /// Null when no network is main.
        /// </summary>
        protected SocialNetwork? MainSocialNetwork;

        public Player(TeamPlaySession session) : base(session) { }

        /// <summary>
        /// Set by Read and by the player factory.
        /// </summary>
        public ulong PlayerID { get; internal set; }

        public string Name { get; set; }

        public ProfileData ProfileData { get; set; }

        public bool DisplaySocialImage { get; set; }

        public int SocialNetworkIDCount
        {
            get { return SocialNetworkIDs.Count; }
        }

        public bool HasSocialNetwork(SocialNetwork network)
        {
            return SocialNetworkIDs.ContainsKey(network);
        }

        public string GetSocialNetworkID(SocialNetwork network)
        {
            string id;
            return SocialNetworkIDs.TryGetValue(network, out id) ? id : null;
        }

        internal static Dictionary<SocialNetwork, string> ReadSocialNetworks(Dictionary<string, object> data)
        {
            var ids = new Dictionary<SocialNetwork, string>();
            Dictionary<string, object> networks = data.GetChildDictionary("socialNetworks");
            // No socialNetworks entry gives an empty map.
            if (networks != null)
            {
                foreach (var pair in networks)
                {
                    // Keys are the network's enum number as text, so "1" is GooglePlus; a key that
                    // is not an integer makes int.Parse throw, and a value that is not a string is
                    // kept as null.
                    ids[(SocialNetwork)int.Parse(pair.Key)] = pair.Value as string;
                }
            }
            return ids;
        }

        internal void Read(Dictionary<string, object> data, DateTime time)
        {
            PlayerID = data.Get<ulong>("playerID");
            Name = data.Get<string>("name");
            // The implicit conversion turns the text into ProfileData, null staying null.
            ProfileData = data.Get<string>("profile");
            DisplaySocialImage = data.Get("displaySocialImage", false);
            // Cleared first, so networks missing from the answer are dropped.
            SocialNetworkIDs.Clear();
            foreach (var pair in ReadSocialNetworks(data))
            {
                SocialNetworkIDs[pair.Key] = pair.Value;
            }
            MainSocialNetwork = data.Get<SocialNetwork?>("mainSocialNetwork");
            // Stamped last; the factories compare this time to decide whether to refetch.
            LastUpdate = time;
        }
    }

    public class LocalPlayer : Player
    {
        public LocalPlayer(TeamPlaySession session) : base(session) { }

        public RegistrationStates RegistrationState { get; internal set; }

        /// <summary>
        /// Creates the server's player for this key (ErrorType.PlayerAlreadyExists when it has one).
        /// </summary>
        public void Register(string playerKey, TeamPlayCallback<LocalPlayer> callback)
        {
            // The request is the whole player as ToJSON writes it.
            JSONObject request = ToJSON();
            request["playerKey"] = playerKey;
            Session.Send("register", request, Session.ReadLocalPlayer, callback);
        }

        public void UpdateProfile(TeamPlayCallback<LocalPlayer> callback)
        {
            // Sends the whole player again, not only the profile.
            Session.Send("updateProfile", ToJSON(), Session.ReadLocalPlayer, callback);
        }

        /// <summary>
        /// The first network set as main keeps that role until it is removed.
        /// </summary>
        public void SetSocialNetworkID(SocialNetwork network, string id, bool isMain)
        {
            SocialNetworkIDs[network] = id;
            // Example: set Facebook as main, then GooglePlus as main: Facebook stays main.
            if (isMain && MainSocialNetwork == null)
            {
                MainSocialNetwork = network;
            }
        }

        public bool RemoveSocialNetworkID(SocialNetwork network)
        {
            // Clearing main first lets the next network set as main take the role.
            if (MainSocialNetwork == network)
            {
                MainSocialNetwork = null;
            }
            return SocialNetworkIDs.Remove(network);
        }

        private JSONObject ToJSON()
        {
            var networks = new JSONObject();
            foreach (var pair in SocialNetworkIDs)
            {
                // Keys are written as enum numbers in text, the form ReadSocialNetworks parses.
                networks[((int)pair.Key).ToString()] = pair.Value;
            }
            var json = new JSONObject();
            json["playerID"] = PlayerID;
            json["name"] = Name;
            // ProfileData.ToString gives the text it was built from.
            json["profile"] = ProfileData == null ? null : ProfileData.ToString();
            json["displaySocialImage"] = DisplaySocialImage;
            json["socialNetworks"] = networks;
            // With no main network the key is left out.
            if (MainSocialNetwork != null)
            {
                json["mainSocialNetwork"] = (int)MainSocialNetwork.Value;
            }
            return json;
        }
    }

    public class Clan : SessionObject
    {
        public Clan(TeamPlaySession session, ulong clanID) : base(session)
        {
            ClanID = clanID;
        }

        public ulong ClanID { get; private set; }

        /// <summary>
        /// Set by ClanFactory.Update from the answer.
        /// </summary>
        public string Name { get; internal set; }
    }
}
