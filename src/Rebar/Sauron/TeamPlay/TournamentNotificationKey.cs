/*
 * Value key that wraps a single DateTime, so two keys are equal exactly when their timestamps
 * match. Equals, both operators and GetHashCode all defer to that timestamp, which keeps
 * dictionary and set lookups consistent with equality. The key is serializable and can only be
 * constructed inside its own assembly.
 */
using System;

namespace Rebar.Sauron.TeamPlay
{
    /// <summary>
    /// A unique identifier for sending window start notifications for same tournament.
    /// </summary>
    [Serializable]
    public struct TournamentNotificationKey : IEquatable<TournamentNotificationKey>
    {
        internal DateTime Timestamp;

        internal TournamentNotificationKey(DateTime timestamp)
        {
            Timestamp = timestamp;
        }

        public override bool Equals(object obj)
        {
            // Null or a boxed value of any other type compares unequal instead of throwing.
            return obj is TournamentNotificationKey && Equals((TournamentNotificationKey) obj);
        }

        public bool Equals(TournamentNotificationKey other)
        {
            // DateTime equality compares ticks and ignores Kind.
            return Timestamp == other.Timestamp;
        }

        public override int GetHashCode()
        {
            return Timestamp.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("[TournamentNotificationKey: {0}]", Timestamp);
        }

        public static bool operator ==(TournamentNotificationKey a, TournamentNotificationKey b)
        {
            return a.Timestamp == b.Timestamp;
        }

        public static bool operator !=(TournamentNotificationKey a, TournamentNotificationKey b)
        {
            return !(a == b);
        }
    }
}
