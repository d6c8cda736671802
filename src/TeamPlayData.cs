/*
 * Keeps the player's team-play identity and a per-tournament record of entries, score submissions
 * and whether a game is paid for. PayEntryFee creates a record, StartTournamentGame consumes that
 * payment and counts an entry, ScoreSubmitted counts submissions only for tournaments already
 * tracked, and FinishTournament drops the record. For tournament 7, PayEntryFee gives Entries 0,
 * Paid true, and StartTournamentGame then gives Entries 1, Paid false. A second start before
 * paying again does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rebar.Saving;
using Rebar.Sauron.TeamPlay;

[Serializable]
public class TeamPlayData : ReflectionSerializable
{
    public UInt64 PlayerID;

    [Optional]
    public string LocalID;

    [Optional]
    [TrivialValue(true)]
    public bool ShareAvatar = true;

    public TournamentNotificationKey NotificationKey;

    Dictionary<Int64, TournamentEntry> TournamentEntryInfo = new Dictionary<Int64, TournamentEntry>();

    /// <summary>
    /// Both views are computed from the dictionary and excluded from saving. Tournaments is the
    /// live key collection, so adding or finishing tournaments while enumerating it throws.
    /// </summary>
    [DoNotSerialize]
    [PlistIgnore]
    public IEnumerable<Int64> Tournaments { get { return TournamentEntryInfo.Keys; } }

    [DoNotSerialize]
    [PlistIgnore]
    public Int32 ActiveTournamentCount { get { return TournamentEntryInfo.Count; } }

    [Serializable]
    class TournamentEntry
    {
        // Instead of making these readonly as they probably should be, leave them public so that
        // they can be changed easily for debugging purposes
        public Int32 Entries;
        public Int32 Submissions;
        public bool Paid; // Whether an unstarted game is paid for

        public override bool Equals(object obj)
        {
            return obj is TournamentEntry && Equals((TournamentEntry)obj);
        }

        public bool Equals(TournamentEntry other)
        {
            return other != null
                && Entries == other.Entries
                && Submissions == other.Submissions
                && Paid == other.Paid;
        }

        /// <summary>
        /// Hashes the same three fields Equals compares, keeping the two consistent. For example,
        /// Entries 1, Submissions 2, Paid true gives 65536 ^ 512 ^ 1.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return (Entries << 16).GetHashCode()
                ^ (Submissions << 8).GetHashCode()
                ^ Paid.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("[TournamentEntry: Entries={0}, Submissions={1}, Paid={2}]", Entries, Submissions, Paid);
        }
    }

    public Boolean IsInTournament(Int64 tournamentID)
    {
        return TournamentEntryInfo.ContainsKey(tournamentID);
    }

    public Boolean PaidForTournament(Int64 tournamentID)
    {
        // IsInTournament is checked first so the indexer never meets a missing key.
        return IsInTournament(tournamentID) && TournamentEntryInfo[tournamentID].Paid;
    }

    public Int32 GetNumberOfEntriesInTournament(Int64 tournamentID)
    {
        if (!IsInTournament(tournamentID))
        {
            return 0;
        }

        return TournamentEntryInfo[tournamentID].Entries;
    }

    public void PayEntryFee(Int64 tournamentID)
    {
        if (PaidForTournament(tournamentID))
        {
            return;
        }

        TournamentEntry entry;
        if (!TournamentEntryInfo.TryGetValue(tournamentID, out entry))
        {
            // Assigns the new entry to both the dictionary and the local, so the Paid flag set
            // below lands on the stored object.
            TournamentEntryInfo[tournamentID] = entry = new TournamentEntry();
        }
        entry.Paid = true;
    }

    public Int32 GetScoreSubmissions(Int64 tournamentID)
    {
        if (!IsInTournament(tournamentID))
        {
            return 0;
        }

        return TournamentEntryInfo[tournamentID].Submissions;
    }

    public void ScoreSubmitted(Int64 tournamentID)
    {
        // No record is created here, so submissions for an untracked tournament are dropped.
        if (!IsInTournament(tournamentID))
        {
            return;
        }

        TournamentEntryInfo[tournamentID].Submissions++;
    }

    public void StartTournamentGame(Int64 tournamentID)
    {
        if (!PaidForTournament(tournamentID))
        {
            return;
        }
        // PaidForTournament returning true guarantees the key exists.
        var entryData = TournamentEntryInfo[tournamentID];
        entryData.Entries++;
        entryData.Paid = false;
    }

    public Boolean FinishTournament(Int64 tournamentID)
    {
        return TournamentEntryInfo.Remove(tournamentID);
    }

    public override Boolean HasNontrivialData()
    {
        // A record counts only if it has entries or an unspent payment, so one with only
        // submissions, or with nothing at all, is trivial.
        return  NotificationKey != default(TournamentNotificationKey) ||
                TournamentEntryInfo.Values.Any(e => e.Entries > 0 || e.Paid) ||
                PlayerID != 0;
    }
}
