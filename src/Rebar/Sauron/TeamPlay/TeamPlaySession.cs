using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rebar.Sauron.Util;
using Rebar.Util;

namespace Rebar.Sauron.TeamPlay
{
    /// <summary>
    /// The client of the TeamPlay tournament server. Requests are JSON objects POSTed to
    /// Sauron.Scheme + HostName + "/teamplay/&lt;operation&gt;"; each answer is a JSON object with
    /// the server's time ("time", Unix milliseconds), an "error" ({"type": ErrorType, "detail"})
    /// or the objects asked for, and "actionID" for a recorded action. Callbacks run on the engine's
    /// main thread.
    /// </summary>
    public class TeamPlaySession
    {
        public static readonly DateTime NoTimeRequirement = DateTime.MinValue;

        /// <summary>
        /// host[:port] of the TeamPlay server; null until the host sets it.
        /// </summary>
        public static string HostName;

        /// <summary>
        /// host[:port] of the test server, used while UseTestDatabase is set.
        /// </summary>
        public static string TestHostName;

        /// <summary>
        /// Seconds of real time a request waits before it fails with ErrorType.NetworkError.
        /// </summary>
        public static float Timeout = 30f;

        private readonly string gameName;

        public TeamPlaySession(string gameName, IPlayerFactory playerFactory)
        {
            this.gameName = gameName;
            PlayerFactory = playerFactory ?? new PlayerFactory(this);
            LocalPlayer = PlayerFactory.GetCachedOrCreateNewLocalPlayer(0);
            TournamentFactory = new TournamentFactory(this);
            ClanFactory = new ClanFactory(this);
            TournamentScheduleFactory = new TournamentScheduleFactory(this);
        }

        public bool UseTestDatabase { get; set; }

        public LocalPlayer LocalPlayer { get; private set; }

        public IPlayerFactory PlayerFactory { get; private set; }

        public TournamentFactory TournamentFactory { get; set; }

        public ClanFactory ClanFactory { get; set; }

        public TournamentScheduleFactory TournamentScheduleFactory { get; private set; }

        /// <summary>
        /// The server's current tournament window, from the last login.
        /// </summary>
        public TournamentNotificationKey TournamentNotificationKey { get; private set; }

        /// <summary>
        /// Finds the player by ID, or by key when the ID is 0. When the server knows no such player
        /// the callback gets ErrorType.PlayerNotFound and the local player becomes a NewPlayer.
        /// </summary>
        public void Login(string playerKey, ulong playerID, TournamentNotificationKey notificationKey, TeamPlayCallback<LocalPlayer> callback)
        {
            var request = new JSONObject();
            request["playerKey"] = playerKey;
            request["playerID"] = playerID;
            request["notificationKey"] = ToMillis(notificationKey.Timestamp);
            Send<LocalPlayer>("login", request, (answer, time) =>
            {
                TournamentNotificationKey = new TournamentNotificationKey(FromMillis(answer.Get<long>("notificationKey")));
                return ReadLocalPlayer(answer, time);
            }, (response, player) =>
            {
                if (response.Error != null && response.Error.Type == ErrorType.PlayerNotFound)
                {
                    LocalPlayer.RegistrationState = RegistrationStates.NewPlayer;
                }
                if (callback != null)
                {
                    callback(response, LocalPlayer);
                }
            });
        }

        public void RefreshAllTournaments()
        {
            foreach (Tournament tournament in TournamentFactory.CachedTournaments.ToList())
            {
                tournament.Refresh(null, null);
            }
        }

        internal LocalPlayer ReadLocalPlayer(Dictionary<string, object> answer, DateTime time)
        {
            Dictionary<string, object> data = answer.GetChildDictionary("player");
            LocalPlayer = PlayerFactory.GetCachedOrCreateNewLocalPlayer(data.Get<ulong>("playerID"));
            LocalPlayer.Read(data, time);
            LocalPlayer.RegistrationState = RegistrationStates.Registered;
            return LocalPlayer;
        }

        /// <summary>
        /// Sends the request (with the game's name, and the local player's ID unless it names a
        /// player); read turns a successful answer into the result.
        /// </summary>
        internal void Send<T>(string operation, JSONObject request, Func<Dictionary<string, object>, DateTime, T> read, TeamPlayCallback<T> callback)
        {
            request["game"] = gameName;
            if (!request.ContainsKey("playerID"))
            {
                request["playerID"] = LocalPlayer.PlayerID;
            }
            string url = Sauron.Scheme + (UseTestDatabase ? TestHostName : HostName) + "/teamplay/" + operation;
            ThreadingUtil.Instance.RunLater(Request(url, Encoding.UTF8.GetBytes(request.ToString()), read, callback));
        }

        private IEnumerator Request<T>(string url, byte[] body, Func<Dictionary<string, object>, DateTime, T> read, TeamPlayCallback<T> callback)
        {
            var request = new SauronRequest(null, url, body);
            yield return request.MakeRequest(true, Timeout);
            request.Dispose();

            Error error = null;
            T result = default(T);
            string actionID = null;
            DateTime time = TimeUtil.BestGuessCurrentDateTime;
            JSONObject json = request.Done && request.Error == null ? JSONObject.Parse(request.Text) : null;
            if (!request.Done || request.Error != null)
            {
                error = new Error(ErrorType.NetworkError, request.Error);
            }
            else if (json == null)
            {
                error = new Error(ErrorType.BadResponse, request.Text);
            }
            else
            {
                Dictionary<string, object> answer = json.ToDictionary();
                time = FromMillis(answer.Get<long>("time"));
                actionID = answer.Get<string>("actionID");
                Dictionary<string, object> errorData = answer.GetChildDictionary("error");
                if (errorData != null)
                {
                    error = new Error(errorData.Get<ErrorType>("type"), errorData.Get<string>("detail"));
                }
                else
                {
                    result = read(answer, time);
                }
            }
            if (callback != null)
            {
                callback(new Response<T>(result, new Headers(error == null, error == null, actionID, time), time, error), result);
            }
        }

        /// <summary>
        /// The answer for a cached object, updated at the given time.
        /// </summary>
        internal static Response<T> Cached<T>(T value, DateTime time)
        {
            return new Response<T>(value, new Headers(true, false, null, time), time, null);
        }

        internal static DateTime FromMillis(long millis)
        {
            return DateTime.UnixEpoch.AddMilliseconds(millis);
        }

        internal static long ToMillis(DateTime time)
        {
            return (long)(time - DateTime.UnixEpoch).TotalMilliseconds;
        }
    }
}
