using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Util
{
    /// <summary>
    /// A point in time in milliseconds, tagged with the clock it was read from.
    /// </summary>
    public class Timestamp
    {
        public enum TimestampType
        {
            /// <summary>Milliseconds since the device booted.</summary>
            ElapsedRealtime,
            /// <summary>Unix milliseconds from the device clock.</summary>
            WallClock,
            /// <summary>Unix milliseconds from a server's clock.</summary>
            ServerTime,
        }

        public Timestamp(long timestampMillis, TimestampType type)
        {
            TimestampMillis = timestampMillis;
            Type = type;
        }

        public long TimestampMillis { get; private set; }
        public TimestampType Type { get; private set; }

        public static Timestamp NewElapsedRealtimeTimestamp()
        {
            return new Timestamp(TimeManager.GetElapsedRealtime(), TimestampType.ElapsedRealtime);
        }
    }

    /// <summary>
    /// Keeps the offsets between the device's elapsed realtime and the server clocks that reported a
    /// time, by source name.
    /// </summary>
    public class TimeManager
    {
        private readonly Dictionary<string, long> serverOffsets = new Dictionary<string, long>();
        private string latestSource;

        public static TimeManager Instance { get; } = new TimeManager();

        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Milliseconds since the device booted; it does not jump when the clock is changed.
        /// </summary>
        public static long GetElapsedRealtime()
        {
            return Environment.TickCount64;
        }

        /// <summary>
        /// Records that the server clock read serverTimestamp at the elapsed realtime
        /// receivedElapsedRealtime. A later report from the same source replaces it.
        /// </summary>
        public void SetReceivedTimestampFromServer(long serverTimestamp, long receivedElapsedRealtime, string source)
        {
            lock (serverOffsets)
            {
                serverOffsets[source] = serverTimestamp - receivedElapsedRealtime;
                latestSource = source;
            }
        }

        /// <summary>
        /// Converts an elapsed-realtime stamp to the clock of the named server source; for a source
        /// that never reported, to the device's wall clock.
        /// </summary>
        public Timestamp ConvertElapsedRealtime(Timestamp elapsed, string source)
        {
            long offset;
            lock (serverOffsets)
            {
                if (source != null && serverOffsets.TryGetValue(source, out offset))
                    return new Timestamp(elapsed.TimestampMillis + offset, Timestamp.TimestampType.ServerTime);
            }
            offset = CurrentTimeMillis() - GetElapsedRealtime();
            return new Timestamp(elapsed.TimestampMillis + offset, Timestamp.TimestampType.WallClock);
        }

        /// <summary>
        /// The name of a source that gives stamps of this type (for server time, the one that
        /// reported last), or null when there is none.
        /// </summary>
        public string AnySourceForTimestampType(Timestamp.TimestampType type)
        {
            return type == Timestamp.TimestampType.ServerTime ? latestSource : null;
        }
    }

    /// <summary>
    /// Current time, with the server's clock when one has reported, and the app's session times in
    /// milliseconds. The total session time is kept in PlayerPrefs across launches.
    /// </summary>
    public static class TimeUtil
    {
        private const string TotalSessionTimeKey = "TimeUtil:totalSessionTime";

        private static long sessionStart;
        private static bool paused;
        private static long? previousSessionsTotal;

        private static long PreviousSessionsTotal
        {
            get
            {
                if (previousSessionsTotal == null)
                {
                    long total;
                    long.TryParse(PlayerPrefs.GetString(TotalSessionTimeKey, "0"), out total);
                    previousSessionsTotal = total;
                }
                return previousSessionsTotal.Value;
            }
        }

        /// <summary>
        /// Called by Aragog when the app pauses or quits: the session's time is added to the stored
        /// total.
        /// </summary>
        internal static void EndSession()
        {
            if (paused)
                return;
            previousSessionsTotal = PreviousSessionsTotal + AppRunningTime - sessionStart;
            paused = true;
            PlayerPrefs.SetString(TotalSessionTimeKey, previousSessionsTotal.Value.ToString());
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Called by Aragog when the app resumes.
        /// </summary>
        internal static void BeginSession()
        {
            if (!paused)
                return;
            sessionStart = AppRunningTime;
            paused = false;
        }

        public static bool HasServerTime
        {
            get { return TimeManager.Instance.AnySourceForTimestampType(Timestamp.TimestampType.ServerTime) != null; }
        }

        /// <summary>
        /// UTC; from the server's clock when one has reported, from the device's otherwise.
        /// </summary>
        public static DateTime BestGuessCurrentDateTime
        {
            get
            {
                string source = TimeManager.Instance.AnySourceForTimestampType(Timestamp.TimestampType.ServerTime);
                long millis = TimeManager.Instance.ConvertElapsedRealtime(Timestamp.NewElapsedRealtimeTimestamp(), source).TimestampMillis;
                return DateTimeOffset.FromUnixTimeMilliseconds(millis).UtcDateTime;
            }
        }

        public static DateTime CurrentDate
        {
            get { return BestGuessCurrentDateTime.Date; }
        }

        /// <summary>
        /// Unix milliseconds of BestGuessCurrentDateTime.
        /// </summary>
        public static long CurrentTime
        {
            get { return new DateTimeOffset(BestGuessCurrentDateTime).ToUnixTimeMilliseconds(); }
        }

        /// <summary>
        /// When the device booted, in UTC by the device clock.
        /// </summary>
        public static DateTime BootTime
        {
            get { return DateTime.UtcNow.AddMilliseconds(-TimeManager.GetElapsedRealtime()); }
        }

        /// <summary>
        /// Milliseconds since the app started, paused time included.
        /// </summary>
        public static long AppRunningTime
        {
            get { return (long)(Time.realtimeSinceStartup * 1000); }
        }

        /// <summary>
        /// Milliseconds since the app last came to the foreground; 0 while paused.
        /// </summary>
        public static long AppCurrentSessionTime
        {
            get { return paused ? 0 : Math.Max(0, AppRunningTime - sessionStart); }
        }

        /// <summary>
        /// Milliseconds in the foreground over all launches, the current session included.
        /// </summary>
        public static long AppTotalSessionTime
        {
            get { return PreviousSessionsTotal + AppCurrentSessionTime; }
        }

        /// <summary>
        /// The first date after from that falls on day; a week later when from is already on it.
        /// </summary>
        public static DateTime GetNextDateOnDayOfWeek(DateTime from, DayOfWeek day)
        {
            int days = ((int)day - (int)from.DayOfWeek + 7) % 7;
            return from.AddDays(days == 0 ? 7 : days);
        }

        /// <summary>
        /// The latest date up to and including from that falls on day.
        /// </summary>
        public static DateTime GetLastDateOnDayOfWeek(DateTime from, DayOfWeek day)
        {
            return from.AddDays(-(((int)from.DayOfWeek - (int)day + 7) % 7));
        }
    }

    /// <summary>
    /// The game's clock: the design console's local-time override when set, otherwise
    /// TimeUtil.BestGuessCurrentDateTime.
    /// </summary>
    public static class GameTime
    {
        public static DateTime Now
        {
            get
            {
                var constants = GameplayConfigurationConstantsManager.Instance;
                return constants != null ? constants.Now : TimeUtil.BestGuessCurrentDateTime;
            }
        }
    }
}
